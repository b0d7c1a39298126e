// The host's start of the payroll import add-on (006): `payroll-import` opens its window through
// Startup.Show(0), with no owner window, and runs the host's message loop until the window is closed.
using System.Linq;
using System.Windows.Forms;
using Pelbenor.Platform.PayRollImport.UI;

namespace V3Host.Starts
{
    [HostStart("payroll-import")]
    public static class PayrollImport
    {
        public static int Run(string[] args)
        {
            new Startup().Show(0);
            var form = Application.OpenForms.Cast<Form>().LastOrDefault();
            if (form == null)
                return 1;
            Application.Run(form);
            return 0;
        }
    }
}
