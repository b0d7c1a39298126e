using System;
using System.Drawing;
using System.Windows.Forms;
using AdoWrapper;

namespace pelbenor.edag.tbm
{
    /// <summary>Shows an A-melding feedback file (its XML) in the feedback window.</summary>
    public class tbm_viewer
    {
        public tbm_viewer(string xml)
        {
            new frmShow(xml).Show();
        }
    }

    /// <summary>A pop-up with the whole of a text that its box cuts off.</summary>
    public class textInfo : Form
    {
        public textInfo(string caption, string text)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 120);
            var box = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, Text = text };
            box.Click += (s, e) => Close();
            Controls.Add(box);
        }
    }

    /// <summary>The payment details and totals of one feedback (Mottak) node, shown in the summary panel.</summary>
    public class NodeTag
    {
        public string periode, fdato, kontonr, kid_aga, kid_ftrekk, kid_finans, kid_utleggstrekk, aga, ftrekk, finansskatt, utleggstrekk;
    }

    /// <summary>Where a control of the summary panel sits (row, column) and what its button copies or opens.</summary>
    public class ControlTag
    {
        public int row, col;
        public string tag;
    }

    /// <summary>The host's COM components, created by ProgId and called late-bound.</summary>
    internal static class comHelper
    {
        public static object CreateObject(string progId)
        {
            object o = null;
            var ax = new ActivexHelper();
            if (!ax.CreateObject(progId, ref o))
                throw new InvalidOperationException(ax.LastError);
            return o;
        }

        public static void InvokePut(object o, string name, object value) => new ActivexHelper().SetProperty(o, name, value);

        public static void InvokeM(object o, string name, params object[] args) => new ActivexHelper().CallMethod(o, name, args);
    }
}
