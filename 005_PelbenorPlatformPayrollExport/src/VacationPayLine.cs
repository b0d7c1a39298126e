/*
 * One vacation pay row for an employee and earning year, carrying editable amounts, a selection
 * flag and the validation results attached to it. AlreadyTransferred is derived from those
 * results, and ToDictionary turns five of the fields into named text values.
 */
using System.Collections.Generic;
using System.Linq;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    public class VacationPayLine : Extendable, IValidatedEntity
    {
        public bool IsSelected { get; set; }
        public int EmployeeNumber { get; set; }
        public string Name { get; set; }
        public int EmployeeID { get; set; }
        public decimal SystemVacationPayBase { get; set; }
        public decimal ManualVacationPayBase { get; set; }
        public decimal Over60VacationPayBase { get; set; }

        public decimal Rate { get; set; }
        public decimal VacationPay { get; set; }

        public decimal Rate60 { get; set; }
        public decimal VacationPay60 { get; set; }

        public decimal PaidVacationPay { get; set; }
        public decimal PaidTaxFreeVacationPay { get; set; }
        public decimal Withdrawal { get; set; }
        public int Age { get; set; }
        public int Year { get; set; }
        public decimal MissingEarlierVacationPay { get; set; }
        public bool Over6GAnd60 { get; set; }
        public decimal RestLastYear { get; set; }
        public decimal TotalRest { get; set; }

        /// <summary>
        /// Must be set before AlreadyTransferred is read, since Any on a null list throws.
        /// </summary>
        public List<ValidationResult> Validations { get; set; }

        /// <summary>
        /// True only when an Error result has exactly the description "Allerede overført", which is
        /// the description the validator's transfer rule uses. Ok results with the same description
        /// do not count.
        /// </summary>
        public bool AlreadyTransferred => Validations.Any(x => x.Type == ValidationResultType.Error && x.Description == "Allerede overført");

        /// <summary>
        /// Only the manual base is written, not the system or over-60 base. It is formatted with
        /// two decimals in the current culture, so 1234.5 becomes "1234.50" or "1234,50". A null
        /// Name gives a null value.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string>()
            {
                { "Ansattnr",  EmployeeNumber.ToString() },
                { "AnsattId", EmployeeID.ToString()},
                { "Ansattnavn", Name },
                { "Feriepengegrunnlag", ManualVacationPayBase.ToString("0.00") },
                { "Opptjeningsår", Year.ToString() },
            };
        }

    }
}
