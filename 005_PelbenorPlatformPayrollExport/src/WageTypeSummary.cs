/*
 * Carries one V3 wage type together with its matched platform wage type as display-ready values,
 * with flags and enum values already turned into text, plus the validation results required by
 * IValidatedEntity. ToDictionary maps Norwegian column headers to the string form of each field.
 * WageTypeSupplement describes an extra value attached to a wage type.
 */
using System.Collections.Generic;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    public class WageTypeSummary : IValidatedEntity
    {
        public bool IsSelected { get; set; }

        public string V3Id { get; set; }
        public string V3TypeName { get; set; }
        /// <summary>
        /// Platform wage type ID, 0 when the V3 type has no link.
        /// </summary>
        public int ID { get; set; }
        public int WageTypeNumber { get; set; }
        public string WageTypeName { get; set; }

        /// <summary>
        /// Hold Ja or Nei as text, as composeSummary fills them, rather than booleans.
        /// </summary>
        public string Base_EmploymentTax { get; set; }
        public string Base_Vacation { get; set; }
        public string Base_Payment { get; set; }

        /// <summary>
        /// composeSummary does not set ValidYear, SupplementaryInformations,
        /// SystemRequiredWageType, FixedSalaryHolidayDeduction or NoNumberOfHours, so they keep
        /// their defaults there.
        /// </summary>
        public int ValidYear { get; set; }
        public List<WageTypeSupplement> SupplementaryInformations { get; set; }
        public int SystemRequiredWageType { get; set; }
        public bool FixedSalaryHolidayDeduction { get; set; }
        public string RatetypeColumn { get; set; }
        public string taxtype { get; set; }
        public bool HideFromPaycheck { get; set; }
        public bool NoNumberOfHours { get; set; }

        public string SpecialAgaRule { get; set; }
        public string GetRateFrom { get; set; }
        public string SpecialTaxAndContributionsRule { get; set; }
        public string Limit_type { get; set; }
        public decimal Limit_value { get; set; }
        /// <summary>
        /// Printed by ToDictionary with format 0, so a zero shows as 0, unlike the zero account
        /// numbers, which print as empty.
        /// </summary>
        public int Limit_WageTypeNumber { get; set; }
        public decimal Limit_newRate { get; set; }
        public string StandardWageTypeFor { get; set; }

        public bool Base_div2 { get; set; }
        public bool Base_div3 { get; set; }
        public decimal Rate { get; set; }
        /// <summary>
        /// A percentage, e.g. 150 for a V3 factor of 1.5.
        /// </summary>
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
        public List<ValidationResult> Validations { get; set; }

        /// <summary>
        /// Always false.
        /// </summary>
        public bool AlreadyTransferred { get { return false; } }

        public WageTypeSummary()
        {

        }

        /// <summary>
        /// Decimals print with two places, e.g. Rate 12.5 gives 12.50 with the current culture's
        /// separator; a zero platform wage type number and zero account numbers print as empty.
        /// V3Id must be non-null because ToString is called on it, so the empty summary from
        /// GetSummary's not-found case cannot be converted.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string>
            {
                { "Lønnsart V3", V3Id.ToString() },
                { "Lønnsartsnavn V3", V3TypeName },

                { "Lønnsart Alridor", WageTypeNumber == 0 ? "" : WageTypeNumber.ToString() },
                
                { "Grunnlag AGA", Base_EmploymentTax },
                { "Grunnlag feriepenger", Base_Vacation },
                { "Utbetales?", Base_Payment },

                { "Hent sats fra", RatetypeColumn },
                { "Skattetrekk", taxtype },
                { "Skjul på lønnsslipp", HideFromPaycheck ? "Ja" : "Nei" },
                
                { "Spesialregel AGA", this.SpecialAgaRule },

                { "Satstype", this.GetRateFrom },

                { "Spesial skatteregel", this.SpecialTaxAndContributionsRule },

                { "Grenseverdi-type", Limit_type },

                { "Grenseverdi", Limit_value.ToString("0.00") },

                { "Grenseverdi - ny art", Limit_WageTypeNumber.ToString("0") },

                { "Grenseverdi - ny sats", Limit_newRate.ToString("0.00") },

                { "Er standardart for", StandardWageTypeFor },

                { "Sats", Rate.ToString("0.00") },

                { "Faktor", RateFactor.ToString("0.00") },

                { "Kontonummer", AccountNumber == 0 ? "" : AccountNumber.ToString("0") },

                { "Kontonummer balanse", AccountNumber_balance == 0 ? "" : AccountNumber_balance.ToString("0") },

                { "Inntektstype", IncomeType },

                { "Fordel", Benefit },

                { "Beskrivelse", Description },

                { "Systemtype", Systemtype },
            };
        }
    }

    /// <summary>
    /// Definition of an extra value tied to a wage type through WageTypeID.
    /// </summary>
    public class WageTypeSupplement : Extendable
    {
        /// <summary>
        /// Numbering starts at 1, so IsDate is 2 and Period is 5, and the default value 0 matches
        /// no member.
        /// </summary>
        public enum Valuetype
        {
            IsString = 1,
            IsDate,
            IsBool,
            IsMoney,
            Period
        }

        public string SuggestedValue { get; set; }
        public bool GetValueFromTrans { get; set; }
        public Valuetype ValueType { get; set; }
        public string Description { get; set; }
        public string ameldingType { get; set; }

        public int WageTypeID { get; set; }
        public string Name { get; set; }
    }
}
