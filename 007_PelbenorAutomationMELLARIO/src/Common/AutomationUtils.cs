using System;
using System.Windows.Forms;
using AdoWrapper;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Automation.Common
{
    public static class AutomationUtils
    {
        /// <summary>
        /// True when a user started the run from the scheduler's window (a window of this process
        /// is open); false for the scheduler's unattended runs.
        /// </summary>
        public static bool IsExecutedFromUI()
        {
            return Application.OpenForms.Count > 0;
        }

        /// <summary>The host component's m_error text, or defaultMessage when it has none.</summary>
        public static string SafeGetErrorMessage(object comObject, string defaultMessage)
        {
            try
            {
                object error = null;
                new ActivexHelper().GetProperty(comObject, "m_error", ref error);
                var text = error.SafeToString();
                return string.IsNullOrWhiteSpace(text) ? defaultMessage : text;
            }
            catch (Exception)
            {
                return defaultMessage;
            }
        }
    }
}
