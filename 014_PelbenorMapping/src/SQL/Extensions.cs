using System.Linq;

namespace Pelbenor.Mapping.SQL
{
    internal static class Extensions
    {
        /// <summary>
        /// Finner posisjon for første separator char i SQL
        /// </summary>
        public static int FirstSeparatorChar(this string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return -1;

            for (var i = 0; i < sql.Length; i++)
            {
                if (char.IsSeparator(sql.ElementAt(i)))
                    return i;
            }

            return -1;
        }
    }
}
