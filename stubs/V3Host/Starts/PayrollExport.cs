// The host's start of the payroll export add-on (005): `payroll-export` opens its six-page wizard, with no
// owner window, as the host does through Startup.Start(parentHwnd).
using Pelbenor.BizFactory;
using Pelbenor.Platform.PayrollExport;

namespace V3Host.Starts
{
    [HostStart("payroll-export")]
    public static class PayrollExport
    {
        public static int Run(string[] args)
        {
            new Startup { US = PelbenorContextSingleton.Get().GetV3Context() }.Start(0);
            return 0;
        }
    }
}
