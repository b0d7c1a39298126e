/*
 * Holds a VAT code group's ID, name, number as text and status.
 */
namespace Pelbenor.Platform.Accounting.Models
{
    public class VatCodeGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public int StatusCode { get; set; }
    }
}
