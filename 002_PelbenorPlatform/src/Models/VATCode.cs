namespace Pelbenor.Platform.Models
{
    /// <summary>A VAT type of the web platform (api/biz/vattypes).</summary>
    public class VATCode
    {
        public int ID { get; set; }
        public string VatCode { get; set; }
        public decimal VatPercent { get; set; }
        /// <summary>True for sales (output) VAT.</summary>
        public bool OutputVat { get; set; }
    }
}
