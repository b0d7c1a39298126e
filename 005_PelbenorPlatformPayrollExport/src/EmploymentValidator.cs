/*
 * Checks an Employment record before it is transferred to Alridor payroll by running an ordered
 * list of rule delegates, each returning one ValidationResult of Ok, Warning or Error. Field rules
 * are set up with the field, and the constructor then appends four rules that compare the record
 * against data already loaded in CommonEntities. Validate runs every rule in order and keeps every
 * result, Ok ones included. It then loads the dimension mapping and adds an error for each
 * dimension that is set but not mapped, or whose value is not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Pelbenor.Platform.Models;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport {
    /// <summary>
    /// Validerer stillinger.
    /// </summary>
    public class EmploymentValidator {
        /// <summary>
        /// Shared lookup source for the rules the constructor adds and for the helper methods. The
        /// lambdas read it each time Validate runs, so they see whatever data it holds at that
        /// moment.
        /// </summary>
        private readonly CommonEntities _commonEntities;
        /// <summary>
        /// Each rule returns exactly one result, and the Ok and Error branches share a title, so a
        /// caller can match both outcomes of one check by title. Enum rules cast to int and check a
        /// fixed range. For example, a TypeOfEmployment of 5 fails the 0..4 range and gives
        /// "Ugyldig type arbeidsforhold: 5.". In the end-date rule, a missing StartDate makes the
        /// lifted comparison false, so that rule reports Ok. The list is per instance, so the
        /// constructor's additions go only to that validator.
        /// </summary>
        private List<Func<Employment, ValidationResult>> _rules = new List<Func<Employment, ValidationResult>>() {
            (e) => e.ID > 0 
                ? ValidationResult.Error("Allerede overført", "Samme stilling er allerede registert i Alridor lønn.")
                : ValidationResult.Ok("Allerede overført", "Stillingen er ennå ikke overført til Alridor lønn."),
            (e) => e.V3Id <= 0
                ? ValidationResult.Error("Stillingsid mangler", "Stillingsid mangler eller ukorrekt.")
                : ValidationResult.Ok("Stillingsid mangler", "StillingsId angitt."),
            (e) => e.EmployeeNumber == 0
                ? ValidationResult.Error("Ansattnr mangler", "Ansattnummer for stilling ikke angitt.")
                : ValidationResult.Ok("Ansattnr mangler", "Ansattnummer angitt for stilling."),
            (e) => e.EmployeeID == 0
                ? ValidationResult.Error("Ansatt ikke funnet", "Ansatt ikke funnet i Alridor lønn.")
                : ValidationResult.Ok("\"Ansatt ikke funnet", "Ansatt funnet i Alridor lønn."),
            (e) => e.StartDate.HasValue && e.StartDate != DateTime.MinValue
                ? ValidationResult.Ok("Startdato mangler", "Startdato er angitt korrekt.")
                : ValidationResult.Error("Startdato mangler", "Startdato mangler."),
            (e) => e.EndDate.HasValue && e.StartDate > e.EndDate 
                ? ValidationResult.Error("Sluttdato ukorrekt", "Sluttdato er mindre enn startdato")
                : ValidationResult.Ok("Sluttdato ukorrekt", "Sluttdato er angitt korrekt."),
            (e) => String.IsNullOrWhiteSpace(e.JobCode) 
                ? ValidationResult.Error("Stillingskode mangler", "Stillingskode er ikke angitt.")
                : ValidationResult.Ok("Stillingskode mangler", "Stillingskode er angitt korrekt."),
            (e) => e.SubEntityID == 0 
                ? ValidationResult.Error("Virksomhet mangler", "Virksomhetsnummer mangler eller er ugyldig.")
                : ValidationResult.Ok("Virksomhet mangler", "Virksomhetsnummer er angitt korrekt."),
            (e) => e.HourRate < 0 
                ? ValidationResult.Error("Timesats ukorrekt", "Timesats er negativt beløp.")
                : ValidationResult.Ok("Timesats ukorrekt", "Timestats er positivt beløp."),
            (e) => e.MonthRate < 0 
                ? ValidationResult.Error("Månedsats ukorrekt", "Månedssats er negativt beløp.")
                : ValidationResult.Ok("Månedsats ukorrekt", "Månedssats er positivt beløp."),
            (e) => e.UserDefinedRate < 0 
                ? ValidationResult.Error("Frisats ukorrekt", "Frisats er negativt beløp.")
                : ValidationResult.Ok("Frisats ukorrekt", "Frisats er positivt beløp."),
            (e) => e.HourRate == 0 && e.MonthRate == 0 && e.UserDefinedRate == 0 
                ? ValidationResult.Warning("Ingen satser", "Verken måneds-, time- eller frisats er angitt.")
                : ValidationResult.Ok("Ingen satser", "Nødvendige satser er angitt."),
            (e) => (0 > (int)e.TypeOfEmployment || (int)e.TypeOfEmployment > 4) 
                ? ValidationResult.Error("Ugyldig arbeidsforhold", $"Ugyldig type arbeidsforhold: {(int)e.TypeOfEmployment}.")
                : ValidationResult.Ok("Ugyldig arbeidsforhold", "Type arbeidsforhold er gyldig."),
            (e) => (0 > (int)e.RemunerationType || (int)e.RemunerationType > 4) 
                ? ValidationResult.Error("Ugyldig avlønningstype", $"Ugyldig avlønningstype; {(int)e.RemunerationType}.")
                :ValidationResult.Ok("Ugyldig avlønningstype", "Avlønningstype er gyldig."),
            (e) => (0 > (int)e.WorkingHoursScheme || (int)e.WorkingHoursScheme > 6) 
                ? ValidationResult.Error("Ugyldig arbeidstidsordn", $"Ugyldig type arbeidstidsordning: {(int)e.WorkingHoursScheme}.")
                : ValidationResult.Ok("Ugyldig arbeidstidsordn", "Arbeidstidsordningstype er gyldig."),
            (e) => (0 > (int)e.EmploymentType || (int)e.EmploymentType > 2) 
                ? ValidationResult.Error("Ugyldig ansettelsesform", $"Ugyldig ansettelsesform: {(int)e.EmploymentType}.")
                : ValidationResult.Ok("Ugyldig ansettelsesform", "Ansettelesform er gyldig."),
            (e) => (0 > (int)e.EndDateReason || (int)e.EndDateReason > 6) 
                ? ValidationResult.Error("Ugyldig sluttårsak", $"Ugyldig årsak til sluttdato: {(int)e.EndDateReason}.")
                : ValidationResult.Ok("Ugyldig sluttårsak", "Årsak til sluttdato er gyldig."),
            (e) => e.EndDate.HasValue && e.EndDateReason == EndDateReason.NotSpecified &&
                (e.TypeOfEmployment == TypeOfEmployment.parttime || e.TypeOfEmployment == TypeOfEmployment.permanent)
                ? ValidationResult.Error("Manglende sluttårsak", "Sluttdato er satt, men sluttårsak mangler.")
                : ValidationResult.Ok("Manglende sluttårsak", "Sluttårsak er satt."),
            (e) => e.EndDate == null && e.EndDateReason != EndDateReason.NotSpecified
                ? ValidationResult.Error("Manglende sluttdato", "Sluttårsak er satt, men sluttdato mangler.")
                : ValidationResult.Ok("Manglende sluttdato", "Sluttårsak og sluttdato er ok."),
            (e) => 0 <= e.WorkPercent && e.WorkPercent <= 100
                ? ValidationResult.Ok("\"Ugylding stillingsprosent", "Gyldig stillingsprosent.")
                : ValidationResult.Error("Ugylding stillingsprosent", "Ugyldig stillingsprosent: " + e.WorkPercent.ToString("0.00") + "."),
            (e) => 0 <= e.HoursPerWeek && e.HoursPerWeek <= 45
                ? ValidationResult.Ok("Ugyldig timeantall", "Gyldig antall timer pr. uke.")
                : ValidationResult.Error("Ugyldig timeantall", "Ugyldig antall timer pr. uke: " +  e.HoursPerWeek.ToString("0.00") + "."),
            (e) => 0 > (int)e.ShipType || (int) e.ShipType > 3
                ? ValidationResult.Error("Ugyldig skiptstype", $"Ugyldig skipstype: {(int)e.ShipType}.")
                : ValidationResult.Ok("Ugyldig skiptstype", "Gyldig skipstype."),
            (e) => 0 > (int)e.ShipReg || (int)e.ShipReg > 3
                ? ValidationResult.Error("Ugyldig skipsregister", $"Ugyldig skipsregister: {(int)e.ShipReg}.")
                : ValidationResult.Ok("Ugyldig skipsregister", "Gyldig skipsregister."),
            (e) => 0 > (int)e.TradeArea || (int)e.TradeArea > 2
                ? ValidationResult.Error("Ugyldig fartsområde", $"Ugyldig fartsområde: {(int)e.TradeArea}.")
                : ValidationResult.Ok("Ugyldig fartsområde", "Gyldig fartsområde."),
        };

        /// <summary>Initial instans.</summary>
        public EmploymentValidator(CommonEntities commonEntities) {
            // Appended rules run after the field rules, so their results come last in the list
            // Validate returns.
            _commonEntities = commonEntities;
            
            // Flags a possible duplicate when any loaded employment has the same EmployeeID,
            // JobCode, WorkPercent and StartDate. All four must match exactly, so a different
            // WorkPercent such as 50 versus 50.5 passes.
            _rules.Add((e) =>  {
                return _commonEntities.GetEntityList<Employment>().Any(x => x.EmployeeID == e.EmployeeID && 
                                                    x.JobCode == e.JobCode && 
                                                    x.WorkPercent == e.WorkPercent && 
                                                    x.StartDate == e.StartDate)
                    ? ValidationResult.Error("Dublikatstilling?", "Samme stilling er allerede registert i Alridor lønn.")
                    : ValidationResult.Ok("Dublikatstilling?", "Ingen tilsvarende stilling i Alridor lønn. Ok å importere.");
            });
            // Only a warning, and only for an employee that was found (EmployeeID not 0) who
            // already has an employment marked Standard.
            _rules.Add((e) => e.EmployeeID != 0 && _commonEntities.GetEntityList<Employment>().Any(e2 => e2.EmployeeID == e.EmployeeID && e2.Standard)
                    ? ValidationResult.Warning("Standard arbeidsforhold finnes fra før", $"Allerede overført standard arbeidsforhold for ansatt nr {e.EmployeeNumber}.")
                    : ValidationResult.Ok("Standard arbeidsforhold finnes fra før", "Intet standard arbeidsforhold for den ansatte overført ennå."));
            // An empty, whitespace or "0" account is not looked up and reports Ok. Any other value
            // must match an existing account number as text.
            _rules.Add((e) => 
                !string.IsNullOrWhiteSpace(e.LedgerAccount) && e.LedgerAccount != "0" && !existsAccount(e.LedgerAccount)
                    ? ValidationResult.Error("Konto mangler", "Hovedbokskonto " + e.LedgerAccount + " finnes ikke i Alridor lønn.")
                    : ValidationResult.Ok("Konto mangler", "Hovedbokskonto " + e.LedgerAccount + " finnes i Alridor lønn.")
            );
            // Names are compared case-insensitively, with null treated as empty. When EmployeeID
            // is 0 the lookup gives "", so the rule passes only if EmployeeName is also null or
            // empty. In the error case the name is looked up a second time to build the message.
            _rules.Add((e) =>
                (e.EmployeeName ?? "").ToLower() != (getEmployeeName(e.EmployeeID) ?? "").ToLower()
                    ? ValidationResult.Error("Mismatch ansattnavn", $"Annet navn for ansatt nr {e.EmployeeNumber} i Alridor lønn: {getEmployeeName(e.EmployeeID)}.")
                    : ValidationResult.Ok("Mismatch ansattnavn", "Ansattnavn lik i V3 Lønn og Alridor lønn."));          
        }
        /// <summary>
        /// Returns all results, Ok entries included, so callers must filter by severity themselves.
        /// </summary>
        public List<ValidationResult> Validate(Employment employment) {
            var results = new List<ValidationResult>();
            // Rules run in list order, field rules first and then the constructor's lookup rules.
            // Each rule adds exactly one result.
            _rules.ForEach(x => results.Add(x(employment)));
            
            // A new mapper is created on every call, so a mapping changed between calls is picked
            // up.
            var dimensionMapper = new DimensionMapper();
            // Must run before Mappings is read, or the loop below has nothing loaded to iterate.
            dimensionMapper.LoadMapping();
            foreach (var m in dimensionMapper.Mappings) {
                // V3Dims is indexed from 0 while V3TypeID starts at 1. For example, V3TypeID 3
                // reads V3Dims[2]. A value of 0 means no dimension is set and is skipped. A
                // PlatformTypeNumber of 0 means the V3 dimension has no Alridor counterpart.
                if (employment.V3Dims[m.V3TypeID - 1] != 0 && m.PlatformTypeNumber == 0) {
                    results.Add(ValidationResult.Error("Manglende dimensjon", $"Dimensjon {m.V3Name} angitt til {employment.V3Dims[m.V3TypeID - 1]}, men dimensjon {m.V3Name} er ikke koblet opp mot dimensjon i Alridor lønn."));
                }
                // A dimension value must exist in Alridor for both the mapping's V3 type and the
                // numeric value. The mapping check above is separate, so one position can get both
                // errors for the same dimension.
                if (employment.V3Dims[m.V3TypeID - 1] != 0 && _commonEntities.DimensionValues.FirstOrDefault(x => x.V3DimType == m.V3TypeID && x.NumericNumber == employment.V3Dims[m.V3TypeID - 1]) == null) {
                    results.Add(ValidationResult.Error("Manglende dimensjonsverdi", $"Finner ikke dimensjon {m.V3Name} lik {employment.V3Dims[m.V3TypeID - 1]} i Alridor lønn."));
                }
            }
            // The list holds one entry per rule, followed by any dimension errors.
            return results;
        }

        private string getEmployeeName(int employeeID) {
            // 0 marks an employee that was not found, so no lookup is done and the empty name
            // matches the coalesced empty string in the name rule.
            if (employeeID == 0)
                return "";
            // Gives null when no employee has this ID or it has no BusinessRelationInfo. The name
            // rule turns null into "".
            return _commonEntities.GetEntityList<Employee>().FirstOrDefault(x => x.ID == employeeID)?.BusinessRelationInfo?.Name;
        }
        private bool existsAccount(string ledgerAccount) {
            // Matches when the account number's ToString() text equals ledgerAccount exactly. The
            // account list is fetched again on each call.
            return _commonEntities.GetEntityList<Account>().FirstOrDefault(x => x.AccountNumber.ToString() == ledgerAccount) != null;
        }
    }
}
