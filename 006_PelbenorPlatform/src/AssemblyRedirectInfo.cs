using System.Linq;
using System.Reflection;
using System.Text;

namespace Pelbenor.Platform
{
    internal class AssemblyRedirectInfo
    {
        public string AssemblyName { get; set; }

        public string FromVersion { get; set; }

        public string ToVersion { get; set; }

        public Assembly TargetAssembly { get; set; }

        public AssemblyRedirectInfo(string name, Assembly asmbly, string fromVersion, string toVersion)
        {
            this.AssemblyName = name;
            this.FromVersion = fromVersion;
            this.ToVersion = toVersion;
            this.TargetAssembly = asmbly;
        }

        public bool DoRedirect(string versionStr)
        {
            // Both bounds are inclusive. A blank lower bound becomes 0, so every version up to
            // ToVersion matches. A blank ToVersion also becomes 0.
            var from = string.IsNullOrWhiteSpace(this.FromVersion) ? 0 : GetNumericVersion(this.FromVersion);
            var to = GetNumericVersion(this.ToVersion);
            var ver = GetNumericVersion(versionStr);
            return from <= ver && to >= ver;
        }

        /// <summary>
        /// Keeps only the digits and reads them as one number, so "1.2.3" gives 123 and "1.10.0"
        /// gives 1100. A blank string gives 0.
        /// </summary>
        private int GetNumericVersion(string versionStr)
        {
            if (string.IsNullOrWhiteSpace(versionStr))
            {
                return 0;
            }

            StringBuilder sb = new StringBuilder();
            foreach (var c in versionStr)
            {
                if (char.IsDigit(c))
                {
                    sb.Append(c);
                }
            }

            return Common.HelpLib.PELBENORConvert.ToInt(sb.ToString(), 0);
        }
    }
}
