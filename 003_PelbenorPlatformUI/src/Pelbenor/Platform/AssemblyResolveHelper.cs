/*
 * Serves assembly binding redirects at run time and can dump the loaded assembly list for
 * diagnosis. ActivateBindingRedirect fills a table keyed by simple assembly name, where each entry
 * holds an already-loaded assembly and an inclusive version range, and then subscribes to
 * AppDomain.AssemblyResolve. When the runtime cannot bind a request, the handler looks up the name
 * and tries that name's entries in the order they were added. It returns the first entry whose
 * range covers the requested version, or null so the bind fails as usual. Setup and listing errors
 * are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform
{
    public class AssemblyResolveHelper
    {
        public static void ListLoadedAssemblies()
        {
            try
            {
                // The list goes to the user's temp folder, and any earlier copy is deleted first,
                // so the file holds only this run's names, sorted by full name.
                string fileName = "LoadedAssemblies.txt";
                fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName);

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                // open file for writing
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    // Iterate through all assemblies
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.FullName))
                    {
                        // write line to console
                        Console.WriteLine(assembly.FullName);

                        // write line to file
                        sw.WriteLine(assembly.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
            }
        }

        /// <summary>
        /// Keyed by simple name, such as "System.Memory". List order is insertion order, and it
        /// decides which entry wins when ranges overlap.
        /// </summary>
        private Dictionary<string, List<AssemblyRedirectInfo>> _assemblyDictionary = new Dictionary<string, List<AssemblyRedirectInfo>>();

        public void AddRedirect(string name, string assemblyPath, string fromVersion, string toVersion)
        {
            if (!_assemblyDictionary.ContainsKey(name))
                _assemblyDictionary.Add(name, new List<AssemblyRedirectInfo>());
            // Assembly.LoadFile loads the target right away, so a missing file throws here rather
            // than at resolve time.
            _assemblyDictionary[name].Add(new AssemblyRedirectInfo(name, Assembly.LoadFile(assemblyPath), fromVersion, toVersion));
        }

        public void ActivateBindingRedirect()
        {
            try
            {
                // Each redirect is added in turn. An exception from any AddRedirect jumps to the
                // catch, which skips the remaining entries and the AssemblyResolve subscription.
                var appBasePath = PelbenorContextSingleton.Get().ApplicatonBasePath;
                AddRedirect("System.Text.Encodings.Web", appBasePath + @"PelbenorAssemblies\System.Text.Encodings.Web.dll", "0", "8.0.0.0");
                AddRedirect("System.Text.Json", appBasePath + @"PelbenorAssemblies\System.Text.Json.dll", "4.0.1.3", "8.0.0.0");
                if (File.Exists(@"C:\A_GitHub\V3Projects\Net\Platform\Pelbenor.Platform.ConsoleTest\AssemblyVersions\System.Text.Json.4.7.2\System.Text.Json.dll"))
                    AddRedirect("System.Text.Json", @"C:\A_GitHub\V3Projects\Net\Platform\Pelbenor.Platform.ConsoleTest\AssemblyVersions\System.Text.Json.4.7.2\System.Text.Json.dll", "0", "4.0.1.2");
                AddRedirect("System.Runtime.CompilerServices.Unsafe", appBasePath + @"PelbenorAssemblies\System.Runtime.CompilerServices.Unsafe.dll", "0", "6.0.0.0");
                AddRedirect("System.Memory", appBasePath + @"PelbenorAssemblies\System.Memory.dll", "0", "4.0.1.2");
                AddRedirect("Microsoft.Bcl.AsyncInterfaces", appBasePath + @"PelbenorAssemblies\Microsoft.Bcl.AsyncInterfaces.dll", "2.0.0.0", "8.0.0.0");
                if (File.Exists(@"C:\A_GitHub\V3Projects\Net\Platform\Pelbenor.Platform.ConsoleTest\AssemblyVersions\Microsoft.Bcl.AsyncInterfaces.1.1.1\Microsoft.Bcl.AsyncInterfaces.dll"))
                    AddRedirect("Microsoft.Bcl.AsyncInterfaces", @"C:\A_GitHub\V3Projects\Net\Platform\Pelbenor.Platform.ConsoleTest\AssemblyVersions\Microsoft.Bcl.AsyncInterfaces.1.1.1\Microsoft.Bcl.AsyncInterfaces.dll", "0", "1.1.1.1");
                AddRedirect("System.Threading.Tasks.Extensions", appBasePath + "\\PelbenorAssemblies\\System.Threading.Tasks.Extensions.dll", "0", "8.0.0.0");

                // The handler is subscribed only after every entry is in the table. Calling this
                // method twice would add duplicate entries and a second subscription.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
            }
        }

        /// <summary>
        /// Handler for Assembly resolves and returns an assembly if available in the folder.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Get the Name of the AssemblyFile
            var requestAssemblyReference = new AssemblyName(args.Name);

            // Name is the simple name only, without version, culture or token, which matches how
            // the table is keyed.
            var assemblyName = requestAssemblyReference.Name;
            System.Console.WriteLine(requestAssemblyReference.Name);


            // Names not in the table return null, so the runtime goes on with its normal failure
            // or with other handlers.
            if (_assemblyDictionary.ContainsKey(assemblyName))
            {
                foreach (AssemblyRedirectInfo redirectPair in _assemblyDictionary[assemblyName])
                {
                    // A request without a version passes null. GetVersion maps null to 0.0, so
                    // only entries that start at 0 accept it.
                    var doRedirect = redirectPair.DoRedirect(requestAssemblyReference.Version?.ToString());
                    string publicTokenStr = GetPublicKeyTokenFromAssembly(requestAssemblyReference.GetPublicKeyToken());
                    var logText = "AssemblyResolve | " + requestAssemblyReference.Name + " --> requested ver: " + requestAssemblyReference.Version?.ToString() +
                        " - if redirect, return ver: " + redirectPair.TargetAssembly.GetName().Version?.ToString() + " PublicKeyToken: " + publicTokenStr + " - DoRedirect: " + doRedirect.ToString();
                    System.Console.WriteLine(logText);
                    // Every candidate check is written to the log, whether or not it redirects.
                    PELBENORHelper.LogException(new StackFrame(), new Exception(logText));
                    if (doRedirect)
                    {
                        // The first matching entry wins, and later entries for the same name are
                        // not checked.
                        return redirectPair.TargetAssembly;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Renders the token as lowercase two-digit hex, so bytes 0xB0 and 0x3F give "b03f". A null
        /// or empty token gives "None".
        /// </summary>
        private static string GetPublicKeyTokenFromAssembly(byte[] tokenBytes)
        {
            if (tokenBytes == null || tokenBytes.Length == 0)
                return "None";
            string publicKeyToken = String.Empty;

            for (int i = 0; i < tokenBytes.GetLength(0); i++)
                publicKeyToken += string.Format("{0:x2}", tokenBytes[i]);
            return publicKeyToken;
        }

    }

    /// <summary>
    /// One redirect entry: the assembly to hand back, plus the version range as the strings given
    /// to AddRedirect.
    /// </summary>
    internal class AssemblyRedirectInfo
    {
        public string AssemblyName { get; set; }
        public string FromVersion { get; set; }
        public string ToVersion { get; set; }
        public Assembly TargetAssembly { get; set; }



        public AssemblyRedirectInfo(string name, Assembly asmbly, string fromVersion, string toVersion)
        {
            AssemblyName = name;
            FromVersion = fromVersion;
            ToVersion = toVersion;
            TargetAssembly = asmbly;
        }

        public bool DoRedirect(string versionStr)
        {
            Version from = string.IsNullOrWhiteSpace(FromVersion) ? new Version(0, 0) : GetVersion(FromVersion);

            Version to = GetVersion(ToVersion);
            Version requested = GetVersion(versionStr);
            return from <= requested && !(to < requested);
        }

        /// <summary>
        /// Version.TryParse needs at least major.minor, so a bare number such as "0" fails it and
        /// falls to the int branch: "0" gives 0.0 and "5" gives 5.0. Blank or unparsable text gives
        /// 0.0.
        /// </summary>
        private static Version GetVersion(string versionStr)
        {
            if (string.IsNullOrWhiteSpace(versionStr))
                return new Version(0, 0);
            Version v;
            if (Version.TryParse(versionStr, out v))
                return v;
            int major;
            return int.TryParse(versionStr, out major) ? new Version(major, 0) : new Version(0, 0);
        }
    }
}
