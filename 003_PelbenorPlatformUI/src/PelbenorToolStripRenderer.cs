/*
 * Supplies a tool strip renderer that paints checked buttons with a light sky blue fill and a dark
 * blue outline. It also supplies a colour table for checked, pressed and selected buttons, and
 * extension helpers that run a delegate on a control's UI thread. The renderer hands the colour
 * table to the professional base renderer and then paints over the base renderer's background for
 * checked buttons.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pelbenor.Platform.UI
{
    public class PelbenorToolStripRenderer : ToolStripProfessionalRenderer
    {
        public PelbenorToolStripRenderer() : base(new PelbenorColorTable())
        {
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // The base drawing runs first, so for checked buttons the fill below covers what the
            // base drew from the colour table.
            base.OnRenderButtonBackground(e);
            ToolStripButton button = e.Item as ToolStripButton;
            if (button != null)
            {
                if (button.Checked)
                {
                    // The bounds start at Point.Empty because the item's Graphics draws in
                    // item-local coordinates.
                    Rectangle bounds = new Rectangle(Point.Empty, button.Size);

                    using (Brush brush = new SolidBrush(Color.LightSkyBlue))
                    {
                        e.Graphics.FillRectangle(brush, bounds);
                    }
                    using (Pen pen = new Pen(Color.DarkBlue))
                    {
                        // Width minus 2 and height minus 1 keep the one-pixel outline inside the
                        // item: a 23x22 button gets an outline spanning x 0..21 and y 0..21.
                        e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 2, bounds.Height - 1);
                    }
                }
            }
        }  
    }

    public class PelbenorColorTable : ProfessionalColorTable
    {
        public override Color ButtonCheckedHighlight => Color.LightBlue;
        public override Color ButtonCheckedHighlightBorder => Color.DarkBlue;
        public override Color ButtonCheckedGradientBegin => Color.LightBlue;
        public override Color ButtonCheckedGradientMiddle => Color.LightBlue;
        public override Color ButtonCheckedGradientEnd => Color.LightBlue;
        public override Color ButtonPressedBorder => Color.DarkBlue;
        public override Color ButtonSelectedBorder => Color.DarkBlue;
    }

    static class UIUtils
    {
        /// <summary>
        /// Off the UI thread, Invoke blocks until the function runs on the control's thread, and
        /// its boxed result is cast back to T. On the UI thread, the function runs directly.
        /// </summary>
        internal static T InvokeIfRequiredReturn<T>(this Control control, System.Func<T> function)
        {
            if (control.InvokeRequired)
            {
                return (T)control.Invoke(function);
            }

            return function.Invoke();
        }

        /// <summary>
        /// Uses the same thread dispatch as above, for actions with no result.
        /// </summary>
        internal static void InvokeIfRequired(this Control control, System.Windows.Forms.MethodInvoker action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action.Invoke();
            }
        }

    }

}
