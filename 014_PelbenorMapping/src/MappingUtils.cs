using System;
using Pelbenor.BizFactory;

namespace Pelbenor.Mapping
{
    public static class MappingUtils
    {
        /// <summary>
        /// The next free key of a table without identity column: the highest value of the column plus one,
        /// read through the context connection.
        /// </summary>
        public static int GetNextPK(string table, string column)
        {
            return PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>(
                string.Format("SELECT IsNull(MAX({0}), 0) + 1 FROM {1}", column, table), 1);
        }

        /// <summary>
        /// The same value without trailing zeros in its scale, so 2.500 becomes 2.5.
        /// </summary>
        public static decimal Normalize(decimal value)
        {
            return value / 1.000000000000000000000000000000000m;
        }
    }

    public static class DefaultTypeHelper
    {
        public static object GetDefault(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
