/*
 * Opens the payroll import form, optionally owned by a host window passed as a raw integer handle.
 * Show hands the handle to p_OpenForm. That method closes any form this instance opened earlier,
 * builds a new one and, for a nonzero handle, makes the host its owner before showing it. Any
 * exception on the way is swallowed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Pelbenor.Platform.PayRollImport.UI
{
    public class Startup
    {
        /// <summary>
        /// With this index, SetWindowLong sets the window's owner rather than a child-style parent.
        /// </summary>
        private const int GWL_HWNDPARENT = -8;
        private frmPayRollImport formPayRollImport;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr childHandle, int nIndex, IntPtr parentHandle);

        public void Show(int parentHandle)
        {
            p_OpenForm(parentHandle);
        }
        private void p_OpenForm(int parentHandle = 0)
        {
            try
            {
                // Close the window first if it's already open
                if (formPayRollImport != null)
                {
                    formPayRollImport.Close();
                    formPayRollImport = null;
                }
                IntPtr intParent = new IntPtr();
                // A zero handle keeps intParent at IntPtr.Zero, so the owner call below is
                // skipped.
                if (parentHandle == 0)
                {
                    intParent = new IntPtr(0);

                }
                else
                {
                    intParent = new IntPtr(parentHandle);
                }

                formPayRollImport = new frmPayRollImport();
                if (intParent != IntPtr.Zero)
                {
                    // Reading Handle forces the native window to be created, so the owner is set
                    // before Show makes the window visible.
                    SetWindowLong(formPayRollImport.Handle, GWL_HWNDPARENT, intParent);
                }
                formPayRollImport.Show();
            }
            catch (Exception) { }
        }
    }
}
