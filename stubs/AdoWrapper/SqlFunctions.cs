// Stand-in for the in-house ADO wrapper over the host's SQL Server connection (SQL handed on to SQLite):
// the T-SQL functions SQLite lacks and that can't be rewritten as text, registered as SQLite functions.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace AdoWrapper
{
    internal static class SqlFunctions
    {
        private static bool _done;

        public static void Register()
        {
            if (_done) return;
            foreach (var t in typeof(SqlFunctions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic))
                SqliteFunction.RegisterFunction(t);
            _done = true;
        }

        private static DateTime? Date(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is DateTime d) return d;
            return DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class Year : SqliteFunction { public override object Invoke(object[] a) => Date(a[0])?.Year; }

        [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class Month : SqliteFunction { public override object Invoke(object[] a) => Date(a[0])?.Month; }
    }
}
