// The host's base register upload: `platform-upload` opens Manager's upload wizard (modal) as the host does.
using Pelbenor.Platform.UI;

namespace V3Host.Starts
{
    [HostStart("platform-upload")]
    public static class PlatformUpload
    {
        public static int Run(string[] args)
        {
            new Manager().ActivateTransferBaseDataWizard(0);
            return 0;
        }
    }
}
