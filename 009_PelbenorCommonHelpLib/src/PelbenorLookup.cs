/*
 * Resolves a computer name, preferring the remote client's name, by trying three sources in order.
 * The first is the UNIOSINFOLib OsInfo COM component, the second is the first output line of an
 * external lookup executable, and the last is the ClientName environment variable or else the
 * machine name. A source that fails logs through PELBENORHelper.LogException and returns null, so
 * control falls through to the next one.
 */
using System;
using UNIOSINFOLib;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using Pelbenor.BizFactory;
using Pelbenor.BizFactory.Logger;

namespace Pelbenor.Common.HelpLib
{
    public class PelbenorLookup
    {
        public static String GetComputerName()
        { 
            String cname = p_LookupByPelbenorOSInfo();

            if(String.IsNullOrEmpty(cname))
                cname = p_LookupByProcess();

            if (String.IsNullOrEmpty(cname))
            {
                //If everyting else goes wrong...
                String compname = System.Environment.GetEnvironmentVariable("ClientName");
                if (String.IsNullOrEmpty(compname))
                    compname = System.Environment.MachineName;

                cname = compname;
            }

            return cname;
        }

        private static String p_LookupByPelbenorOSInfo()
        {
            try
            {
                var osinfo = new UNIOSINFOLib.OsInfo();
                String retVal = osinfo.GetRemoteComputerName();
                // The remote computer name is preferred; the local name is used only when the
                // remote one is empty.
                if (String.IsNullOrEmpty(retVal))
                    retVal = osinfo.GetComputerName();
                return retVal;
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
            }
            return null;
        }

        private static String p_LookupByProcess()
        {
            String retval = null;
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();


                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardOutput = true;
                // The executable path is the application base path with the relative path appended
                // directly, with no separator added.
                startInfo.FileName = PelbenorContextSingleton.Get().ApplicatonBasePath + @"PelbenorAssemblies\Pelbenor.Common.EnviromentLookup.exe";

                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
                {
                    using (StreamReader reader = process.StandardOutput)
                    {
                        // Only the first line of standard output is read. Reading before
                        // WaitForExit keeps the child from blocking on a full output pipe.
                        retval = reader.ReadLine();
                    }
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
            }
            return retval;
        }
    }
}
