/*
 * Checks one salary transaction before it is exported and returns a list of results marked Ok,
 * Warning or Error. Validate first runs every fixed rule in list order. It then appends results
 * only for problems it finds: employment ids, supplements with no matched wage type supplement,
 * and V3 dimensions. Dimension checks load a new DimensionMapper on each call and look values up
 * in the CommonEntities given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelbenor.Platform.PayrollExport
{
    public class HistoricTransactionValidator
    {
        CommonEntities _commonEntities;

        /// <summary>
        /// Each rule returns exactly one result whether it passes or fails, with the same title for
        /// both outcomes, so every call yields one entry per rule. Two rules read inversely: a
        /// nonzero ID means the post was already transferred and gives Error, and zero Amount gives
        /// Error. The date rule passes when either date is null or from is on or before to; a from
        /// date one day after the to date gives Error.
        /// </summary>
        readonly List<Func<SalaryTransaction, ValidationResult>> _rules =
            new List<Func<SalaryTransaction, ValidationResult>>
            {
                e => e.PayrollRunID <= 0
                    ? ValidationResult.Error("Mangler lønnskjøring", "Lønnskjøringsnummer V3 mangler.")
                    : ValidationResult.Ok("Mangler lønnskjøring", "Lønnskjøringsnummer V3 angitt korrekt."),
                e => e.V3Id <= 0
                    ? ValidationResult.Error("Postnr i V3 mangler", "Postnr V3 mangler.")
                    : ValidationResult.Ok("Postnr i V3 mangler", "Postnr V3 angitt korrekt."),
                e => e.EmployeeNumber == 0
                    ? ValidationResult.Error("Mangler ansattnummer", "Ansattnummer ikke angitt.")
                    : ValidationResult.Ok("Mangler ansattnummer", "Ansattnummer er angitt."),
                e => e.EmployeeID != 0
                    ? ValidationResult.Ok("Ansatt ikke funnet i Alridor lønn", "Ansatt funnet i Alridor lønn.")
                    : ValidationResult.Error("Ansatt ikke funnet i Alridor lønn",
                        "Ansatt ikke funnet i Alridor lønn."),
                e => string.IsNullOrEmpty(e.V3TransType)
                    ? ValidationResult.Error("Lønnsart ikke angitt", "Lønnsart ikke angitt.")
                    : ValidationResult.Ok("Lønnsart ikke angitt", "Lønnsart er angitt."),
                e => e.WageTypeID.HasValue && e.WageTypeID != 0
                    ? ValidationResult.Ok("Lønnsart ikke funnet", "Tilhørende lønnsart funnet.")
                    : ValidationResult.Error("Lønnsart ikke funnet",
                        "Tilhørende lønnsart ikke funnet i Alridor lønn."),
                e => string.IsNullOrWhiteSpace(e.Text)
                    ? ValidationResult.Warning("Mangler beskrivelse", "Beskrivelse er ikke angitt.")
                    : ValidationResult.Ok("Mangler beskrivelse", "Beskrivelse er angitt."),
                e => e.Amount == decimal.Zero
                    ? ValidationResult.Error("Antall ikke angitt", "Antall er ikke angitt.")
                    : ValidationResult.Ok("Antall ikke angitt", "Antall er angitt."),
                e => e.EmploymentID == 0
                    ? ValidationResult.Warning("Fant ikke stilling",
                        $"Fant ingen tilhørende stilling til V3 stillingsid {e.V3EmploymentId} i Alridor lønn.")
                    : ValidationResult.Ok("Fant ikke stilling", "Fant tilhørende stilling i Alridor lønn."),
                e => e.recurringPostValidFrom == null || e.recurringPostValidTo == null
                    ? ValidationResult.Ok("Feil fra/til dato", "Fra og til datoer ok.")
                    : e.recurringPostValidFrom.Value.CompareTo(e.recurringPostValidTo.Value) <= 0
                        ? ValidationResult.Ok("Feil fra/til dato", "Fra og til datoer ok.")
                        : ValidationResult.Error("Feil fra/til dato", "Til dato er før fra dato."),
                e => e.ID != 0
                    ? ValidationResult.Error("Allerede overført", "Denne lønnsposten er allerede overført til Alridor lønn.")
                    : ValidationResult.Ok("Allerede overført", "Denne lønnsposten er ennå ikke overført til Alridor lønn."),
            };

        /// <summary>
        /// Validate reads DimensionValues from this object only when a transaction has a nonzero V3
        /// dimension.
        /// </summary>
        public HistoricTransactionValidator(CommonEntities commonEntities)
        {
            _commonEntities = commonEntities;
        }


        internal List<ValidationResult> Validate(SalaryTransaction transaction)
        {
            var results = new List<ValidationResult>();

            // Rule results come first and in list order; every later check only appends.
            _rules.ForEach(x => results.Add(x(transaction)));

            // When both employment ids are zero, this Error joins the Warning from the
            // EmploymentID rule. When V3EmploymentId is nonzero, neither this check nor the next
            // one fires.
            if (transaction.V3EmploymentId == 0 && transaction.EmploymentID == 0)
            {
                results.Add(ValidationResult.Error("Stillingsid mangler",
                    "Stillingsid mangler både i V3 og Alridor lønn."));
            }
            if (transaction.V3EmploymentId == 0 && transaction.EmploymentID != 0)
            {
                results.Add(ValidationResult.Warning("Stillingsid mismatch",
                    $"StillingsId mangler i V3, men funnet tilhørende stilling i Alridor lønn. Lagt til stillingsId {transaction.EmploymentID} i Alridor lønn.."));
            }
            
            // A null Supplements list is skipped. Each unmatched supplement adds its own Error, so
            // two unmatched supplements give two Errors.
            if (transaction.Supplements != null)
            {
                foreach (var supplement in transaction.Supplements)
                {
                    if (supplement.WageTypeSupplement == null)
                    {
                        results.Add(ValidationResult.Error("Tilleggsinfo mismatch",
                            "Fant ikke match for tilleggsinfo " + supplement.V3DirectiveValueName));
                    }
                }
            }


            var dimMapping = new DimensionMapper();
            dimMapping.LoadMapping();

            foreach (var mapping in dimMapping.Mappings)
            {
                // V3TypeID is a 1-based index into the ten-slot V3Dims, so type 3 reads V3Dims[2],
                // and a type outside 1 to 10 throws. A value of zero means the dimension is unset
                // and is not checked.
                if (transaction.V3Dims[mapping.V3TypeID - 1] != 0)  //check all dims 1-10
                {
                    //Dim id i V3 => check for mapping to map id in platform
                    if (mapping.PlatformTypeNumber == 0)
                    {
                        // This does not skip the value lookup below, so one dimension can produce
                        // both Errors.
                        results.Add(ValidationResult.Error("Dimensjon ikke funnet",
                            $"Dimensjon {mapping.V3Name} angitt til {transaction.V3Dims[mapping.V3TypeID - 1]}, men dimensjon {mapping.V3Name} er ikke koblet opp mot dimensjon i Alridor lønn."));
                    }


                    // The value is matched on both the V3 dimension type and the numeric value, so
                    // the same number under a different type does not count.
                    if (_commonEntities.DimensionValues.FirstOrDefault(x => x.V3DimType == mapping.V3TypeID && x.NumericNumber == transaction.V3Dims[mapping.V3TypeID - 1]) == null)
                    {
                        results.Add(ValidationResult.Error("Dimensjonsverdi ikke funnet",
                            $"Finner ikke dimensjon {mapping.V3Name} lik {transaction.V3Dims[mapping.V3TypeID - 1]} i Alridor lønn."));
                    }
                }
            }

            // The list is never empty, because the rules always add their results.
            return results;
        }
    }
}
