// Stands in for Telerik UI for WinForms' split container and docking (Telerik.WinControls.UI and
// .UI.Docking, not served by any registry), written from the designer code of 003 frmTestTransformer:
// split panels are laid out in a row (or, with Orientation.Horizontal, in a column), each keeping its
// size along that line except the one whose SizeMode is Fill (else the last), which takes the rest; a
// tab strip shows its selected window under a caption.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI.Docking;

namespace Telerik.WinControls.UI
{
    public class SplitPanelSizeInfo
    {
        public Size AbsoluteSize { get; set; }
        public Size SplitterCorrection { get; set; }
        public SplitPanelSizeMode SizeMode { get; set; }
    }

    public class SplitPanel : Panel, ISupportInitialize
    {
        public SplitPanelSizeInfo SizeInfo { get; } = new SplitPanelSizeInfo();
        public RootRadElement RootElement { get; } = new RootRadElement();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadSplitContainer : SplitPanel
    {
        Orientation _orientation = Orientation.Vertical;
        public int SplitterWidth { get; set; } = 4;
        public bool IsCleanUpTarget { get; set; }

        public Orientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; PerformLayout(); }
        }

        /// <summary>
        /// The panels are only placed, with a gap of SplitterWidth between them. Unlike Telerik's
        /// split container, that gap cannot be dragged to resize the panels. SizeInfo's
        /// AbsoluteSize and SplitterCorrection are never read.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            var panels = Controls.OfType<SplitPanel>().Where(p => p.Visible).ToList();
            if (panels.Count == 0) return;
            var area = DisplayRectangle;
            bool stacked = _orientation == Orientation.Horizontal;
            var fill = panels.FirstOrDefault(p => p.SizeInfo.SizeMode == SplitPanelSizeMode.Fill) ?? panels.Last();
            int rest = (stacked ? area.Height : area.Width) - SplitterWidth * (panels.Count - 1)
                - panels.Where(p => p != fill).Sum(p => stacked ? p.Height : p.Width);
            int pos = stacked ? area.Top : area.Left;
            foreach (var p in panels)
            {
                int length = p == fill ? Math.Max(0, rest) : stacked ? p.Height : p.Width;
                p.Bounds = stacked ? new Rectangle(area.Left, pos, area.Width, length) : new Rectangle(pos, area.Top, length, area.Height);
                pos += length + SplitterWidth;
            }
        }
    }
}

namespace Telerik.WinControls.UI.Docking
{
    public enum DockState { Docked, TabbedDocument }
    public enum SplitPanelSizeMode { Auto, Fill }

    public class RadDock : RadSplitContainer
    {
        public DockWindow ActiveWindow { get; set; }
        public DocumentContainer MainDocumentContainer { get; set; }
    }

    public class DocumentContainer : RadSplitContainer { }

    public class DockWindow : Panel
    {
        public string Caption { get; set; }
        public DockState PreviousDockState { get; set; }
    }

    public class ToolWindow : DockWindow { }
    public class DocumentWindow : DockWindow { }

    /// <summary>Shows the window at SelectedIndex below a caption: the strip's Text, else the window's.</summary>
    public class DockTabStrip : SplitPanel
    {
        int _selectedIndex;
        public bool CanUpdateChildIndex { get; set; }

        public DockTabStrip()
        {
            Padding = new Padding(0, 22, 0, 0);
            ResizeRedraw = true;
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                var windows = Controls.OfType<DockWindow>().ToList();
                for (int i = 0; i < windows.Count; i++) windows[i].Visible = i == value;
                Invalidate();
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            e.Control.Dock = DockStyle.Fill;
            SelectedIndex = _selectedIndex;
        }

        /// <summary>
        /// Only a caption bar is drawn. Unlike Telerik's tab strips, there are no tabs to click, so
        /// the shown window changes only through SelectedIndex.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var window = Controls.OfType<DockWindow>().ElementAtOrDefault(_selectedIndex);
            var caption = string.IsNullOrEmpty(Text) ? window?.Text : Text;
            var bar = new Rectangle(0, 0, Width, Padding.Top);
            e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, bar);
            TextRenderer.DrawText(e.Graphics, caption, Font, bar, SystemColors.ActiveCaptionText, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }
    }

    public class ToolTabStrip : DockTabStrip { }
    public class DocumentTabStrip : DockTabStrip { }
}
