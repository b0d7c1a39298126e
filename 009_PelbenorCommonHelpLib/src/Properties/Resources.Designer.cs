namespace Pelbenor.Common.HelpLib.Properties
{
    /// <summary>The library's embedded resources (Resources.resx).</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager _resourceManager;

        internal static global::System.Resources.ResourceManager ResourceManager
            => _resourceManager ??= new global::System.Resources.ResourceManager("Pelbenor.Common.HelpLib.Properties.Resources", typeof(Resources).Assembly);

        internal static global::System.Drawing.Icon PelbenorIcon_2023 => (global::System.Drawing.Icon)ResourceManager.GetObject("PelbenorIcon_2023");
    }
}
