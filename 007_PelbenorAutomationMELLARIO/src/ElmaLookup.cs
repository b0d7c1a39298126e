/*
 * Builds an in-memory set of identifiers marked "Ja" in a chosen column of a downloaded
 * semicolon-separated CSV, then answers membership queries against it. PrepareLookup gets a
 * temporary file path from DownloadElmaCSV, reads the header to locate the identifier column and
 * the flag column, fills the cache, and deletes the file afterwards. IsFlagged throws until
 * PrepareLookup has succeeded, and again after Dispose clears the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Pelbenor.Common.CTextInterop;

namespace Pelbenor.Automation.MELLARIO
{
    public class ElmaLookup : IDisposable
    {
        /// <summary>
        /// Holds only identifiers whose flag is "Ja", each mapped to true; null until PrepareLookup
        /// runs.
        /// </summary>
        private Dictionary<string, bool> _lookupCache;
        private bool disposedValue;

        public void PrepareLookup(string lookupFlag = "PEPPOLBIS_3_0_BILLING_01_UBL")
        {
            string filePath = null;
            try
            {
                filePath = DownloadElmaCSV();

                _lookupCache = new Dictionary<string, bool>();

                using (FileStream fs = File.OpenRead(filePath))
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8, true, 4096))
                {
                    string line = sr.ReadLine();
                    // Removes the outer quotes of the header, so `"identifier";"x"` becomes
                    // `identifier";"x` and splits into identifier and x.
                    line = line.Substring(1, line.Length - 2);
                    string[] headerColumns = line.Split(new[] { "\";\"" }, StringSplitOptions.None);
                    int identifierIndex = Array.IndexOf(headerColumns, "identifier");
                    int flagIndex = Array.IndexOf(headerColumns, lookupFlag);

                    // Index 0 is rejected like a missing column, so neither column may be first in
                    // the header.
                    if (flagIndex <= 0) throw new Exception($"Kunne ikke finne index for verdi {lookupFlag} i Elma-fil");
                    if (identifierIndex <= 0) throw new Exception($"Kunne ikke finne index for identifikator (org. nr) i Elma-fil");

                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] rowData = line.Split(new[] { "\";\"" }, StringSplitOptions.None);
                        // Matching is case-insensitive. Add throws on a repeated identifier, which
                        // fails the whole preparation through the catch below.
                        if (rowData[flagIndex].Equals("Ja", StringComparison.OrdinalIgnoreCase))
                        {
                            _lookupCache.Add(rowData[identifierIndex], true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only a message is kept, the inner one when present; the original exception is
                // not attached to the new one.
                string innerEx = e.InnerException != null ? e.InnerException.Message : e.Message;
                throw new Exception("Klargjøring av oppslag mot Elma feilet: " + innerEx);
            }
            finally
            {
                try
                {
                    // Runs on success and failure alike; any error while deleting is swallowed so
                    // it cannot hide the real outcome.
                    if (!string.IsNullOrWhiteSpace(filePath)) File.Delete(filePath);
                }
                catch (Exception) { }
                
            }
        }

        public bool IsFlagged(string identifier)
        {
            if(_lookupCache == null)
            {
                throw new Exception("Cache not prepared. Call the prepare method before checking flags");
            }
            // Unknown identifiers give false.
            if(_lookupCache.TryGetValue(identifier, out bool isFound))
            {
                return isFound;
            }
            return false;
        }

        private string DownloadElmaCSV()
        {
            dynamic oLib = null;
            try
            {
                // The COM library supplies a text file list, which CText parses to find the
                // "location" value on the row whose "name" is "difi_elma".
                new AdoWrapper.ActivexHelper().CreateObject("uPublicFilesLib.uPublicFiles", ref oLib);
                CText lib = new CText();
                lib.TextData = oLib.GetFileList();    
                int rowNum = lib.FindRow("difi_elma", 1, lib.FindColumn("name", 1, 1));
                int urlCol = lib.FindColumn("location", 1, 1);
                string url = lib[urlCol, rowNum];
                if (string.IsNullOrWhiteSpace(url))
                {
                    throw new Exception("Could not obtain value of \"difi_elma\" link in public files");
                }
                // Uses a fixed name in the temp folder, and deletes any earlier copy before
                // downloading.
                string filePath = Path.Combine(Path.GetTempPath(), "elma_reg_01.txt");
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                using (var client = new System.Net.WebClient())
                {
                    client.DownloadFile(url, filePath);
                }
                return filePath;
            }
            finally
            {
                // Releases the COM object whether or not the download succeeded.
                if (oLib != null && Marshal.IsComObject(oLib))
                {
                    Marshal.ReleaseComObject(oLib);
                    oLib = null;
                }
            }
            
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only managed state is cleared, and there is no finalizer.
                    _lookupCache = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
