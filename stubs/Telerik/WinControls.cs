// Stands in for Telerik UI for WinForms (Telerik.WinControls, not served by any registry): the base
// types, enums, themes and localization that the callers in 001, 003, 005 and 006 use, written from
// those callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum RadDropDownStyle { DropDown, DropDownList }
    public enum DisplayStyle { Text, Image }
    public enum ElementVisibility { Visible, Collapsed }
    public enum RadAutoSizeMode { FitToAvailableSize }

    /// <summary>Names a property of an element so that ResetValue can clear it.</summary>
    public class RadProperty
    {
        public string Name { get; }
        public RadProperty(string name) { Name = name; }
    }

    /// <summary>A visual part of a control; elements may hold child elements.</summary>
    public class RadElement
    {
        public Padding Margin { get; set; }
        public List<RadElement> Children { get; } = new List<RadElement>();
    }

    /// <summary>The root element of a control: layout settings the designer sets.</summary>
    public class RootRadElement : RadElement
    {
        public ContentAlignment Alignment { get; set; }
        public RadAutoSizeMode AutoSizeMode { get; set; }
        public Size MinSize { get; set; }
    }

    public class ToolTipTextNeededEventArgs : EventArgs
    {
        public string ToolTipText { get; set; }
    }
    public delegate void ToolTipTextNeededEventHandler(object sender, ToolTipTextNeededEventArgs e);

    public class Theme
    {
        public string Name { get; }
        public Theme(string name) { Name = name; ThemeRepository.Register(this); }
    }

    /// <summary>Themes register themselves when created; ControlDefault keeps the chosen one (the stand-in
    /// draws every control in the plain Windows Forms look).</summary>
    public static class ThemeRepository
    {
        static readonly Dictionary<string, Theme> _themes = new Dictionary<string, Theme>(StringComparer.OrdinalIgnoreCase);
        public static Theme ControlDefault { get; set; }
        internal static void Register(Theme theme) { _themes[theme.Name] = theme; }
        public static Theme FindTheme(string name) => name != null && _themes.TryGetValue(name, out var t) ? t : null;
    }
}

namespace Telerik.WinControls.Enumerations
{
    public enum ToggleState { Off, On, Indeterminate }
}

namespace Telerik.WinControls.Themes
{
    public class Windows8Theme : Theme
    {
        public Windows8Theme() : base("Windows8") { }
    }
}

namespace Telerik.WinControls.Localization
{
    /// <summary>Holds the provider that controls of one kind read their texts from.</summary>
    public static class LocalizationProvider<T> where T : class, new()
    {
        static T _current;
        public static T CurrentProvider
        {
            get { return _current ?? (_current = new T()); }
            set { _current = value; }
        }
    }
}

namespace Telerik.WinControls.UI.Localization
{
    /// <summary>Texts of the grid by id; derived providers override GetLocalizedString.</summary>
    public class RadGridLocalizationProvider
    {
        public const string NoDataText = "NoDataText";

        public virtual string GetLocalizedString(string id)
        {
            return id == NoDataText ? "No data to display" : id;
        }
    }
}

namespace Telerik.WinControls.Primitives
{
    /// <summary>Draws an image with text beside it, the image first or (imageRight) last.</summary>
    internal static class ImageTextPrimitive
    {
        internal static void Draw(Graphics g, Rectangle r, Image image, bool imageRight, string text, Font font, Color color, bool alignRight)
        {
            g.DrawImage(image, imageRight ? r.Right - image.Width : r.X, r.Y + (r.Height - image.Height) / 2, image.Width, image.Height);
            var textBounds = new Rectangle(imageRight ? r.X : r.X + image.Width + 2, r.Y, r.Width - image.Width - 2, r.Height);
            TextRenderer.DrawText(g, text, font, textBounds, color,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | (alignRight ? TextFormatFlags.Right : TextFormatFlags.Left));
        }
    }
}
