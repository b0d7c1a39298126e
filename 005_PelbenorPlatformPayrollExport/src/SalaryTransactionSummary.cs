/*
 * Holds one recurring salary transaction prepared for review, with names and labels already
 * resolved by the mapper and its validation results attached. ToDictionary turns it into labelled
 * text pairs for a details view, adding one entry for each mapped dimension after the fixed
 * fields.
 */
using Pelbenor.Platform.Payroll;
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenor.Platform;
using Newtonsoft.Json;

namespace Pelbenor.Platform.PayrollExport
{
    public class SalaryTransactionSummary : IValidatedEntity
    {
        public bool IsSelected { get; set; }
        public int V3Id { get; set; }
        public int PayrollRunId { get; set; }
        public int EmployeeNumber { get; set; }
        public string EmployeeName { get; set;}
        public string V3TransType { get; set; }
        public string V3TransTypeName { get; set; }
        public int WageTypeNumber { get; set; }
        public string WageTypeName { get; set; }
        public string Text { get; set; }
        public decimal Amount { get; set; }
        public decimal Rate { get; set; }
        public decimal Sum { get; set; }
        public string LedgerAccountLabel { get; set; }
        public int V3EmploymentID { get; set; }
        /// <summary>
        /// Indexed by V3 dimension type minus one.
        /// </summary>
        public string[] V3DimLabel { get; set; } = new string[10];
        public string MunicipalityNo { get; set; }
        public List<SalaryTransactionSupplement> Supplements { get; set; }
        public DateTime? recurringPostValidFrom { get; set; }
        public DateTime? recurringPostValidTo { get; set; }
        public int? SalaryTransactionCarInfoID { get; set; }
        public SalaryTransactionCarInfo CarInfo { get; set; }
        public int? AGAZoneID { get; set; }
        public List<ValidationResult> Validations { get; set; }
        /// <summary>
        /// True only when an error result has exactly that description. Validations must be set
        /// before this is read, because Any throws on a null list.
        /// </summary>
        public bool AlreadyTransferred
        {
            get
            {
                return Validations.Any(v => v.Type == ValidationResultType.Error && v.Description == "Allerede overført");
            }
        }

        /// <summary>
        /// Dates print as day.month.year, and Amount, Rate and Sum print with two decimals.
        /// Dictionary.Add throws if a mapping's V3Name repeats a fixed key or another mapping's
        /// name.
        /// </summary>
        public Dictionary<string, string> ToDictionary(DimensionMapper dimensionMapper)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string> {
                { "Ansattnr", EmployeeNumber.ToString() },
                { "Ansattnavn", EmployeeName },
                { "V3 Stillingsid", V3EmploymentID.ToString("0") },
                { "V3 lønnsartnr", V3TransType }, 
                { "V3 lønnsart", V3TransTypeName },
                { "UM lønnsartnr", WageTypeNumber.ToString("0") },
                { "UM lønnsart", WageTypeName },
                { "Beskrivelse", Text },
                { "Fra dato", recurringPostValidFrom == null ? "" : recurringPostValidFrom?.ToString("dd.MM.yyyy") },
                { "Til dato", recurringPostValidTo == null ? "" : recurringPostValidTo?.ToString("dd.MM.yyyy") },
                { "Antall", Amount.ToString("0.00") },
                { "Sats", Rate.ToString("0.00") },
                { "Beløp", Sum.ToString("0.00") },
                { "Hovedbokskonto", LedgerAccountLabel }
            };

            foreach (var mapping in dimensionMapper.Mappings)
            {
                pairs.Add(mapping.V3Name, V3DimLabel[mapping.V3TypeID -1]);
            }

            return pairs;
        }
    }
}
