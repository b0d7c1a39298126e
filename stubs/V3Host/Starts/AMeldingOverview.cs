// The host's A-melding overview menu item: `amelding-overview` calls Generator.ShowMeldingsOversikt, which opens
// the message overview (melding) modeless, and runs the host's message loop until that window is closed.
using System.Linq;
using System.Windows.Forms;
using pelbenor.edag.lps;

namespace V3Host.Starts
{
    [HostStart("amelding-overview")]
    public static class AMeldingOverview
    {
        public static int Run(string[] args)
        {
            new Generator().ShowMeldingsOversikt();
            var form = Application.OpenForms.Cast<Form>().LastOrDefault();
            if (form == null)
                return 1;
            Application.Run(form);
            return 0;
        }
    }
}
