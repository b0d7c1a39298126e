/*
 * Draws a CheckBox as a toggle switch: a rounded grey track and a round knob on the left when
 * unchecked, or on the right when checked.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Pelbenor.Platform.PayrollExport {
    public class ToogleSwitch : CheckBox
    {
        public ToogleSwitch()
        {
            // UserPaint with AllPaintingInWmPaint makes OnPaint draw the whole control, in place
            // of the standard check box.
            SetStyle((ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint), true);
            Padding = new Padding(6);
            Width = 50;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            OnPaintBackground(e);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (GraphicsPath gp = new GraphicsPath())
            {
                int dim = Padding.All;
                // The track is inset by the padding on all sides. With Height 24, dim is 6 and
                // radius is 12, so the two half circles start at x 6 and x 32 and form a track
                // running from 6 to 44 on the 50-wide control.
                int radius = Height - (2 * dim);

                gp.AddArc(dim, dim, radius, radius, 90, 180);
                gp.AddArc((Width - radius - dim), dim, radius, radius, 270, 180);
                gp.CloseFigure();
                e.Graphics.FillPath(Checked ? Brushes.DarkGray : Brushes.LightGray, gp);

                // The knob is sized from the full height. With Height 24, radius 23 gives an 18 by
                // 18 knob at x 0 when unchecked, or at x 26 when checked, ending at 44.
                radius = Height - 1;

                Rectangle rect = Checked
                    ? new Rectangle((Width - radius - 1), 3, (radius - 5), (radius - 5))
                    : new Rectangle(0, 3, (radius - 5), (radius - 5));

                e.Graphics.FillEllipse(Checked ? Brushes.LightSkyBlue : Brushes.WhiteSmoke, rect);
            }
        }
    }
}
