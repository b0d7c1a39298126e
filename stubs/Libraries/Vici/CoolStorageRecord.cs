// Stand-in for Vici.CoolStorage (not served), continued: the members 010's blob records use. The key of a
// record is its property ID; ReadSafe(key) reads that row (null when none), Save() writes the record's other
// properties back to it. Both go through CSConfig.CommandHandler with the values as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Vici.CoolStorage
{
    public static partial class CSConfig
    {
        /// <summary>Runs a statement with named parameters and returns its rows; set by the program that owns the connection.</summary>
        public static Func<string, KeyValuePair<string, object>[], DataTable> CommandHandler { get; set; }
    }

    public abstract partial class CSObject<T, TKey>
    {
        private static DataTable Command(string sql, params KeyValuePair<string, object>[] args)
            => (CSConfig.CommandHandler ?? throw new InvalidOperationException("No CoolStorage database is set up"))(sql, args);

        private static string Table => typeof(T).GetCustomAttribute<MapToAttribute>(true).TableName;

        public static T ReadSafe(TKey key)
        {
            var table = Command("SELECT * FROM " + Table + " WHERE ID = @key", new KeyValuePair<string, object>("@key", key));
            return table.Rows.Count == 0 ? null : Fill(table.Rows[0]);
        }

        public bool Save()
        {
            var props = typeof(T).GetProperties().Where(p => p.GetGetMethod().IsAbstract).ToList();
            var key = props.Single(p => string.Equals(p.Name, "ID", StringComparison.OrdinalIgnoreCase));
            var set = props.Where(p => p != key).ToList();
            var args = set.Select((p, i) => new KeyValuePair<string, object>("@p" + i, p.GetValue(this) ?? DBNull.Value))
                .Concat(new[] { new KeyValuePair<string, object>("@key", key.GetValue(this)) }).ToArray();
            Command("UPDATE " + Table + " SET " + string.Join(", ", set.Select((p, i) => p.Name + " = @p" + i)) + " WHERE ID = @key", args);
            return true;
        }
    }
}
