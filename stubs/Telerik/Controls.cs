// Stands in for Telerik UI for WinForms (Telerik.WinControls.UI, not served by any registry): the
// buttons, labels, panels, check boxes, drop-downs, progress bar and page view that 001, 003 and 005
// use, each built on the Windows Forms control closest to it, written from those callers.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI.Data;

namespace Telerik.WinControls.UI.Data
{
    /// <summary>
    /// The args carry no Position in this stub, unlike Telerik's PositionChangedEventArgs, which
    /// gives the new position.
    /// </summary>
    public class PositionChangedEventArgs : EventArgs { }
    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
}

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// The args carry no ToggleState in this stub, unlike Telerik's StateChangedEventArgs, which
    /// gives the new state.
    /// </summary>
    public class StateChangedEventArgs : EventArgs { }
    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs args);

    public class RadPanel : Panel, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>Sizes itself to its text, as the designer sizes assume.</summary>
    public class RadLabel : Label, ISupportInitialize
    {
        public RadLabel() { AutoSize = true; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>Asks for its tool tip through ToolTipTextNeeded each time the mouse enters.</summary>
    public class RadButton : Button, ISupportInitialize
    {
        readonly ToolTip _toolTip = new ToolTip();
        public event ToolTipTextNeededEventHandler ToolTipTextNeeded;

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            var args = new ToolTipTextNeededEventArgs();
            ToolTipTextNeeded?.Invoke(this, args);
            _toolTip.SetToolTip(this, args.ToolTipText);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _toolTip.Dispose();
            base.Dispose(disposing);
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>ToggleState mirrors CheckState (Off/On/Indeterminate = Unchecked/Checked/Indeterminate).</summary>
    public class RadCheckBox : CheckBox, ISupportInitialize
    {
        public event StateChangedEventHandler ToggleStateChanged;
        public DisplayStyle DisplayStyle { get; set; }

        public ContentAlignment CheckAlignment
        {
            get { return CheckAlign; }
            set { CheckAlign = value; }
        }

        public ToggleState ToggleState
        {
            get { return (ToggleState)CheckState; }
            set { CheckState = (CheckState)value; }
        }

        protected override void OnCheckStateChanged(EventArgs e)
        {
            base.OnCheckStateChanged(e);
            ToggleStateChanged?.Invoke(this, new StateChangedEventArgs());
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>An item of a drop-down list; the list shows its Text.</summary>
    public class RadListDataItem
    {
        public string Text { get; set; }
        public bool TextWrap { get; set; }
        public override string ToString() { return Text; }
    }

    /// <summary>A combo box whose SelectedIndexChanged carries the new position.</summary>
    public class RadDropDownList : ComboBox, ISupportInitialize
    {
        public new event PositionChangedEventHandler SelectedIndexChanged;

        public new RadDropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown; }
            set { base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedIndexChanged?.Invoke(this, new PositionChangedEventArgs());
        }

        /// <summary>Any sequence binds (005's pages bind a HashSet of error descriptions).</summary>
        public new object DataSource
        {
            get { return base.DataSource; }
            set { base.DataSource = value is IEnumerable items && !(value is IList) && !(value is IListSource) ? items.Cast<object>().ToList() : value; }
        }

        /// <summary>A position the list does not have is ignored (005's pages reset an empty error filter to 0).</summary>
        public override int SelectedIndex
        {
            get { return base.SelectedIndex; }
            set { if (value < Items.Count) base.SelectedIndex = value; }
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>Draws the share of Value1 between Minimum and Maximum, with Text in the middle.</summary>
    public class RadProgressBar : Control, ISupportInitialize
    {
        int _value1;
        public int Minimum { get; set; }
        public int Maximum { get; set; } = 100;

        public RadProgressBar()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public int Value1
        {
            get { return _value1; }
            set { _value1 = Math.Max(Minimum, Math.Min(Maximum, value)); Invalidate(); }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var r = ClientRectangle;
            e.Graphics.FillRectangle(SystemBrushes.Window, r);
            int range = Maximum - Minimum;
            int w = range > 0 ? (int)((long)r.Width * (_value1 - Minimum) / range) : 0;
            e.Graphics.FillRectangle(SystemBrushes.Highlight, 0, 0, w, r.Height);
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, r.Width - 1, r.Height - 1);
            TextRenderer.DrawText(e.Graphics, Text, Font, r, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    [Flags] public enum StripViewButtons { None = 0 }

    /// <summary>The strip of page headers, reached through RadPageView.GetChildAt(0).</summary>
    public class RadPageViewStripElement : RadElement
    {
        public StripViewButtons StripButtons { get; set; }
    }

    /// <summary>The header of one page; a collapsed item hides its header button.</summary>
    public class RadPageViewItem : RadElement
    {
        ElementVisibility _visibility;
        internal readonly Button Button = new Button { AutoSize = true };
        internal RadPageViewPage Page;

        public ElementVisibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                Button.Visible = value == ElementVisibility.Visible;
                (Page.Parent as RadPageView)?.UpdateStrip();
            }
        }
    }

    public class RadPageViewPage : Panel
    {
        public RadPageViewItem Item { get; } = new RadPageViewItem();

        public RadPageViewPage()
        {
            Item.Page = this;
            Item.Button.Click += (s, e) => { if (Parent is RadPageView view) view.SelectedPage = this; };
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Item.Button.Text = Text;
        }
    }

    /// <summary>Pages added to Controls fill the view below a strip of header buttons; only the selected
    /// page is shown.</summary>
    public class RadPageView : Panel, ISupportInitialize
    {
        readonly RadPageViewStripElement _stripElement = new RadPageViewStripElement();
        readonly FlowLayoutPanel _strip = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        RadPageViewPage _selectedPage;

        public RadPageView()
        {
            Controls.Add(_strip);
        }

        /// <summary>
        /// Any index gives the strip element in this stub. Telerik's GetChildAt gives the root
        /// element's child at that index.
        /// </summary>
        public RadElement GetChildAt(int index) { return _stripElement; }

        public RadPageViewPage SelectedPage
        {
            get { return _selectedPage; }
            set
            {
                _selectedPage = value;
                foreach (Control c in Controls)
                {
                    if (c is RadPageViewPage page)
                    {
                        page.Visible = page == value;
                        page.Item.Button.Font = new Font(Font, page == value ? FontStyle.Bold : FontStyle.Regular);
                    }
                }
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is RadPageViewPage page)
            {
                page.Dock = DockStyle.Fill;
                page.BringToFront();
                _strip.Controls.Add(page.Item.Button);
                page.Visible = _selectedPage == null || _selectedPage == page;
                if (_selectedPage == null) SelectedPage = page;
                UpdateStrip();
            }
        }

        internal void UpdateStrip()
        {
            bool any = false;
            foreach (Control c in Controls)
                any |= c is RadPageViewPage page && page.Item.Visibility == ElementVisibility.Visible;
            _strip.Visible = any;
        }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
