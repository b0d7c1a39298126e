/*
 * Plain data record that links a VAT type ID and a VAT post ID to an account. The account is held
 * both as AccountID and as an Account object. It has no behaviour.
 */
using System;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.PayrollExport
{
    public class VatReportReference
    {
        public string CreatedBy { get; set; }
        public DateTime UpdatedAt { get; set; }
        public int VatPostID { get; set; }
        public int AccountID { get; set; }
        public bool Deleted { get; set; }
        public int ID { get; set; }
        public string UpdatedBy { get; set; }
        public int VatTypeID { get; set; }
        public DateTime CreatedAt { get; set; }
        public int StatusCode { get; set; }
        public Account Account { get; set; }
        public CustomValues CustomValues { get; set; }
    }
}
