using System;
using System.Data;
using AdoWrapper;
using Pelbenor.BizFactory;

namespace pelbenor.edag.data
{
    /// <summary>
    /// SQL of the A-melding data layer, run on the host's connection through the context (which translates the
    /// c.. and y.. prefixes). Values go in as parameters @p0, @p1, ... in the order given.
    /// </summary>
    internal static class Db
    {
        public static DataTable Query(string sql, params object[] values)
        {
            DataSet ds = null;
            if (!Command(sql, values, out AdoCommand cmd).ExecuteQuery(ref ds))
                throw new InvalidOperationException(cmd.LastError + Environment.NewLine + sql);
            return ds.Tables[0];
        }

        /// <summary>The first column of the first row, or null.</summary>
        public static object Value(string sql, params object[] values)
        {
            DataTable dt = Query(sql, values);
            return dt.Rows.Count > 0 && dt.Columns.Count > 0 && dt.Rows[0][0] != DBNull.Value ? dt.Rows[0][0] : null;
        }

        public static void Execute(string sql, params object[] values)
        {
            if (!Command(sql, values, out AdoCommand cmd).Execute())
                throw new InvalidOperationException(cmd.LastError + Environment.NewLine + sql);
        }

        private static AdoCommand Command(string sql, object[] values, out AdoCommand cmd)
        {
            PelbenorContextSingleton ctx = PelbenorContextSingleton.Get();
            cmd = new AdoCommand(ctx.GetConnection()) { CommandText = ctx.TranslateSql(sql) };
            for (int i = 0; i < values.Length; i++)
            {
                object v = values[i];
                adoDataType t = v is int || v is bool ? adoDataType.INTEGER : v is decimal || v is double ? adoDataType.ADDecimal
                    : v is DateTime ? adoDataType.DATETIME : v is byte[] ? adoDataType.BINARY : adoDataType.VARCHAR;
                cmd.AddParameter("@p" + i, v is bool b ? (b ? 1 : 0) : v, t, v is byte[] bytes ? bytes.Length : 0);
            }
            return cmd;
        }
    }
}
