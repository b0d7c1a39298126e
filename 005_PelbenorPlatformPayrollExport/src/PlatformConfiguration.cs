using System.Linq;
using System.Threading.Tasks;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform.PayrollExport
{
    /// <summary>
    /// Holds the current settings, the session built from them, and a cached company name.
    /// Instances come only from Initialize.
    /// </summary>
    public class PlatformConfiguration
    {
        private PlatformSession _currentSession;
        private string _currentCompanyName;
        private PlatformSettings _currentSettings;

        public string ErrorMessage { get; private set; }

        private PlatformConfiguration()
        { }

        public static PlatformConfiguration Initialize()
        {
            return new PlatformConfiguration();
        }

        /// <summary>
        /// Will return a valid session or if associated credentials are expired, will trigger sign in flow.
        /// </summary>
        /// <returns>A new or a valid session</returns>
        public async Task<PlatformSession> GetSessionAsync()
        {
            // Settings must be given through UpdateSettings first; there is no default.
            if (_currentSettings == null)
            {
                throw new System.InvalidOperationException(
                    $"{TraceInfo.ComposeErrorMessage("Must set/update settings before getting session.")}");
            }

            // The session is made once and reused until UpdateSettings replaces settings with
            // changed values.
            if (_currentSession == null)
            {
                _currentSession = await PlatformSession.StartNew(_currentSettings);
            }

            return _currentSession;
        }

        /// <summary>
        /// Will return a valid session or if associated credentials are expired, will trigger sign in flow.
        /// </summary>
        /// <returns>A new or a valid session</returns>
        public PlatformSession GetSession()
        {
            // Blocks the calling thread until the async sign-in flow finishes.
            return AsyncHelpers.RunSync(async () => await GetSessionAsync());
        }


        /// <summary>
        /// Update processor with the needed settings for it abillity to execute.
        /// If changes where made to settings, the processor will try to acquire a new session with new credentials not using previous session.
        /// </summary>
        /// <param name="newSettings"></param>
        public void UpdateSettings(PlatformSettings newSettings)
        {
            if (newSettings == null)
            {
                throw new System.ArgumentNullException("newSettings");
            }

            //cleanup..
            if (!string.IsNullOrEmpty(newSettings.CertificateFilePath))
                newSettings.CertificateFilePath = newSettings.CertificateFilePath.Trim();

            // Passing equal settings again keeps the existing session, so no new sign-in is
            // triggered.
            if (areSettingsChanged(newSettings))
            {
                _currentSettings = newSettings;
                // Clearing the session makes the next GetSession start a new one with the new
                // credentials. The cached company name is cleared as well.
                _currentSession = null;
                _currentCompanyName = null;
            }
        }
        
        /// <summary>
        /// Get name of current selected company.
        /// </summary>
        /// <returns>Name of current company</returns>
        public string GetCompanyName()
        {
            if (_currentSettings == null || _currentSession == null)
            {
                throw new System.InvalidOperationException(
                   $"{TraceInfo.ComposeErrorMessage("Must set settings and session prior to retrieving company name.")}");
            }

            // An empty or null name is looked up again on each call, including when no company
            // matches the key.
            if (string.IsNullOrEmpty(_currentCompanyName))
            {
                var companies = AsyncHelpers.RunSync(async () => await _currentSession.GetCompanies());

                _currentCompanyName =
                companies.FirstOrDefault(x => x.Key == _currentSettings.CompanyKey)?.Name;
            }

            return _currentCompanyName;
        }

        #region Private methods
        /// <summary>
        /// Certificate path and scope compare ignoring case; client id, company key, endpoint and
        /// listen ports compare with !=. Scope must be non-null on the new settings or Equals
        /// throws.
        /// </summary>
        private bool areSettingsChanged(PlatformSettings newSettings)
        {
            if (_currentSettings == null)
                return true;

            return !string.Equals(newSettings.CertificateFilePath, _currentSettings.CertificateFilePath, System.StringComparison.OrdinalIgnoreCase)
             || newSettings.ClientID != _currentSettings.ClientID
             || newSettings.CompanyKey != _currentSettings.CompanyKey
             || newSettings.EndPoint != _currentSettings.EndPoint
             || !newSettings.Scope.Equals(_currentSettings.Scope, System.StringComparison.OrdinalIgnoreCase)
             || newSettings.ListenPorts != _currentSettings.ListenPorts;
        }
        #endregion

    }
}
