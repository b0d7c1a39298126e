/*
 * Runs one salary transaction through a fixed list of checks and collects a ValidationResult from
 * each check. Validate first runs every rule in _rules, then adds results that depend on several
 * fields together: the employment id pair, unmatched supplements, and the dimension mappings. The
 * dimension checks use the DimensionValues held by the CommonEntities passed to the constructor,
 * and reload the dimension mapping on each call.
 */
using System.Linq;
using System.Collections.Generic;

namespace Pelbenor.Platform.PayrollExport {
    public class SalaryTransactionValidator {
        CommonEntities _commonEntities;
        /// <summary>
        /// Each rule returns Ok, Warning or Error, never nothing, so every transaction gets one
        /// result per rule (eleven in all). An Ok result reuses the title of its matching failure,
        /// so the title names the check rather than the outcome.
        /// </summary>
        readonly List<System.Func<SalaryTransaction, ValidationResult>> _rules = new List<System.Func<SalaryTransaction, ValidationResult>> {
            e => e.V3Id <= 0 ? ValidationResult.Error("Mangler postnr", "Postnr V3 mangler.") : ValidationResult.Ok("Mangler postnr", "Postnr V3 angitt korrekt."),
            e => e.EmployeeNumber == 0 ? ValidationResult.Error("Ansattnr mangler","Ansattnummer ikke angitt.") : ValidationResult.Ok("Ansattnr mangler", "Ansattnummer er angitt." ),
            e => e.EmployeeID == 0 ? ValidationResult.Error("Ansatt ikke funnet", "Ansatt ikke funnet i Alridor lønn.") : ValidationResult.Ok("Ansatt ikke funnet", "Ansatt funnet i Alridor lønn."),
            e => string.IsNullOrEmpty(e.V3TransType) ? ValidationResult.Error("Lønnsart mangler", "Lønnsart ikke angitt.") : ValidationResult.Ok("Lønnsart mangler", "Lønnsart er angitt." ),
            e => {
                // WageTypeID is compared with null as well as 0, so both an unset id and a zero id
                // fail this rule.
                if(null != e.WageTypeID && e.WageTypeID != 0) {
                    return ValidationResult.Ok("Lønnsart ikke funnet", "Tilhørende lønnsart funnet.");
                } else {
                    return ValidationResult.Error("Lønnsart ikke funnet", "Tilhørende lønnsart ikke funnet i Alridor lønn." );
                }
            },
            e => string.IsNullOrWhiteSpace(e.Text) ? ValidationResult.Warning("Beskrivelse mangler", "Beskrivelse er ikke angitt.") : ValidationResult.Ok("Beskrivelse mangler", "Beskrivelse er angitt.") ,
            e => e.Amount == 0m ? ValidationResult.Error("Antall mangler", "Antall er ikke angitt.") : ValidationResult.Ok("Antall mangler", "Antall er angitt.") ,
            e => e.Rate == 0m ? ValidationResult.Warning("Sats mangler", "Sats er ikke angitt.") : ValidationResult.Ok("Sats mangler", "Sats er angitt.") ,
            e => e.EmploymentID == 0 ? ValidationResult.Warning("Fant ikke stilling", "Fant ingen tilhørende stilling til V3 stillingsid " + e.V3EmploymentId + " i Alridor lønn." ) : ValidationResult.Ok("Fant ikke stilling", "Fant tilhørende stilling i Alridor lønn.") ,
            e => {
                 // The rule only applies when both dates are present. Equal dates pass, and a
                 // missing date on either side also passes.
                 if(e.recurringPostValidFrom != null && e.recurringPostValidTo != null && e.recurringPostValidFrom > e.recurringPostValidTo) {
                    return ValidationResult.Error("Fra/til dato mismatch", "Til dato er før fra dato.");
                 }

                 return ValidationResult.Ok("Fra/til dato mismatch", "Fra og til datoer ok.");
                
                } ,
            e => e.ID != 0 ? ValidationResult.Error("Allerede overført", "Denne faste posten er allerede overført til Alridor lønn.") : ValidationResult.Ok("Allerede overført", "Denne faste posten er ennå ikke overført til Alridor lønn.")
        };

        /// <summary>
        /// The stored CommonEntities is read only by the dimension value lookup in Validate.
        /// </summary>
        public SalaryTransactionValidator(CommonEntities commonEntities) {
            _commonEntities = commonEntities;
        }

        /// <summary>
        /// The returned list is never empty: it holds the eleven rule results first, then any extra
        /// warnings and errors in the order they are checked below.
        /// </summary>
        internal List<ValidationResult> Validate(SalaryTransaction transaction) {
            var results = new List<ValidationResult>();
            _rules.ForEach(x => results.Add( x(transaction)));

            // This adds to the warning from the EmploymentID rule, so a transaction with both ids
            // at 0 carries both that warning and this error.
            if(transaction.V3EmploymentId == 0 && transaction.EmploymentID == 0) {
                    results.Add( ValidationResult.Error("Stillingsid mangler", "Stillingsid mangler både i V3 og Alridor lønn."));
            }

            // Here the V3 id is missing but a platform employment was found. The message reports
            // the platform id that was used, and the result is only a warning.
            if(transaction.V3EmploymentId == 0 && transaction.EmploymentID != 0) {
                results.Add( ValidationResult.Warning("Stillingsid mismatch", "StillingsId mangler i V3, men funnet tilhørende stilling i Alridor lønn. Lagt til stillingsId " + transaction.EmploymentID + " i Alridor lønn.") );
            }

            // A null Supplements list is skipped. Each supplement without a WageTypeSupplement
            // adds its own error, so several unmatched items give several errors.
            if(transaction.Supplements != null) {
                foreach(var item in transaction.Supplements) {
                    if(item.WageTypeSupplement == null) {
                            results.Add( ValidationResult.Error("SupplementMatching", "Fant ikke match for tilleggsinfo " + item.V3DirectiveValueName));
                    }
                }
            }

            // A new mapper is created and loaded on every Validate call, so a mapping change is
            // picked up on the next transaction.
            var dimMapper = new DimensionMapper(); 
            dimMapper.LoadMapping();
            foreach(var dimMapping in dimMapper.Mappings) {
                // V3Dims is indexed by V3TypeID - 1, so dimension type 1 reads slot 0. A value of
                // 0 counts as no dimension and skips both checks for that mapping.
                if(transaction.V3Dims[dimMapping.V3TypeID - 1] != 0 && dimMapping.PlatformTypeNumber == 0) {
                    results.Add(ValidationResult.Error(
                        "Dimensjon ikke funnet", 
                        $@"Dimensjon {dimMapping.V3Name} angitt til {transaction.V3Dims[dimMapping.V3TypeID - 1]}
                            , men dimensjon {dimMapping.V3Name} er ikke koblet opp mot dimensjon i Alridor lønn."
                    ));
                }

                // This check runs whether or not the mapping check above failed, so one dimension
                // can produce two errors. A value only passes if DimensionValues holds an entry
                // with the same V3 dimension type and numeric number.
                if(transaction.V3Dims[dimMapping.V3TypeID - 1] != 0 && _commonEntities.DimensionValues.FirstOrDefault(x => x.V3DimType == dimMapping.V3TypeID && x.NumericNumber == transaction.V3Dims[dimMapping.V3TypeID - 1]) == null) {
                    results.Add( ValidationResult.Error(
                        "Dimensjonsverdi ikke funnet",
                        $"Finner ikke dimensjon {dimMapping.V3Name} lik {transaction.V3Dims[dimMapping.V3TypeID - 1]} i Alridor lønn." 
                    ));
                }
            }

            return results;
        }
    }
}
