/*
 * Wraps a numeric window handle as an IWin32Window, and creates COM objects by ProgID through
 * ActivexHelper, throwing when no instance comes back.
 */
using System;
using System.Windows.Forms;

namespace Pelbenor.Platform.UI
{
    public class COMWindow : IWin32Window
    {
        /// <summary>
        /// The handle arrives as an int and is widened to IntPtr, so only 32-bit handle values can
        /// be passed in.
        /// </summary>
        public COMWindow(int handle)
        {
            Handle = new IntPtr(handle);
        }
        public IntPtr Handle { get; private set; }
    }

    public static class COMFactory
    {
        public static object CreateObject(string progId)
        {
            object comObject = null;

            var activex = new AdoWrapper.ActivexHelper();
            activex.CreateObject(progId, ref comObject);

            if (comObject == null)
            {
                throw new Exception("Failed to create instance of " + progId);
            }

            return comObject;
        }
    }
}
