/*
 * Holds car details for a salary transaction: range, electric drive, registration year.
 */
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    public class SalaryTransactionCarInfo: Extendable
    {
        public bool IsLongRange { get; set; }
        public bool IsElectric { get; set; }
        public int RegistrationYear { get; set; }
    }
}
