/*
 * Runs a SQL query and returns the named column of the first result row as a string, falling back
 * to defValue. The query runs on the passed context or, when that is null, on the shared instance
 * from PelbenorContextSingleton.Get().
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Windows.Forms;
using CastingClass = pelbenor.edag.lps.MyExtensionSupport;
using Pelbenor.BizFactory;

namespace pelbenor.lps.agarate
{
    class DataSupport
    {
        //===============================================================
        public static string getSql(string sql, string val, string defValue, PelbenorContextSingleton us)
        {

            DataTable dtt;
            if (us == null)
                PelbenorContextSingleton.Get().RunSqlQuery(sql, out dtt);
            else
                us.RunSqlQuery(sql, out dtt);
            Boolean a = false;

            // A null table, a missing column, or an empty result all end in defValue. With no
            // rows, Rows[0] throws and the catch lets control fall through to the final return.
            if (dtt != null)
            {
                a = dtt.Columns.Contains(val);
                if (a)
                {
                    try
                    {
                        // DBNull is checked first because Convert.ToString on DBNull gives an
                        // empty string, not defValue.
                        if (dtt.Rows[0][val] == DBNull.Value)
                        {
                            return defValue;
                        }
                        else
                        {
                            return Convert.ToString(dtt.Rows[0][val]);
                        }
                    }
                    catch (System.Exception)
                    {
                        //ok;
                    }
                }
            }
            return defValue;
        }
    }
}
