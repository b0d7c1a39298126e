/*
 * Describes a payroll wage type for a given year: which bases it counts toward, how tax and rates
 * apply, limit settings, accounts and supplementary information. The nested enums give the choices
 * for rate column, tax handling, limit kind and standard wage type role. The V3 properties are
 * marked JsonIgnore, so Newtonsoft.Json leaves them out when serializing and does not fill them
 * when deserializing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    public class WageType : Extendable
    {
        /// <summary>
        /// Only none has an explicit value. The rest follow in order, so Employment is 1 and
        /// Salary_scale is 3. Inserting a member shifts the numbers of all later ones.
        /// </summary>
        public enum RateTypeColumn
        {
            none = 0,
            Employment,
            Employee,
            Salary_scale,
        }

        public enum TaxType
        {
            Tax_None,
            Tax_Table,
            Tax_Percent,
            Tax_0
        }

        public enum LimitType
        {
            None,
            Amount,
            Sum,
        }

        /// <summary>
        /// The values are ordinal from None = 0, for example EmployeeLedger is 13, so new members
        /// belong at the end to keep existing numbers.
        /// </summary>
        public enum StdWageType
        {
            None,
            TaxDrawTable,
            TaxDrawPercent,
            HolidayPayThisYear,
            HolidayPayLastYear,
            HolidayPayWithTaxDeduction,
            AdvancePayment,
            HolidayPayEarlierYears,
            Contribution,
            Garnishment,
            Outlay,
            SourceTaxPension,
            AdvanceTaxChildPension,
            EmployeeLedger
        }

        public int ValidYear { get; set; }
        public int SystemRequiredWageType { get; set; }
        public bool FixedSalaryHolidayDeduction { get; set; }
        /// <summary>
        /// The Base_ flags mark which calculation bases this wage type's amounts count toward, such
        /// as employment tax, vacation and payment.
        /// </summary>
        public bool Base_EmploymentTax { get; set; }
        public bool Base_Vacation { get; set; }
        public bool Base_Payment { get; set; }
        public string SpecialTaxHandling { get; set; }
        public string WageTypeName { get; set; }
        public RateTypeColumn RatetypeColumn { get; set; }
        public TaxType taxtype { get; set; }
        public bool HideFromPaycheck { get; set; }
        public bool NoNumberOfHours { get; set; }
        public SpecialAgaRule SpecialAgaRule { get; set; }
        public GetRateFrom GetRateFrom { get; set; }
        public SpecialTaxAndContributionsRule SpecialTaxAndContributionsRule { get; set; }
        /// <summary>
        /// Limit_type, Limit_value, Limit_WageTypeNumber and Limit_newRate are set together. This
        /// class applies none of them itself.
        /// </summary>
        public LimitType Limit_type { get; set; }
        public decimal Limit_value { get; set; }
        public int Limit_WageTypeNumber { get; set; }
        public decimal Limit_newRate { get; set; }
        public StdWageType StandardWageTypeFor { get; set; }
        public bool Base_div2 { get; set; }
        public bool Base_div3 { get; set; }
        public decimal Rate { get; set; }
        public decimal RateFactor { get; set; }
        public decimal Increment { get; set; }
        public int AccountNumber { get; set; }
        public int AccountNumber_balance { get; set; }
        public string IncomeType { get; set; }
        public string Benefit { get; set; }
        public string Description { get; set; }
        public string Postnr { get; set; }
        public string SupplementPackage { get; set; }
        public string Systemtype { get; set; }

        [JsonIgnore]
        public string V3Systemtype { get; set; }

        public bool DaysOnBoard { get; set; }
        public string Keywords { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is not null after construction unless null is assigned or
        /// deserialized into it.
        /// </summary>
        public List<WageTypeSupplement> SupplementaryInformations { get; set; } = new List<WageTypeSupplement>();
        [JsonIgnore]
        public string V3TypeName { get; set; }

        [JsonIgnore]
        public string V3Id { get; set; }

        public int WageTypeNumber { get; set; }
    }
}
