/*
 * Small helpers for building SQL; FirstSeparatorChar finds where a table name ends after a prefix.
 */
using System.Linq;

namespace Pelbenor.Mapping.SQL
{
    internal static class Extensions
    {
        public static string GetSQLFriendlyValue(this object value, System.Type dataType)
            => DBTableMapper<object>.GetSQLFriendlyValue(value, dataType);

        /// <summary>
        /// Finner posisjon for første separator char i SQL
        /// </summary>
        public static int FirstSeparatorChar(this string sql)
        {
            // For example, "orders o" gives 6, "orders" gives -1 and "(x" gives 0; blank input
            // gives -1.
            if (string.IsNullOrWhiteSpace(sql))
                return -1;

            for (var i = 0; i < sql.Length; i++)
            {
                var c = sql.ElementAt(i);
                if (char.IsSeparator(c) || char.IsWhiteSpace(c) || c == ',' || c == '(' || c == ')')
                    return i;
            }

            return -1;
        }
    }
}
