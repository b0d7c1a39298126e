/*
 * Maps each DocumentTable value to a data class, loads one row by primary key, and either replaces
 * or returns that row's binary column. UpdateBlob assigns the new array and then saves, while
 * GetBlob only reads. Both methods use the same table-to-class mapping and the same not-found
 * messages. A missing row raises a plain Exception naming the table and id, and any enum value
 * outside the four handled cases raises NotImplementedException.
 */
using System;
using System.Xml.Schema;
using Pelbenor.Documents;
using Vici.CoolStorage;
using Pelbenor.Documents.Data;

namespace Pelbenor.Documents
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the bool produced by the save call. When the async flag is true it calls Save,
        /// otherwise SaveSynchronous. A missing row is reported by throwing, never by returning
        /// false, so callers must handle exceptions as well as the result.
        /// </summary>
        public static bool UpdateBlob(this DocumentTable table, int PK, byte[] blob, bool async)
        {
            switch (table)
            {
                case DocumentTable.dok:
                    // ReadSafe's result is checked against null, and a null here is treated as no
                    // row existing for this PK.
                    DocumentData data = DocumentData.ReadSafe(PK);
                    if (data == null)
                    {
                        throw new Exception(string.Format("No document (table: Dok) found with id {0}", PK));
                    }
                    // The array replaces the value held on the loaded object only. Nothing reaches
                    // storage until one of the save calls below runs.
                    data.BinData = blob;
                    if (async)
                    {
                        return data.Save();
                    }
                    else
                    {
                        return data.SaveSynchronous();
                    }
                case DocumentTable.rep_report:
                    PelbenorReportData report = PelbenorReportData.ReadSafe(PK);
                    if (report == null)
                    {
                        throw new Exception(string.Format("No report (table: Rep_Report) found with id {0}", PK));
                    }
                    // Report rows keep their blob in FileBlob rather than BinData, so each table
                    // case has to name its own property.
                    report.FileBlob = blob;
                    if (async)
                    {
                        return report.Save();
                    }
                    else
                    {
                        return report.SaveSynchronous();
                    }
                case DocumentTable.rep_report_local:
                    PelbenorLocalReportData localReport = PelbenorLocalReportData.ReadSafe(PK);
                    if (localReport == null)
                    {
                        throw new Exception(string.Format("No local report (table: Rep_Report_Local) found with id {0}", PK));
                    }
                    localReport.FileBlob = blob;
                    if (async)
                    {
                        return localReport.Save();
                    }
                    else
                    {
                        return localReport.SaveSynchronous();
                    }
                case DocumentTable.reporttemplate:
                    // The reporttemplate table is backed by PelbenorClientLogoData, and its blob lives
                    // in the image property.
                    PelbenorClientLogoData template = PelbenorClientLogoData.ReadSafe(PK);
                    if (template == null)
                    {
                        throw new Exception(string.Format("No local report template (table: ReportTemplate) found with id {0}", PK));
                    }
                    // This is the same image property that GetBlob reads for this table, which
                    // keeps the two methods symmetric.
                    template.image = blob;
                    if (async)
                    {
                        return template.Save();
                    }
                    else
                    {
                        return template.SaveSynchronous();
                    }

                // Reached by any value outside the four declared members, for example
                // (DocumentTable)5.
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Uses the same mapping and error messages as UpdateBlob but saves nothing. The property
        /// value is returned as it is, so the caller receives whatever the column currently holds.
        /// </summary>
        public static byte[] GetBlob(this DocumentTable table,
            int PK)
        {
            switch (table)
            {
                case DocumentTable.dok:
                    DocumentData data = DocumentData.ReadSafe(PK);
                    if (data == null)
                    {
                        throw new Exception(string.Format("No document (table: Dok) found with id {0}", PK));
                    }
                    return data.BinData;
                case DocumentTable.rep_report:
                    PelbenorReportData report = PelbenorReportData.ReadSafe(PK);
                    if (report == null)
                    {
                        throw new Exception(string.Format("No report (table: Rep_Report) found with id {0}", PK));
                    }
                    return report.FileBlob;
                case DocumentTable.rep_report_local:
                    PelbenorLocalReportData localReport = PelbenorLocalReportData.ReadSafe(PK);
                    if (localReport == null)
                    {
                        throw new Exception(string.Format("No local report (table: Rep_Report_Local) found with id {0}", PK));
                    }
                    return localReport.FileBlob;
                case DocumentTable.reporttemplate:
                    PelbenorClientLogoData template = PelbenorClientLogoData.ReadSafe(PK);
                    if (template == null)
                    {
                        throw new Exception(string.Format("No local report template (table: ReportTemplate) found with id {0}", PK));
                    }
                    return template.image;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
