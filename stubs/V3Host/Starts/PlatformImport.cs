// The host's import from the web platform: `platform-import` opens Manager's import wizard (modal) as the host does.
using Pelbenor.Platform.UI;

namespace V3Host.Starts
{
    [HostStart("platform-import")]
    public static class PlatformImport
    {
        public static int Run(string[] args)
        {
            new Manager().ActivateImportFromPlatformWizard(0);
            return 0;
        }
    }
}
