/*
 * Compares a V3 wage type with its partner of the same ID and reports how their settings differ.
 * Validate finds the partner in the CommonEntities list given to the constructor, then runs every
 * rule in _rules in order. Each rule returns one Ok, Warning or Error with a title and a message.
 * Two static helpers relax rules 11 and 15 for specific paired wage type numbers and standard wage
 * type values. Rule 23 is written the other way round from the rest: it warns only when the V3
 * system type is set and differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelbenor.Platform.PayrollExport
{
    public class WageTypeValidator
    {
        /// <summary>
        /// Source of the paired wage types; Validate reads its WageType list again on every call.
        /// </summary>
        private readonly CommonEntities _commonEntities;

        /// <summary>
        /// Casts the enum to its integer value and accepts 8 through 13 inclusive. Rule 15 uses it
        /// to pass any pair whose paired standard wage type falls in that range, whatever the V3
        /// side holds.
        /// </summary>
        private static bool isSpecialStandardWageType(WageType.StdWageType standardWageType)
        {
            var value = (int)standardWageType;
            return value >= 8 && value <= 13;
        }

        /// <summary>
        /// Returns None for wage type numbers 600, 603, 604, 670, 671, 702 and 810, and the stored
        /// Limit_type for every other number. Rule 11 compares against this, so when the paired
        /// wage type is number 702 the V3 side must have None to pass, even if the paired one
        /// stores another limit type.
        /// </summary>
        private static WageType.LimitType adjustLimitType(WageType wageType)
        {
            switch (wageType.WageTypeNumber)
            {
                case 600:
                case 603:
                case 604:
                case 670:
                case 671:
                case 702:
                case 810:
                    return WageType.LimitType.None;
            }
            return wageType.Limit_type;
        }

        /// <summary>
        /// Each rule takes the V3 wage type first and the paired wage type second and returns
        /// exactly one result. Validate reports a throwing rule by its 1-based position, which
        /// matches the numbered comments, so order matters. String rules turn a null or empty
        /// paired value into an empty string and compare ignoring case, while a null V3 string
        /// throws and becomes an exception result. Some rules count near matches as equal: rule 5
        /// when the paired side has rate column 0 and rate 0, rule 6 for V3 Tax_None against Tax_0,
        /// and rule 17 for V3 factor 100 against 0.
        /// </summary>
        private List<Func<WageType, WageType, ValidationResult>> _rules = new List<Func<WageType, WageType, ValidationResult>>
        {
            // 1
            (v3t, pt) => v3t.V3TypeName.Equals(string.IsNullOrEmpty(pt.WageTypeName) ? "" : pt.WageTypeName, StringComparison.OrdinalIgnoreCase)
                ? ValidationResult.Ok("Ulikt artsnavn", "V3 lønnsartnavn lik Alridor lønnsartnavn.")
                : ValidationResult.Warning("Ulikt artsnavn", "V3 lønnsartnavn forskjellig fra artsnavn i Alridor lønn."),
            // 2
            (v3t, pt) => v3t.Base_EmploymentTax.Equals(pt.Base_EmploymentTax)
                ? ValidationResult.Ok("AGA grunnlag mismatch", "Lik innstilling for AGA grunnlag.")
                : ValidationResult.Error("AGA grunnlag mismatch", "Ulik innstilling for AGA grunnlag."),
            // 3
            (v3t, pt) => v3t.Base_Vacation.Equals(pt.Base_Vacation)
                ? ValidationResult.Ok("Ulik fpg innstilling", "Lik innstilling for grunnlag feriepenger.")
                : ValidationResult.Error("Ulik fpg innstilling", "Ulik innstilling for grunnlag feriepenger."),
            // 4
            (v3t, pt) => v3t.Base_Payment.Equals(pt.Base_Payment)
                ? ValidationResult.Ok("Utbet.grl. mismatch", "Lik innstilling for grunnlag utbetaling.")
                : ValidationResult.Error("Utbet.grl. mismatch", "Ulik innstilling for grunnlag utbetaling."),
            // 5
            (v3t, pt) => v3t.RatetypeColumn.Equals(pt.RatetypeColumn) || (pt.RatetypeColumn == 0 && pt.Rate == 0)
                ? ValidationResult.Ok("Ulik Hent sats fra", "lik innstilling for \"Hent sats fra\".")
                : ValidationResult.Warning("Ulik Hent sats fra", "Annen \"Hent sats fra\" i Alridor lønn: " + WageTypeLabels.GetLabel(WageTypeLabels.rateTypeColumnLabels, pt.RatetypeColumn) + "."),
            // 6
            (v3t, pt) => v3t.taxtype.Equals(pt.taxtype) || (v3t.taxtype.Equals(WageType.TaxType.Tax_None) && pt.taxtype.Equals(WageType.TaxType.Tax_0))
                ? ValidationResult.Ok("Skattetrekk mismatch", "Lik innstilling for skattetrekk.")
                : ValidationResult.Warning("Skattetrekk mismatch", "Annen innstilling for skattetrekk i Alridor lønn: " + WageTypeLabels.GetLabel(WageTypeLabels.taxTypeLabels, pt.taxtype) + "."),
            // 7
            (v3t, pt) => v3t.HideFromPaycheck.Equals(pt.HideFromPaycheck)
                ? ValidationResult.Ok("Ulik Skjul innstilling", "Lik innstilling for \"Skjul på lønnsslipp\".")
                : ValidationResult.Warning("Ulik Skjul innstilling", "Ulik innstilling for \"Skjul på lønnsslipp\"."),
            // 8
            (v3t, pt) => v3t.SpecialAgaRule.Equals(pt.SpecialAgaRule)
                ? ValidationResult.Ok("AGA spesial mismatch", "Lik innstilling for spesialregel AGA")
                : ValidationResult.Error("AGA spesial mismatch", "Annen spesialregel AGA i Alridor lønn:" + WageTypeLabels.GetLabel(WageTypeLabels.specialAgeRuleLabels, pt.SpecialAgaRule) + "."),
            // 9
            (v3t, pt) => v3t.GetRateFrom.Equals(pt.GetRateFrom)
                ? ValidationResult.Ok("Ulik satstype", "Lik innstilling for satstype.")
                : ValidationResult.Error("Ulik satstype", "Annen satstype i Alridor lønn: " + WageTypeLabels.GetLabel(WageTypeLabels.getRateFromLabels, pt.GetRateFrom) + "."),
            // 10
            (v3t, pt) => v3t.SpecialTaxAndContributionsRule.Equals(pt.SpecialTaxAndContributionsRule)
                ? ValidationResult.Ok("Ulik skatteregel", "Lik innstilling for spesiell skatteregel.")
                : ValidationResult.Error("Ulik skatteregel", "Annen innstilling for spesiell skatteregel i Alridor lønn: " + WageTypeLabels.GetLabel(WageTypeLabels.specialTaxAndContributionsRuleLabels, pt.SpecialTaxAndContributionsRule) + "."),
            // 11
            (v3t, pt) => v3t.Limit_type.Equals(adjustLimitType(pt))
                ? ValidationResult.Ok("Ulik grenseverdi", "Lik innstilling for grenseverdi-type.")
                : ValidationResult.Warning("Ulik grenseverdi", "Annen grenseverdi-type i Alridor lønn: " + WageTypeLabels.GetLabel(WageTypeLabels.limitTypeLabels, pt.Limit_type) + "."),
            // 12
            (v3t, pt) => v3t.Limit_value.Equals(pt.Limit_value)
                ? ValidationResult.Ok("Ulikt grensebeløp", "Lik innstilling for grenseverdi (beløp).")
                : ValidationResult.Warning("Ulikt grensebeløp", "Annen grenseverdi (beløp) i Alridor lønn: " + pt.Limit_value.ToString("0.00") + "."),
            // 13
            (v3t, pt) => v3t.Limit_WageTypeNumber.Equals(pt.Limit_WageTypeNumber)
                ? ValidationResult.Ok("Ulik ny lønnsart", "Lik innstilling for ny lønnsart grenseverdi.")
                : ValidationResult.Warning("Ulik ny lønnsart", $"Annen innstilling for ny lønnsart grenseverdi i Alridor lønn: {pt.Limit_WageTypeNumber}."),
            // 14
            (v3t, pt) => v3t.Limit_newRate.Equals(pt.Limit_newRate)
                ? ValidationResult.Ok("Ulik ny sats", "Lik innstilling for ny sats grenseverdi.")
                : ValidationResult.Warning("Ulik ny sats", "Annen ny sats grenseverdi i Alridor lønn: " + pt.Limit_newRate.ToString("0.00") + "."),
            // 15
            (v3t, pt) => v3t.StandardWageTypeFor.Equals(pt.StandardWageTypeFor) || isSpecialStandardWageType(pt.StandardWageTypeFor)
                ? ValidationResult.Ok("Ulik standardart", "Lik innstilling for \"er standardart for\".")
                : ValidationResult.Error("Ulik standardart", "Annen \"Er standardart for\" i Alridor lønn: " + WageTypeLabels.GetLabel(WageTypeLabels.stdWageTypeLabels, pt.StandardWageTypeFor) + "."),
            // 16
            (v3t, pt) => v3t.Rate.Equals(pt.Rate)
                ? ValidationResult.Ok("Ulik sats", "Lik sats (beløp).")
                : ValidationResult.Warning("Ulik sats", "Ulik sats (beløp)."),
            // 17
            (v3t, pt) => v3t.RateFactor.Equals(pt.RateFactor) || (v3t.RateFactor == 100 && pt.RateFactor == 0)
                ? ValidationResult.Ok("Ulik faktor", "Lik faktor.")
                : ValidationResult.Error("Ulik faktor", "Ulik faktor."),
            // 18
            (v3t, pt) => v3t.AccountNumber.Equals(pt.AccountNumber)
                ? ValidationResult.Ok("Ulikt kontonummer", "Likt kontonummer.")
                : ValidationResult.Warning("Ulikt kontonummer", $"Annet kontonummer i Alridor lønn: {pt.AccountNumber}."),
            // 19
            (v3t, pt) => v3t.AccountNumber_balance.Equals(pt.AccountNumber_balance)
                ? ValidationResult.Ok("Ulikt kontonummer balanse", "Likt kontonummer balanse.")
                : ValidationResult.Warning("Ulikt kontonummer balanse", $"Annet kontonummer balanse i Alridor lønn: {pt.AccountNumber_balance}."),
            // 20
            (v3t, pt) => v3t.IncomeType.Equals(string.IsNullOrEmpty(pt.IncomeType) ? "" : pt.IncomeType, StringComparison.OrdinalIgnoreCase)
                ? ValidationResult.Ok("Ulik inntektstype", "Lik inntektstype (A-melding).")
                : ValidationResult.Error("Ulik inntektstype", "Annen inntektstype (A-melding) i Alridor lønn: " + pt.IncomeType + "."),
            // 21
            (v3t, pt) => v3t.Benefit.Equals(string.IsNullOrEmpty(pt.Benefit) ? "" : pt.Benefit, StringComparison.OrdinalIgnoreCase)
                ? ValidationResult.Ok("Fordel mismatch", "Lik fordel (A-melding).")
                : ValidationResult.Error("Fordel mismatch", "Annen fordel (A-melding) i Alridor lønn: " + pt.Benefit + "."),
            // 22
            (v3t, pt) => v3t.Description.Equals(string.IsNullOrEmpty(pt.Description) ? "" : pt.Description, StringComparison.OrdinalIgnoreCase)
                ? ValidationResult.Ok("Beskrivelse mismatch", "Lik beskrivelse (A-melding).")
                : ValidationResult.Error("Beskrivelse mismatch", "Annen beskrivelse (A-melding) i Alridor lønn: " + pt.Description + "."),
            // 23
            (v3t, pt) => !string.IsNullOrEmpty(v3t.Systemtype) && !v3t.Systemtype.Equals(pt.Systemtype, StringComparison.OrdinalIgnoreCase)
                ? ValidationResult.Warning("Ulik systemtype", "Annen systemtype i Alridor lønn: " + pt.Systemtype + ".")
                : ValidationResult.Ok("Ulik systemtype", "Lik eller ingen systemtype.")
        };

        /// <summary>
        /// Keeps the entity set whose WageType list holds the partners; no lookup happens until
        /// Validate is called.
        /// </summary>
        public WageTypeValidator(CommonEntities commonEntities)
        {
            _commonEntities = commonEntities;
        }

        /// <summary>
        /// Returns a single Error when the V3 wage type has ID 0 or no listed wage type shares its
        /// ID. Otherwise it returns one result per rule, in rule order.
        /// </summary>
        internal List<ValidationResult> Validate(WageType wageType)
        {
            var results = new List<ValidationResult>();

            // An ID of 0 is treated as not matched, and returning early keeps the rules from
            // running without a partner.
            if (wageType.ID == 0)
            {
                results.Add(ValidationResult.Error("Lønnsart ikke matchet", "V3 lønnsart ikke knyttet til lønnsart i Alridor lønn."));
                return results;
            }

            // The partner is the first listed wage type with the same ID; any later entries with
            // that ID are ignored.
            var pairedWageType = _commonEntities.GetEntityList<WageType>().FirstOrDefault(x => x.ID == wageType.ID);
            if (pairedWageType == null)
            {
                results.Add(ValidationResult.Error("Lønnsart ikke funnet", "Finner ikke tilknyttet lønnsart i Alridor lønn."));
                return results;
            }

            // i is incremented before the rule runs, so it holds the 1-based rule number. With 23
            // rules, a run that gets this far always returns 23 entries.
            var i = 0;
            foreach (var _rule in _rules)
            {
                i++;
                // A rule that throws, for example on a null V3 string, is replaced by an Error
                // naming its number, and the remaining rules still run.
                try
                {
                    results.Add(_rule(wageType, pairedWageType));
                }
                catch (Exception)
                {
                    results.Add(ValidationResult.Error("Exception", $"!!! Exception on validation number {i} on wageType {wageType.V3Id} {wageType.V3TypeName} >> {pairedWageType.StandardWageTypeFor}"));
                }
            }

            return results;
        }
    }
}
