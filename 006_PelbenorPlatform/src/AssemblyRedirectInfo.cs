/*
 * Holds an inclusive version range for a named assembly and decides whether a requested version
 * string falls inside it. DoRedirect compares the string against both bounds via CompareVersions,
 * which reduces each dot-separated segment to an integer with GetNumericVersion.
 */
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
            // Both bounds are inclusive: with range "1.0" to "2.5", the version "2.5.0" matches.
            return CompareVersions(this.FromVersion, versionStr) <= 0 && CompareVersions(this.ToVersion, versionStr) >= 0;
        }

        private int CompareVersions(string a, string b)
        {
            var pa = (a ?? string.Empty).Split('.');
            var pb = (b ?? string.Empty).Split('.');
            // A segment missing from the shorter string counts as 0, so "1.2" equals "1.2.0".
            for (int i = 0; i < System.Math.Max(pa.Length, pb.Length); i++)
            {
                var x = i < pa.Length ? GetNumericVersion(pa[i]) : 0;
                var y = i < pb.Length ? GetNumericVersion(pb[i]) : 0;
                if (x != y)
                {
                    // The first differing segment decides, compared numerically, so "1.10" ranks
                    // above "1.9".
                    return x.CompareTo(y);
                }
            }

            return 0;
        }

        private int GetNumericVersion(string versionStr)
        {
            if (string.IsNullOrWhiteSpace(versionStr))
            {
                return 0;
            }

            StringBuilder sb = new StringBuilder();
            // Non-digit characters are dropped, so the segment "3-beta" becomes 3.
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
