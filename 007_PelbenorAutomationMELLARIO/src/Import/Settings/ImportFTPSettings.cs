/*
 * Reads every row of c..ImportFTPSettings, in ID order, into one object per FTP server, turning
 * each column into text, a port number or an active flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Import.Settings
{
    /// <summary>An FTP server the import fetches files from (a row of c..ImportFTPSettings).</summary>
    public class ImportFTPSettings
    {
        public string Description { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string RemoteFolder { get; set; }
        public string LocalPath { get; set; }
        public bool IsActive { get; set; }

        public static List<ImportFTPSettings> GetAll()
        {
            var context = PelbenorContextSingleton.Get();
            // A failed query throws with the context's last error, so callers never mistake a read
            // failure for an empty list.
            if (!context.RunSqlQuery("SELECT Description, Address, Port, UserName, Password, RemoteFolder, LocalPath, IsActive FROM c..ImportFTPSettings ORDER BY ID", out DataTable dt))
                throw new Exception(context.GetLastErrorFromDBCon("Kunne ikke lese FTP-innstillingene for import"));

            var list = new List<ImportFTPSettings>();
            foreach (DataRow row in dt.Rows)
            {
                // Port is given 21 as the fallback passed to PELBENORConvert.ToInt, IsActive is
                // true for any nonzero value, and the other columns become text through
                // SafeToString.
                list.Add(new ImportFTPSettings
                {
                    Description = row["Description"].SafeToString(),
                    Address = row["Address"].SafeToString(),
                    Port = PELBENORConvert.ToInt(row["Port"], 21),
                    UserName = row["UserName"].SafeToString(),
                    Password = row["Password"].SafeToString(),
                    RemoteFolder = row["RemoteFolder"].SafeToString(),
                    LocalPath = row["LocalPath"].SafeToString(),
                    IsActive = PELBENORConvert.ToInt(row["IsActive"], 0) != 0
                });
            }
            // Inactive servers are included; the caller decides which to use.
            return list;
        }
    }
}
