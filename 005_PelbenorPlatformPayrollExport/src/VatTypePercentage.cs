/*
 * Plain data record for one VAT percentage of a VAT type, valid between ValidFrom and ValidTo. It
 * links back through VatTypeID and has no behaviour.
 */
using System;

namespace Pelbenor.Platform.PayrollExport
{
    public class VatTypePercentage
    {
        public string CreatedBy { get; set; }
        public DateTime ValidTo { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime UpdatedAt { get; set; }
        public bool Deleted { get; set; }
        public int ID { get; set; }
        public double VatPercent { get; set; }
        public string UpdatedBy { get; set; }
        public int VatTypeID { get; set; }
        public DateTime CreatedAt { get; set; }
        public int StatusCode { get; set; }
        public CustomValues CustomValues { get; set; }
    }
}
