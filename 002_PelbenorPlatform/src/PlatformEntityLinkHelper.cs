/*
 * Writes and removes PlatformEntityLink rows directly in the database. AddLink and AddLinks go
 * through the table mapper. CreateLinks turns non-error API log entries into multi-row INSERT
 * statements of at most 500 rows each. DeleteLinks removes every row whose TableName is in the
 * given list. Failures from CreateLinks and DeleteLinks surface as exceptions carrying the
 * connection's last error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform
{
    public class PlatformEntityLinkHelper
    {
        public static void AddLink(string tableName, int localID, string localStringID, Int32 platformID)
        {
            AddLinks(new List<PlatformEntityLink> { new PlatformEntityLink { TableName = tableName, LocalID = localID, LocalStringID = localStringID, WebID = platformID, CreatedDate = DateTime.Now }});            
        }

        public static void AddLinks(List<PlatformEntityLink> links)
        {
            // A null or empty list returns without touching the database.
            if (links.IsNullOrEmplty()) return;

            (new Pelbenor.Mapping.DBTableMapper<PlatformEntityLink>()).InsertNew(links,"c..PlatformEntityLink");
        }

        /// <summary>
        /// Create links directly to the db
        /// </summary>
        public static void CreateLinks(List<Helpers.PlatformAPILogElement> logElements)
        {
            if (logElements.IsNullOrEmplty()) return;

            //Bare lagre informasjon om suksessfulle eller modifiserte entiteter
            var elementsToLog = logElements.Where(l => !l.IsError);
            // If every element is an error, nothing is written.
            if (!elementsToLog.Any()) return;

            var insertValues = new List<string>(logElements.Count);
            foreach (var element in elementsToLog)
            {
                // A zero LocalID or blank LocalStringID is stored as SQL NULL rather than 0 or an
                // empty string.
                var localID = element.LocalID == 0 ? "null" : element.LocalID.ToString();
                var localStringID = string.IsNullOrWhiteSpace(element.LocalStringID) ? "null" : $"'{element.LocalStringID.Replace("'", "''")}'";
                // EntityName becomes TableName; a null name interpolates as an empty string,
                // giving ''. GetDate() stamps the database server's time, not the client's.
                insertValues.Add($"('{element.EntityName?.Replace("'", "''")}', {localID}, {localStringID}, {element.PlatformID},  GetDate())");
            }

            // Example: 1200 values run as INSERTs of 500, 500 and 200 rows. If one fails, the
            // batches already executed are not undone by this loop.
            while (insertValues.Count > 0)
            {
                var batchSize = Math.Min(insertValues.Count, 500);
                var queryValues = insertValues.Take(batchSize);
                var sql = $"INSERT INTO c..PlatformEntityLink(TableName, LocalID, LocalStringID, WebID, CreatedDate) values {string.Join(",", queryValues)}";
                if (!PelbenorContextSingleton.Get().ExecuteNonQueries(sql))
                    throw new Exception("Insert av kobling til entitet på webklient feilet. " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
                insertValues.RemoveRange(0, batchSize);
            }
        }

        /// <summary>
        /// Delete links directly from the db
        /// </summary>
        public static void DeleteLinks(params string[] tableNames)
        {
            // An empty list throws rather than deleting nothing.
            if (tableNames.Count() == 0) throw new Exception("Can not remove links. Tablenames missing");

            // Null entries become '' in the IN list, so they match rows whose TableName is an
            // empty string.
            var sql = "DELETE FROM c..PlatformEntityLink where TableName in (" + string.Join(", ", tableNames.Select(t => $"'{t?.Replace("'", "''")}'")) + ")";
            if (!PelbenorContextSingleton.Get().ExecuteNonQueries(sql))
                throw new Exception("Failed to delete links in table PlatformEntityLink. " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
        }
    }
}
