namespace pelbenor.edag.lps.Properties
{
    /// <summary>The A-melding's embedded images (Resources.resx).</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager _resourceManager;

        internal static global::System.Resources.ResourceManager ResourceManager
            => _resourceManager ??= new global::System.Resources.ResourceManager("pelbenor.edag.lps.Properties.Resources", typeof(Resources).Assembly);

        internal static global::System.Drawing.Bitmap wheel_1616 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("wheel_1616");

        internal static global::System.Drawing.Bitmap navigate_down1616 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("navigate_down1616");
    }
}
