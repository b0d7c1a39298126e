/*
 * Holds one link between a local account number and a platform account number, together with the
 * platform account's name and its last edit time. Before the type is first used, it also makes
 * sure the client database has the TransImportAccoutMap table. The static constructor runs that
 * check once per application domain, and AccountMappingRepository forces this run before it
 * registers its column mapping.
 */
using System;

using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping.Data;
using Pelbenor.Mapping.Extensions;

namespace Pelbenor.Platform.Accounting
{
    public class AccountMapping
    {
        public int Id { get; set; }
        public int PlatformAccountNumber { get; set; }
        public string PlatformAccountName { get; set; }
        public int LocalAccountNumber { get; set; }
        public DateTime? LastEdit { get; set; }
        /// <summary>
        /// Only AccountMappingRepository.Save reads this flag: a marked row is deleted when it has
        /// an Id and skipped otherwise, and it does not count in the duplicate check.
        /// </summary>
        public bool IsMarkedForDelete { get; set; }

        static AccountMapping()
        {
            CheckDBTable();
        }

        private static void CheckDBTable()
        {
            try
            {
                var databaseName = PelbenorContextSingleton.Get().Client;
				// The existence check reads the schema of the client database named Pelbenor_ plus
				// the client name; create only when missing, so repeated runs leave existing rows
				// alone.
				var sql = $@"IF NOT (EXISTS (SELECT * FROM Pelbenor_{databaseName}.INFORMATION_SCHEMA.TABLES                         
				                                Where  TABLE_NAME = 'TransImportAccoutMap'))
				                                BEGIN
					                                create table Pelbenor_{databaseName}..TransImportAccoutMap
					                                (
						                                ID int PRIMARY KEY IDENTITY(1,1) NOT NULL,
						                                OrgAccount INT NOT NULL,
						                                MapAccount INT NOT NULL,
						                                MapAccountName VARCHAR(100),	                                                
						                                LastEdit DateTime
					                                )   
				
				                                END";

                if (!PelbenorContextSingleton.Get().ExecuteNonQueries(sql))
                    throw new Exception("Failed to check/create table TransImportAccoutMap. " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the static constructor never throws and
                // the type stays usable.
                PELBENORHelper.LogException(ex);
            }
        }
    }
}
