namespace pelbenor.edag.tbm.Properties
{
    /// <summary>The feedback viewer's embedded images (Resources.resx).</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager _resourceManager;

        internal static global::System.Resources.ResourceManager ResourceManager
            => _resourceManager ??= new global::System.Resources.ResourceManager("pelbenor.edag.tbm.Properties.Resources", typeof(Resources).Assembly);

        internal static global::System.Drawing.Bitmap text_tree => (global::System.Drawing.Bitmap)ResourceManager.GetObject("text_tree");
        internal static global::System.Drawing.Bitmap check => (global::System.Drawing.Bitmap)ResourceManager.GetObject("check");
        internal static global::System.Drawing.Bitmap forbidden => (global::System.Drawing.Bitmap)ResourceManager.GetObject("forbidden");
        internal static global::System.Drawing.Bitmap information => (global::System.Drawing.Bitmap)ResourceManager.GetObject("information");
        internal static global::System.Drawing.Bitmap lightbulb_on => (global::System.Drawing.Bitmap)ResourceManager.GetObject("lightbulb_on");
        internal static global::System.Drawing.Bitmap stop => (global::System.Drawing.Bitmap)ResourceManager.GetObject("stop");
        internal static global::System.Drawing.Bitmap warning => (global::System.Drawing.Bitmap)ResourceManager.GetObject("warning");
        internal static global::System.Drawing.Bitmap document_text => (global::System.Drawing.Bitmap)ResourceManager.GetObject("document_text");
        internal static global::System.Drawing.Bitmap about => (global::System.Drawing.Bitmap)ResourceManager.GetObject("about");
        internal static global::System.Drawing.Bitmap help_earth => (global::System.Drawing.Bitmap)ResourceManager.GetObject("help_earth");
        internal static global::System.Drawing.Bitmap delete2 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("delete2");
        internal static global::System.Drawing.Bitmap copy => (global::System.Drawing.Bitmap)ResourceManager.GetObject("copy");
    }
}
