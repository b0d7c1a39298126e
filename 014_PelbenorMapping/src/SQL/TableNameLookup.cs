using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping.Data;

namespace Pelbenor.Mapping.SQL
{
    public class TableNameLookup
    {
        private HashSet<string> _hsTableNames = new HashSet<string>();

        private HashSet<string> _databases = new HashSet<string>();

        public void AddFromDataBase(IEnumerable<string> dbNames, IPelbenorDBConnection mainCon)
        {
            // Only databases beginning with "pelbenor", or named "utool", and not loaded before, are
            // queried; blank names are skipped.
            var databasesToQuery = dbNames
                .Where(n => !string.IsNullOrWhiteSpace(n) &&
                            !_databases.Any(s => s.Equals(n, StringComparison.OrdinalIgnoreCase)) &&
                            (n.StartsWith("pelbenor", StringComparison.OrdinalIgnoreCase) ||
                             n.Equals("utool", StringComparison.OrdinalIgnoreCase)));
            //Only databases that start with pelbenor, or the utool database
            if (!databasesToQuery.Any())
                return;

            List<string> parts = new List<string>();
            foreach (var dbName in databasesToQuery)
            {
                // A closing bracket inside the name is doubled so it stays inside the bracketed
                // identifier.
                parts.Add("SELECT TABLE_NAME FROM [" + dbName.Replace("]", "]]") + "].INFORMATION_SCHEMA.TABLES");
            }

            // UNION also removes duplicate table names across databases.
            var sql = string.Join(" UNION ", parts);

            //Always create a new connection s  
            //So current transactions are not impacted  
            using (var conA = mainCon.CreateNewConnection())
            {
                //Table names are already prefixed, turn off adding of prefix  
                conA.DisableAutoPrefixMapping = true;

                // Databases are marked as loaded only when the query succeeds, so a failed query
                // is retried on the next call.
                if (conA.QueryForDataTable(sql, out var dt))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        string tName = row[0].SafeToString();
                        // Names are stored lower-cased, but this check uses the original casing,
                        // so it can miss existing entries; the HashSet ignores duplicates anyway.
                        if (!_hsTableNames.Contains(tName))
                        {
                            _hsTableNames.Add(tName.ToLower());
                        }
                    }

                    foreach (var dbName in databasesToQuery)
                    {
                        _databases.Add(dbName);
                    }
                }
            }
        }
        public bool IsTableName(string tableName)
        {
            // Throws on a null name.
            string tName = tableName.ToLower();

            // With no names loaded, every name is accepted as a table.
            if (_hsTableNames.Count == 0)
                return true;

            return _hsTableNames.Contains(tName);
        }
    }
}
