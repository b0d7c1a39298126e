/*
 * Plain data record for a VAT code group, with audit fields, a status code and custom values. It
 * has no behaviour.
 */
using System;

namespace Pelbenor.Platform.PayrollExport
{
    public class VatCodeGroup
    {
        public string CreatedBy { get; set; }
        public DateTime UpdatedAt { get; set; }
        public bool Deleted { get; set; }
        public int ID { get; set; }
        public string UpdatedBy { get; set; }
        public string No { get; set; }
        public string Name { get; set; }
        public DateTime CreatedAt { get; set; }
        public int StatusCode { get; set; }
        public CustomValues CustomValues { get; set; }
    }
}
