/*
 * Checks a mapped Employee against an ordered list of rules and returns one ValidationResult per
 * rule. Each rule yields Ok, or an Error or Warning under the same title. Ten rules look only at
 * the employee's own fields. Three more, added in the constructor because they need
 * CommonEntities, compare the employee with the platform employees already loaded there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Pelbenor.BizFactory;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    public class EmployeeValidator
    {
        private readonly CommonEntities _commonEntities;

        /// <summary>
        /// Field initializers run before this body, so these three rules are appended after the ten
        /// list rules and Validate reports them last. Each rule rescans the loaded employee list on
        /// every call.
        /// </summary>
        public EmployeeValidator(CommonEntities commonEntities)
        {
            _commonEntities = commonEntities;

            // Error when any loaded platform employee already has this employee number;
            // EmployeeSummary.AlreadyTransferred looks for this title.
            _rules.Add(employee => 
                !_commonEntities.GetEntityList<Employee>().Select(x => x.EmployeeNumber).ToList().Contains(employee.EmployeeNumber)
                    ? ValidationResult.Ok("Allerede overført", "Ansatt ennå ikke overført til Alridor lønn.")
                    : ValidationResult.Error("Allerede overført", $"Det finnes allerede en ansatt med ansatt nr {employee.EmployeeNumber} i Alridor lønn.")
            );

            // Passes when the number is new; otherwise the names must match ignoring case. When
            // the employee has no business relation or no stored name, the missing name is
            // compared as null.
            _rules.Add(employee =>
                !_commonEntities.GetEntityList<Employee>().Select(x => x.EmployeeNumber).ToList().Contains(employee.EmployeeNumber) || string.Equals(getEmployeeName(employee.EmployeeNumber), employee.BusinessRelationInfo?.Name, StringComparison.CurrentCultureIgnoreCase)
                    ? ValidationResult.Ok("Mismatch ansatt navn", "Ansatt enten ikke overført eller ansattnavn lik i Alridor lønn")
                    : ValidationResult.Error("Mismatch ansatt navn", $"Annet navn for ansatt nr {employee.EmployeeNumber} i Alridor lønn: {getEmployeeName(employee.EmployeeNumber)}.")
            );

            // Error when a non-empty social security number already exists among the platform
            // employees, whichever employee number holds it.
            _rules.Add(employee =>
                !string.IsNullOrEmpty(employee.SocialSecurityNumber) &&
                _commonEntities.GetEntityList<Employee>().Select(x => x.SocialSecurityNumber).ToList()
                    .Contains(employee.SocialSecurityNumber)
                    ? ValidationResult.Error(
                        "Konflikt fødselsnr",
                        "Det finnes allerede en ansatt med samme fødselsnummer " + employee.SocialSecurityNumber +
                        " i Alridor lønn.")
                    : ValidationResult.Ok("Konflikt fødselsnr",
                        "Ingen ansatte med samme fødselsnummer i Alridor lønn.")
            );
        }

        /// <summary>
        /// Returns "" for number 0, and null when no platform employee has the number or that
        /// employee has no name.
        /// </summary>
        private string getEmployeeName(int employeeNumber)
        {
            if (employeeNumber == 0) { return ""; }

            var employee = _commonEntities.GetEntityList<Employee>().FirstOrDefault(x => x.EmployeeNumber == employeeNumber);

            return employee?.BusinessRelationInfo?.Name;
        }

        /// <summary>
        /// Holds only static lambdas, since field initializers cannot use instance members; rules
        /// needing _commonEntities are added in the constructor. The phone rule warns only for a
        /// non-blank number under 8 characters once spaces are removed, e.g. "22 33 44" has 6. The
        /// bank-registry rule reads BankID through ?., so a missing account gives null != 0 and
        /// passes, leaving the previous rule to warn. The international ID rule applies only when
        /// the social security number is empty.
        /// </summary>
        readonly List<Func<Employee, ValidationResult>> _rules = new List<Func<Employee, ValidationResult>>
        {
            employee => employee.EmployeeNumber == 0 
                ? ValidationResult.Error("Ansattnummer mangler", "Ansattnummer mangler.")
                : ValidationResult.Ok("Ansattnummer mangler", "Ansattnummer angitt korrekt."),

            employee => !string.IsNullOrWhiteSpace(employee.BusinessRelationInfo?.Name) 
                ? ValidationResult.Ok("Ansattnavn mangler", "Ansattnavn angitt korrekt.")
                : ValidationResult.Error("Ansattnavn mangler", "Ansattnavn mangler."),

            employee => !string.IsNullOrEmpty(employee.SocialSecurityNumber) && !SocialSecurityNumberValidator.IsValid(employee.SocialSecurityNumber) 
                ? ValidationResult.Error("Ugyldig fødselsnummer", "Ugyldig fødselsnummer")
                : ValidationResult.Ok("Ugyldig fødselsnummer", "Gyldig fødselsnummer (eller ikke utfylt)."),

            employee => string.IsNullOrEmpty(employee.SocialSecurityNumber) 
                        && (string.IsNullOrEmpty(employee.InternationalID) || string.IsNullOrEmpty(employee.InternasjonalIDCountry) || string.IsNullOrEmpty(employee.InternasjonalIDType))
                ? ValidationResult.Error("Internasjonal ID mangler", "Fødselsnummer mangler og internasjonal Id er ikke utfylt.")
                : ValidationResult.Ok("Internasjonal ID mangler", "Gyldig internasjonal id."),

            employee => employee.SubEntityID != 0 
                ? ValidationResult.Ok("Virksomhetsnr mangler", "Virksomhetsnummer angitt korrekt.")
                : ValidationResult.Error("Virksomhetsnr mangler", "Virksomhetsnummer mangler eller er ugyldig."),

            employee => !string.IsNullOrWhiteSpace(employee.BusinessRelationInfo?.InvoiceAddress?.AddressLine1) ||
                        !string.IsNullOrWhiteSpace(employee.BusinessRelationInfo?.InvoiceAddress?.PostalCode)
                ? ValidationResult.Ok("Adresse mangler", "Adresse angitt.")
                : ValidationResult.Warning("Adresse mangler", "Adresse mangelfull/ikke angitt."),

            employee => employee.BusinessRelationInfo?.DefaultPhone == null ||
                        string.IsNullOrWhiteSpace(employee.BusinessRelationInfo.DefaultPhone.Number) ||
                        employee.BusinessRelationInfo.DefaultPhone.Number.Replace(" ","").Length >= 8
                ? ValidationResult.Ok("Telefonnr ukorrekt", "Telefonnummer er gyldig.")
                : ValidationResult.Warning("Telefonnr ukorrekt", "Telefonnummer ser ikke korrekt ut."),

            employee => employee.BusinessRelationInfo?.DefaultEmail == null ||
                        string.IsNullOrWhiteSpace(employee.BusinessRelationInfo.DefaultEmail.EmailAddress) ||
                        IsEmailAddressValid(employee.BusinessRelationInfo.DefaultEmail.EmailAddress) 
                ? ValidationResult.Ok("Epost ukorrekt", "Epostadress er gyldig.")
                : ValidationResult.Warning("Epost ukorrekt", "Epostadresse ser ikke korrekt ut."),

            employee => employee.BusinessRelationInfo?.DefaultBankAccount != null
                ? ValidationResult.Ok("Bankkonto mangler", "Bankkonto angitt.")
                : ValidationResult.Warning("Bankkonto mangler", "Bankkonto ikke angitt."),
            
            employee => employee.BusinessRelationInfo?.DefaultBankAccount?.BankID != 0
                ? ValidationResult.Ok("Bankkonto ikke funnet", "Bankkonto funnet i bankregisteret.")
                : ValidationResult.Warning("Bankkonto ikke funnet", "Bankkonto ikke funnet i bankregisteret."),
        };
        
        public List<ValidationResult> Validate(Employee employee)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            // Runs every rule in order, so the result always has one entry per rule, thirteen in
            // all, whether they pass or not.
            _rules.ForEach(x => { results.Add(x.Invoke(employee) ); });
            return results;
        }
        
        /// <summary>
        /// Missing or blank addresses never reach this method, because the email rule passes them
        /// first.
        /// </summary>
        private static bool IsEmailAddressValid(string emailAddress)
        {
            // The local part is either quoted or unquoted characters with no leading, trailing or
            // doubled dot. The domain must start and end with a letter or digit and end in a dot
            // followed by a letters-only part. IgnoreCase lets the a–å ranges match upper case as
            // well.
            const string pattern = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-å0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-å0-9][\w\.-]*[a-å0-9]\.[a-å][a-å\.]*[a-å]$";

            return Regex.IsMatch(emailAddress, pattern, RegexOptions.IgnoreCase);
        }
    }
}
