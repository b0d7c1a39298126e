using System.Configuration;

namespace Pelbenor.Platform.Properties
{
    /// <summary>The library's user settings (user.config).</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>How many port checks have taken more than half a second.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LongRunningTestsCount
        {
            get { return (int)this[nameof(LongRunningTestsCount)]; }
            set { this[nameof(LongRunningTestsCount)] = value; }
        }
    }
}
