/*
 * Runs SQL on the host context's connection: p_Command passes the SQL through the context's
 * translation and adds an @-prefixed parameter for each name/value pair. Query returns the first
 * table of the result, Execute runs a statement, and both throw with the command's last error when
 * it reports failure.
 */
using System;
using System.Data;
using AdoWrapper;
using Pelbenor.BizFactory;

namespace Pelbenor.Automation.Common
{
    /// <summary>Parameterised SQL on the host's connection, with the c.. y.. prefixes translated.</summary>
    internal static class AutomationDb
    {
        public static DataTable Query(string sql, params (string Name, object Value)[] args)
        {
            DataSet ds = null;
            var cmd = p_Command(sql, args);
            if (!cmd.ExecuteQuery(ref ds))
                throw new Exception(cmd.LastError);
            return ds.Tables[0];
        }

        public static void Execute(string sql, params (string Name, object Value)[] args)
        {
            var cmd = p_Command(sql, args);
            if (!cmd.Execute())
                throw new Exception(cmd.LastError);
        }

        private static AdoCommand p_Command(string sql, (string Name, object Value)[] args)
        {
            var context = PelbenorContextSingleton.Get();
            var cmd = new AdoCommand(context.GetConnection()) { CommandText = context.TranslateSql(sql) };
            foreach (var (name, value) in args)
            {
                // Ints go as 4-byte INTEGER and DateTimes as DATETIME; anything else, null
                // included, goes as VARCHAR text sized at least 20, e.g. a 35-character string
                // gets size 35 and null becomes an empty string of size 20.
                if (value is int)
                    cmd.AddParameter("@" + name, value, adoDataType.INTEGER, 4);
                else if (value is DateTime)
                    cmd.AddParameter("@" + name, value, adoDataType.DATETIME, 16);
                else
                    cmd.AddParameter("@" + name, value ?? "", adoDataType.VARCHAR, Math.Max(20, (value ?? "").ToString().Length));
            }
            return cmd;
        }
    }
}
