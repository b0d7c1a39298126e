// The host's "send to web" menu on a register: `platform-send <Kunde|Vare|Ordre> [key1,key2,...]` calls Manager.SendByCSV
// as the host does (no keys: all records) and keeps its message loop running until the upload window closes.
using System;
using System.Linq;
using System.Windows.Forms;
using Pelbenor.Platform.UI;

namespace V3Host.Starts
{
    [HostStart("platform-send")]
    public static class PlatformSend
    {
        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: platform-send <Kunde|Vare|Ordre> [key1,key2,...]");
                return 2;
            }
            new Manager().SendByCSV(args[0], args.Length > 1 ? args[1] : "", 0);
            var upload = Application.OpenForms.OfType<frmUpload>().LastOrDefault(f => f.Visible);
            if (upload == null)
                return 1;
            Application.Run(upload);
            return 0;
        }
    }
}
