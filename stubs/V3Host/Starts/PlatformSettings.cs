// The host's platform login settings: `platform-settings` opens Manager's settings dialog; 0 when saved.
using Pelbenor.Platform.UI;

namespace V3Host.Starts
{
    [HostStart("platform-settings")]
    public static class PlatformSettingsStart
    {
        public static int Run(string[] args)
        {
            return new Manager().EditSavedSettings() ? 0 : 1;
        }
    }
}
