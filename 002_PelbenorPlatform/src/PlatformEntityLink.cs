/*
 * Maps rows of the PlatformEntityLink table, which pairs a table name and a local key (numeric
 * LocalID or text LocalStringID) with a platform WebID. The static constructor registers the
 * column mapping for this type the first time the class is used. Load builds a SELECT from the
 * given filter and order and passes it to the mapper. CheckDBTable creates the table and its three
 * indexes when dbo.PlatformEntityLink does not exist, and throws with the connection's last error
 * if the batch fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenor.Mapping;
using Pelbenor.Common.HelpLib;
using Pelbenor.BizFactory;

namespace Pelbenor.Platform
{
    /// <summary>
    /// Container class to map down records from table PlatformEntityLink
    /// </summary>
    public class PlatformEntityLink
    {
        #region Properties
        public int ID { get; set; }
        public String TableName { get; set; }
        public int LocalID { get; set; }
        public String LocalStringID { get; set; }
        public int WebID { get; set; }
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Runs once per type before first use, so every DBTableMapper for this type shares the
        /// registration. ID is registered as read-only and filled through PELBENORConvert.ToInt
        /// with 0 as fallback.
        /// </summary>
        static PlatformEntityLink()
        {
            var mapping = new Mapping.DBTableMapper<PlatformEntityLink>();
            mapping.AutoBuildMapping(true, "ID")
                   .AddReadOnlyMapping("ID", (link, v) => { link.ID = PELBENORConvert.ToInt(v, 0); })
                   .RegisterMappingForType();
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves CreatedDate at DateTime.MinValue, unlike the four-argument constructor, which
        /// stamps the current local time.
        /// </summary>
        public PlatformEntityLink() { }
        public PlatformEntityLink(string tableName, int localID, string localStringID, int webID)
        {
            this.TableName = tableName;
            this.LocalID = localID;
            this.LocalStringID = localStringID;
            this.WebID = webID;
            this.CreatedDate = DateTime.Now;
        }
        #endregion

        #region Operations
        /// <summary>
        /// Filter and orderBy are appended as raw SQL after WHERE and ORDER BY, so callers must
        /// quote and escape values themselves. A null or blank argument omits that clause.
        /// </summary>
        public static List<PlatformEntityLink> Load(string filter, string orderBy)
        {
            var sql = $"SELECT ID, TableName, LocalID, LocalStringID, WebID, CreatedDate from c..PlatformEntityLink";
            if (!string.IsNullOrWhiteSpace(filter))
                sql += " where " + filter;
            if (!string.IsNullOrWhiteSpace(orderBy))
                sql += " order by " + orderBy;

            return new Mapping.DBTableMapper<PlatformEntityLink>().Load(sql);
        }

        public static void CheckDBTable()
        {
            // Safe to run repeatedly: the table and indexes are created only when no dbo table of
            // that name exists. Indexes are never added to an existing table.
            var sql = @"IF NOT (EXISTS (SELECT * 
                                            FROM INFORMATION_SCHEMA.TABLES 
                                            WHERE TABLE_SCHEMA = 'dbo' 
                                            AND  TABLE_NAME = 'PlatformEntityLink'))
                        BEGIN

                        create table PlatformEntityLink(
	                                                ID int PRIMARY KEY IDENTITY(1,1) NOT NULL,
	                                                TableName varchar(50),
	                                                LocalID int,
                                                    LocalStringID varchar(50),
	                                                WebID int NOT NULL,                                                   
	                                                CreatedDate DateTime
                                                )   

                        CREATE INDEX ix_localID on PlatformEntityLink(LocalID)
                        CREATE INDEX ix_localStringID on PlatformEntityLink(LocalStringID)
                        CREATE INDEX ix_TableName on PlatformEntityLink(TableName)
                        END";

            if (!PelbenorContextSingleton.Get().ExecuteNonQueries(sql))
                throw new Exception("Failed to check/create table PlatformEntityLink. " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
        }
    }
    #endregion
}
