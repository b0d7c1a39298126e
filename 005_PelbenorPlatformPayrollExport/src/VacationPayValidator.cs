/*
 * Checks vacation pay lines against a fixed set of rules and returns one result per rule. Five
 * rules test fields on the line itself. The constructor adds two more that look up data in the
 * shared CommonEntities: one compares the name with the employee's name, and one checks whether
 * the line was already transferred. Each rule returns Ok or Error/Warning under the same
 * description, which lets the filters match on description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    public class VacationPayValidator
    {
        private readonly CommonEntities _commonEntities;

        /// <summary>
        /// Each rule always yields a result, Ok included, so Validate returns seven entries for
        /// every line.
        /// </summary>
        private List<Func<VacationPayLine, ValidationResult>> _rules = new List<Func<VacationPayLine, ValidationResult>>()
        {
            x => x.EmployeeNumber == 0 ? ValidationResult.Error("Ansattnr mangler", "Ansattnummer ikke angitt.") : ValidationResult.Ok("Ansattnr mangler", "Ansattnummer er angitt."),
            x => x.EmployeeID == 0 ? ValidationResult.Error("Ansatt ikke funnet", "Ansatt ikke funnet i Alridor lønn.") : ValidationResult.Ok("Ansatt ikke funnet", "Ansatt funnet i Alridor lønn."),
            x => string.IsNullOrWhiteSpace(x.Name) ? ValidationResult.Warning("Ansattnavn mangler", "Ansattnavn er ikke angitt.") : ValidationResult.Ok("Ansattnavn mangler", "Ansattnavn er angitt."),
            x => x.ManualVacationPayBase == 0 ? ValidationResult.Error("Grunnlag mangler", "Feriepengegrunnlag er ikke angitt.") : ValidationResult.Ok("Grunnlag mangler", "Feriepengegrunnlag er angitt."),
            x => x.Year == 0 ? ValidationResult.Error("Opptjeningsår mangler", "Opptjeningsår er ikke angitt.") : ValidationResult.Ok("Opptjeningsår mangler", "Opptjeningsår er angitt.")
        };

        public VacationPayValidator(CommonEntities commonEntities)
        {
            _commonEntities = commonEntities;

            _rules.Add(vpl =>
            {
                // Null names on either side count as empty. The employee is the first one whose ID
                // matches; if none matches, the name is compared against empty.
                if ((vpl.Name ?? string.Empty).Equals(getEmployee(vpl.EmployeeID)?.BusinessRelationInfo?.Name ?? string.Empty))
                    return ValidationResult.Ok("Ansattnavn mismatch", "Ansattnavn i Alridor lønn er likt.");

                return ValidationResult.Error("Ansattnavn mismatch", "Ansattnavn i Alridor lønn er forskjellig: " + (getEmployee(vpl.EmployeeID)?.BusinessRelationInfo?.Name ?? string.Empty) + ".");
            });

            _rules.Add(vpl =>
            {
                // Any stored line with the same EmployeeID and Year counts as a match, so two
                // lines for one employee and year both report "Allerede overført".
                if (!_commonEntities.GetEntityList<VacationPayLine>().Any(x => x.EmployeeID == vpl.EmployeeID && x.Year == vpl.Year))
                    return ValidationResult.Ok("Allerede overført", "Feriepengegrunnlag ennå ikke overført.");

                return ValidationResult.Error("Allerede overført", "Feriepengegrunnlag er allerede overført.");
            });
        }

        /// <summary>
        /// Rules run in list order, the five field rules first and then the two added in the
        /// constructor, so the order of results is stable.
        /// </summary>
        internal List<ValidationResult> Validate(VacationPayLine line)
        {
            var results = new List<ValidationResult>();
            _rules.ForEach(x => { results.Add(x(line)); });

            return results;
        }

        private Payroll.Employee getEmployee(int id)
        {
            return _commonEntities.GetEntityList<Payroll.Employee>().FirstOrDefault(e => e.ID == id);
        }
    }
}
