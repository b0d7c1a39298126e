using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Pelbenor.Common.HelpLib
{
    public static partial class PelbenorExtensions
    {
        /// <summary>True when the form does not lie wholly inside the working area of one screen.</summary>
        public static bool IsOutOfBounds(this Form form)
        {
            return !Screen.AllScreens.Any(s => s.WorkingArea.Contains(form.Bounds));
        }

        /// <summary>Shrinks the form to its screen's working area and moves it inside.</summary>
        public static void AdjustToBounds(this Form form)
        {
            Rectangle area = Screen.FromRectangle(form.Bounds).WorkingArea;
            form.Size = new Size(System.Math.Min(form.Width, area.Width), System.Math.Min(form.Height, area.Height));
            form.Location = new Point(System.Math.Max(area.Left, System.Math.Min(form.Left, area.Right - form.Width)),
                                      System.Math.Max(area.Top, System.Math.Min(form.Top, area.Bottom - form.Height)));
        }
    }
}
