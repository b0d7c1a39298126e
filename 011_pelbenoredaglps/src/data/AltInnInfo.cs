using System;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.Settings;

namespace pelbenor.edag.data
{
    /// <summary>
    /// The client's Altinn settings (section "A-melding", key "AltInn" of the client settings): the organisation
    /// number and user that sign in, the password, and whether Altinn's test environment is used.
    /// </summary>
    public class AltInnInfo
    {
        public AltInnInfo()
        {
            try
            {
                GSettings s = GSettings.Get("A-melding", "AltInn");
                orgno = s.GetSetting("orgno", "");
                userid = s.GetSetting("userid", "");
                password = s.GetSetting("password", "");
                IsTestMode = s.GetSetting("test", false);
                InitOK = orgno.Length > 0 && userid.Length > 0;
            }
            catch (Exception)
            {
                InitOK = false;
            }
        }

        public bool InitOK { get; }
        public string orgno { get; }
        public string userid { get; }
        public string password { get; }
        public bool IsTestMode { get; }
    }

    /// <summary>What the A-melding reads from the host's context object (US), and the product icon on its windows.</summary>
    public static class comHelper
    {
        public static void SetIcon(IntPtr handle, string name)
        {
            try
            {
                if (Control.FromHandle(handle) is Form f && name == "Pelbenor")
                    f.Icon = PELBENORHelper.GetPelbenorIcon();
            }
            catch (Exception) { /* a window without the icon still works */ }
        }

        public static string GetCurrentUser(object us) => us == null ? "" : Convert.ToString(((dynamic)us).UserName);

        public static int GetClientYear(object us) => us == null ? DateTime.Now.Year : Convert.ToInt32(((dynamic)us).Year);
    }
}
