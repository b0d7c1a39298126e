/*
 * Keeps a per-client log of imported payroll journal entries in a PlatformPayrollImportLog table
 * and reads it back as JournalEntryImportLogItem objects. Before any read, EnsureDBTable runs once
 * per client number. It creates the table when it is missing, moves rows from an older
 * TransImportLog table into it, and then drops that table. The static constructor registers the
 * column-to-property mapping for the item type. Reads combine logged rows with transactions in
 * y..Trans that carry a platform number but have no log row, so unlogged imports still appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;
using Pelbenor.Platform.Accounting.V3;

namespace Pelbenor.Platform.Accounting
{
    public class JournalEntryImportLogRepository
    {
        private DBTableMapper<JournalEntryImportLogItem> _mapper;

        /// <summary>
        /// Client numbers whose table check has finished without throwing. It is static, so all
        /// instances and threads share it, and it is only read or changed under _checkLock.
        /// </summary>
        private static readonly HashSet<int> _checkedClients = new HashSet<int>();
        private static readonly object _checkLock = new object();

        static JournalEntryImportLogRepository()
        {
            EnsureDBTable();

            // Registers the mapping once for the item type, since the constructor creates its
            // mappers without mappings of their own. The column PlanformJournalEntryNo fills
            // PlatformJournalEntryNumber, and ClientYear fills Year.
            new DBTableMapper<JournalEntryImportLogItem>()
                .AddReadOnlyMapping("Id", (je, value) => { je.Id = value.ToInt(); })
                .AddReadOnlyMapping("PlatformPayRollId", (je, value) => { je.PayRollId = value.ToInt(); })
                .AddReadOnlyMapping("PlanformJournalEntryNo", (je, value) => { je.PlatformJournalEntryNumber = value.SafeToString(); })
                .AddReadOnlyMapping("V3JournalEntryNo", (je, value) => { je.V3JournalEntryNumber = value.ToInt(); })
                .AddReadOnlyMapping("ClientYear", (je, value) => { je.Year = value.ToInt(); })
                .AddReadOnlyMapping("ImportDate", (je, value) => { je.ImportDate = value.ToDate(); })
                .AddReadOnlyMapping("UserName", (je, value) => { je.UserName = value.SafeToString(); })
                .RegisterMappingForType();
        }

        public JournalEntryImportLogRepository()
        {
            // Checked again for each instance because the client in the current context can differ
            // from the one the static constructor saw.
            EnsureDBTable();
            _mapper = new DBTableMapper<JournalEntryImportLogItem>();
        }

        private static void EnsureDBTable()
        {
            int client = PelbenorContextSingleton.Get().Client;
            lock (_checkLock)
            {
                if (_checkedClients.Contains(client))
                {
                    return;
                }

                // The client is added only after CheckDBTable returns. A failed check throws out
                // of here, leaves the client unmarked, and is retried by the next caller.
                CheckDBTable();
                _checkedClients.Add(client);
            }
        }

        public List<JournalEntryImportLogItem> GetImportLog()
        {
            // Rows from y..Trans get a null Id and PayRollId and take the context's current year.
            // The left join with l.Id is null drops transactions already in the log, and UNION
            // removes exact duplicate rows.
            string sqlScript = $@"
                select Id, PlatformPayRollId, PlanformJournalEntryNo COLLATE Danish_Norwegian_CI_AS as PlanformJournalEntryNo
                    , V3JournalEntryNo, ImportDate, UserName COLLATE Danish_Norwegian_CI_AS as UserName, ClientYear 
                from c..PlatformPayrollImportLog
                union
                select null, null, PlatformBilagsnr COLLATE Danish_Norwegian_CI_AS, Bilagsnr, Dato, Signatur COLLATE Danish_Norwegian_CI_AS, {PelbenorContextSingleton.Get().Year} as ClientYear 
                from y..Trans t
                left join c..PlatformPayrollImportLog l on l.PlanformJournalEntryNo COLLATE Danish_Norwegian_CI_AS = t.PlatformBilagsnr COLLATE Danish_Norwegian_CI_AS
                where Len(IsNull(PlatformBilagsnr,'')) > 0 and l.Id is null";

            return _mapper.Load(sqlScript);
        }

        public JournalEntryImportLogItem GetForPlatformJournalEntryNumber(string journalEntryNumber)
        {
            // Doubling single quotes keeps the value inside the SQL string literal, so O'Neil
            // becomes O''Neil. A null number interpolates as empty, so it matches ''.
            string safeJournalEntryNumber = journalEntryNumber?.Replace("'", "''");
            // Each half of the union returns at most one row, so the result holds zero, one or two
            // items.
            string sqlScript = $@"
                select Top 1 Id, PlatformPayRollId, PlanformJournalEntryNo COLLATE Danish_Norwegian_CI_AS as PlanformJournalEntryNo
                    , V3JournalEntryNo, ImportDate, UserName COLLATE Danish_Norwegian_CI_AS as UserName, ClientYear 
                from c..PlatformPayrollImportLog 
                where PlanformJournalEntryNo = '{safeJournalEntryNumber}' 
                union
                select top 1 null, null, PlatformBilagsnr COLLATE Danish_Norwegian_CI_AS
                    , Bilagsnr, Dato, Signatur COLLATE Danish_Norwegian_CI_AS, {PelbenorContextSingleton.Get().Year} as ClientYear 
                from y..Trans t                            
                where PlatformBilagsnr = '{safeJournalEntryNumber}'";

            var importLog = _mapper.Load(sqlScript);
            if (importLog.Any())
            {
                // A row with a payroll id above zero wins, which can only be a log row. Otherwise
                // the first row returned is used.
                return importLog.FirstOrDefault(m => m.PayRollId > 0) ?? importLog.First();
            }

            return null;
        }

        private static void CheckDBTable()
        {
            try
            {
                // Creates the table and its index on the journal entry number inside
                // pelbenor_{client}, but only when INFORMATION_SCHEMA does not already list it, so
                // running this again changes nothing.
                string sql = $@"IF NOT EXISTS(SELECT * FROM pelbenor_{PelbenorContextSingleton.Get().Client}.INFORMATION_SCHEMA.TABLES 
                                                  WHERE TABLE_NAME = 'PlatformPayrollImportLog')
                                    BEGIN
                                        Use Pelbenor_{PelbenorContextSingleton.Get().Client}                                
                                        CREATE TABLE PlatformPayrollImportLog
                                            (           
                                                Id int PRIMARY KEY IDENTITY(1,1) NOT NULL, 
                                                PlatformPayRollId int,
                                                PlanformJournalEntryNo varchar(20) not null,                                                 
                                                V3JournalEntryNo int,
                                                ClientYear int,
                                                ImportDate DateTime,
                                                UserName varchar(50) 
                                            );

                                        CREATE INDEX IX_PlatformPayrollImportLog_JournalEntryNo ON PlatformPayrollImportLog (PlanformJournalEntryNo);

                                    END";

                if (!PelbenorContextSingleton.Get().ExecuteNonQueries(sql))
                {
                    throw new Exception("Failed to create table PlatformPayrollImportLog. " +
                                        PelbenorContextSingleton.Get()
                                            .GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
                }

                // The migration branch runs only while the older TransImportLog table is still
                // listed.
                sql = $"SELECT 1 FROM pelbenor_{PelbenorContextSingleton.Get().Client}.INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'TransImportLog'";
                if (PelbenorContextSingleton.Get().RunSingleResultSqlQuery(sql, 0) == 1)
                {
                    // Copies before dropping so no row is lost. The left join skips journal entry
                    // numbers already present, so a rerun after a failed drop adds no duplicates.
                    // UserName and ClientYear stay null for copied rows.
                    sql = $@"INSERT INTO c..PlatformPayrollImportLog (PlatformPayRollId, PlanformJournalEntryNo, V3JournalEntryNo, ImportDate)
                        SELECT l.PayRollId, l.JournalEntryNo, l.BilagNrList, l.ImportDate from c..TransImportLog l  
                        left join c..PlatformPayrollImportLog p on p.PlanformJournalEntryNo COLLATE Danish_Norwegian_CI_AS = l.JournalEntryNo COLLATE Danish_Norwegian_CI_AS
                        where p.ID is null";

                    if (!PelbenorContextSingleton.Get().ExecuteNonQueries(sql))
                    {
                        throw new Exception("Failed to copy data from table TransImportLog. " +
                                            PelbenorContextSingleton.Get()
                                                .GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
                    }

                    if (!PelbenorContextSingleton.Get().ExecuteNonQueries("DROP TABLE c..TransImportLog"))
                    {
                        throw new Exception("Failed drop table TransImportLog. " +
                                            PelbenorContextSingleton.Get()
                                                .GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
                    }
                }
            }
            catch (Exception exception)
            {
                // Logs and then rethrows, so the caller still sees the failure and EnsureDBTable
                // does not mark the client as checked.
                PELBENORHelper.LogException(exception);
                throw;
            }
        }
    }

    namespace V3
    {
        /// <summary>
        /// One log row as filled by the registered mapping. ImportDate is nullable, unlike the
        /// integer fields.
        /// </summary>
        public class JournalEntryImportLogItem
        {
            public int Id { get; set; }
            public int PayRollId { get; set; }
            public string PlatformJournalEntryNumber { get; set; }
            public int V3JournalEntryNumber { get; set; }
            public int Year { get; set; }
            public string UserName { get; set; }
            public DateTime? ImportDate { get; set; }
        }
    }
}
