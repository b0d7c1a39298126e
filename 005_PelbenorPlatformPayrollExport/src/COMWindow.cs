namespace Pelbenor.Platform.PayrollExport
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Translates an int window handle to an IWin32Window
    /// </summary>
    internal class COMWindow : IWin32Window
    {
        /// <summary>
        /// Wraps an int handle passed across COM as an IntPtr for WinForms owner windows.
        /// </summary>
        public COMWindow(int handle)
        {
            this.Handle = new IntPtr(handle);
        }

        public IntPtr Handle { get; private set; }
    }
}
