/*
 * Imports a payroll's journal entry into V3 and records the import in a log table. ImportToV3
 * checks its arguments, reads the entry's lines through one shared JournalEntryImporter, sets the
 * number series on it and imports the lines. On success it writes a log row with a raw SQL insert.
 * Any exception is returned as a failed ImportResult. The importer instance keeps its number
 * series and last created entries between calls.
 */
using System;
using Pelbenor.BizFactory;
using Pelbenor.Platform;
using Pelbenor.Platform.Accounting;
using Pelbenor.Platform.Accounting.Models;
using Pelbenor.Common.HelpLib;
using System.Threading;
using System.Threading.Tasks;


namespace Pelbenor.Platform.PayRollImport.UI
{
    public class PayRollProblemSolveException : Exception
    {
        public PayRollProblemSolveException(string message) : base(message)
        {
        }
    }


    public class PayrollJournalHelper
    {
        /// <summary>
        /// One importer per helper, so state set in one call remains visible in later calls.
        /// </summary>
        JournalEntryImporter _journalImporter;

        /// <summary>
        /// Reflects the most recent import made through this helper's importer.
        /// </summary>
        public string LastCreatedJournalEntryNumber { get { return _journalImporter.LastCreatedEntries; } }
        public PayrollJournalHelper()
        {
            _journalImporter = new JournalEntryImporter();
        }


        public async Task<ImportResult> ImportToV3(PlatformSession session, int PayRollID, string platformJournalEntryNumber,
                                                      string numberSerie, CancellationToken cancelToken, IProgress<ImportProgressData> progress)
        {
            // Every validation, fetch or import exception is caught below and returned as
            // ImportResult.Fail, so callers get a result instead of an exception.
            try
            {
                if (session == null)
                    throw new ArgumentException(nameof(session));
                // Only zero is rejected here; negative ids pass.
                if (PayRollID == 0)
                    throw new ArgumentException(nameof(PayRollID));
                if (string.IsNullOrWhiteSpace(platformJournalEntryNumber))
                    throw new ArgumentException(nameof(platformJournalEntryNumber));
                if (string.IsNullOrWhiteSpace(numberSerie))
                    throw new ArgumentException("Ingen nummerserie er valgt");

                // Only step 1 is reported, because the importer is given null for progress below.
                progress?.Report(new ImportProgressData(1, "Henter bilagslinjer"));
                var tmpResult = await _journalImporter.GetJournalEntryLines(session, platformJournalEntryNumber);

                if (tmpResult.IsNullOrEmplty())
                    throw new Exception($"Ingen bilagslinjer funnet for bilag {platformJournalEntryNumber}");
               
                // Stored on the shared importer, where it stays for later calls.
                _journalImporter.V3NumberSerieName = numberSerie;
                ImportResult result = await _journalImporter.ImportToV3(tmpResult, session, cancelToken, null);

                if (result.IsSuccess)
                { 
                    // The import has already succeeded at this point, so a logging failure is
                    // ignored and the success result is kept.
                    try
                    {
                        LoggJournalEntryImport(PayRollID, platformJournalEntryNumber, _journalImporter.LastCreatedEntries);
                    }
                    catch (Exception)
                    {
                        // Importen er fullført; feil i loggingen skal ikke endre resultatet
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                return ImportResult.Fail(ex);
            }
        }

        private void LoggJournalEntryImport(int? payrollId, string journalEntryNumber, string bilagnrlist)
        {
            // A missing id becomes the bare word null, which the insert writes as SQL NULL.
            string tmpPayrollResult = payrollId.HasValue ? payrollId.Value.ToString() : "null";

            int v3Journalnr = PELBENORConvert.ToInt(bilagnrlist);
            //Denne feltlengden er satt med utgangspunkt fra at kobling til UserType gjøres med UserID feltet i UserType tabellen
            //Vi logger denne i sammendragstabellen (PlatformPayrollLog), da vil den bli korrigert til riktig i fall brukeren har andre ugyldige tegn 

            string userName = PelbenorContextSingleton.Get().CurrentUserName;
            // SafeToString keeps the length check from failing on a null name; for example, 60
            // characters are cut to the first 50.
            if (userName.SafeToString().Length > 50)
            {
                userName = userName.Substring(0, 50);
            }

            // Single quotes are doubled so the values fit inside quoted SQL literals; a null
            // interpolates as an empty string, giving ''.
            string safeJournalEntryNumber = journalEntryNumber?.Replace("'", "''");
            string safeUserName = userName?.Replace("'", "''");

            string cmd = $@"INSERT INTO c..PlatformPayrollImportLog (PlatformPayRollId, PlanformJournalEntryNo,V3JournalEntryNo, UserName, ClientYear, ImportDate) 
                            VALUES
                            ({tmpPayrollResult},'{safeJournalEntryNumber}', {v3Journalnr}, '{safeUserName}', {PelbenorContextSingleton.Get().Year}, GetDate())";
            // A false return becomes an exception carrying the connection's last error, and the
            // caller then ignores it.
            if (!PelbenorContextSingleton.Get().ExecuteNonQueries(cmd))
                throw new Exception($"Failed to log journalentry import: " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));

        }
    }
}
