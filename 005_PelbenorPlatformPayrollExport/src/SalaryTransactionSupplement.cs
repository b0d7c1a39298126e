/*
 * Holds one supplementary value for a salary transaction; the mapper fills only the value property
 * that matches the supplement's ValueType.
 */
using Pelbenor.Platform;
using Pelbenor.Platform.Payroll;
using Newtonsoft.Json;
using System;

namespace Pelbenor.Platform.PayrollExport
{
    public class SalaryTransactionSupplement : Extendable
    {
        /// <summary>
        /// Used only to match the V3 row to a wage type supplement, and left out of JSON output.
        /// </summary>
        [JsonIgnore]
        public string V3DirectiveValueName { get; set; }
        public DateTime ValueDate { get; set; }
        public string ValueString { get; set; }
        public DateTime? ValueDate2 { get; set; }
        public int? WageTypeSupplementID { get; set; }
        public WageTypeSupplement WageTypeSupplement { get; set; }
        public bool ValueBool { get; set; }
        public decimal ValueMoney { get; set; }
        public int SalaryTransactionID { get; set; }
    }
}
