/*
 * Describes how one column links to a member of T for DBTableMapper. It holds the column name, an
 * optional property name, a getter used for writing, a setter used for loading, the CLR type and a
 * flag that keeps the column out of UPDATE SET lists. GetQueryDataType turns the CLR type into the
 * ParameterDataType used by the parameterised insert and update methods.
 */
using Pelbenor.Common.HelpLib;
using System;
using System.Collections.Generic;

namespace Pelbenor.Mapping
{
    public class TableMapping<T>
    {
        /// <summary>
        /// Empty for every constructor except the six-argument one. BuildOrderby searches it before
        /// ColumnName.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Name of the corresponding column in db
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Gets the correct value of the field on given twin class
        /// </summary>
        public Func<T, object> GetValue { get; set; }

        /// <summary>
        /// Sets the correct property on twin class with given value
        /// </summary>
        public Action<T, object> SetValue { get; set; }

        /// <summary>
        /// The datatype of the  column as datatable delivers it
        /// </summary>
        public Type DataType { get; set; }


        /// <summary>
        /// When true, both update methods leave this column out of SET, while inserts still write
        /// it.
        /// </summary>
        public bool DoSkipOnUpdate { get; set; }
        

        /// <summary>
        /// Getter-only entry: SetValue is null, so Load skips it, while inserts and updates still
        /// write it.
        /// </summary>
        public TableMapping(string colName, Type dataType, Func<T, object> valueDelegate) : this(colName,"",dataType, valueDelegate, null, false)
        {
        }

        public TableMapping(string colName, Type dataType, Func<T, object> valueDelegate, Action<T, object> setvalueDelegate) : this(colName, "", dataType, valueDelegate, setvalueDelegate, false)
        {
        }

        public TableMapping(string colName, Type dataType, Func<T, object> valueDelegate, Action<T, object> setvalueDelegate, bool doSkipOnUpdate) : this(colName,"", dataType, valueDelegate, setvalueDelegate, doSkipOnUpdate)
        {
        }

        public TableMapping(string colName, string propName, Type dataType, Func<T, object> valueDelegate, Action<T, object> setvalueDelegate, bool doSkipOnUpdate)
        {
            this.ColumnName = colName;
            this.PropertyName = propName;
            this.DataType = dataType;
            this.GetValue = valueDelegate;
            this.SetValue = setvalueDelegate;
            this.DoSkipOnUpdate = doSkipOnUpdate;
        }

        public ParameterDataType GetQueryDataType()
        {

            // Nullable types are unwrapped first, so int? maps like int and DateTime? maps like
            // DateTime.
            Type realType = Nullable.GetUnderlyingType(this.DataType);
            if (realType == null)
            {
                realType = DataType;
            }
            
            if (realType == typeof(string))
            {
                return ParameterDataType.VARCHAR;
            }
            else if (realType == typeof(int) || realType == typeof(bool) || realType.IsEnum)
            {
                return ParameterDataType.INTEGER;
            }
            else if (realType == typeof(decimal) || realType == typeof(double))
            {
                return ParameterDataType.DECIMAL;
            }
            else if(realType == typeof(DateTime))
            {
                return ParameterDataType.DATE_TIME;
            }
            else if(realType == typeof(byte[]))
            {
                return ParameterDataType.BINARY_DATA;
            }
            else
            {
                // Types not listed above, such as long or Guid, throw here.
                throw new Exception("Could not determine correct QueryDataType for type " + realType.FullName);
            }
        }
    }


    internal class TableMappingCache
    {
        private Dictionary<Type, List<TableMapping<string>>> _cache;


        public void AddToCache<T>(List<TableMapping<T>> mapping)
        {

        }
    }
}
