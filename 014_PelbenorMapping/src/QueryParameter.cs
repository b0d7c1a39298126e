/*
 * Describes a named, typed query parameter and translates its ParameterDataType into a SqlDbType,
 * an AdoWrapper type or a byte length. Each translation is a switch over the same seven types and
 * throws for any other value.
 */
using System;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Mapping {
  public class QueryParameter {
    public string Name { get; set; }
    public ParameterDataType DataType { get; set; }
    public Object Value { get; set; }

    public QueryParameter(string name, ParameterDataType dataType, object value) {
      Name = name; DataType = dataType; Value = value;
    }

    public System.Data.SqlDbType GetSQLDBType() {
      switch (DataType) {
        case ParameterDataType.VARCHAR: return System.Data.SqlDbType.VarChar;
        case ParameterDataType.INTEGER: return System.Data.SqlDbType.Int;
        case ParameterDataType.DECIMAL: return System.Data.SqlDbType.Decimal;
        // DATE maps to SmallDateTime and DATE_TIME maps to DateTime, as written here.
        case ParameterDataType.DATE: return System.Data.SqlDbType.SmallDateTime;
        case ParameterDataType.DATE_TIME: return System.Data.SqlDbType.DateTime;
        case ParameterDataType.BINARY_DATA: return System.Data.SqlDbType.Binary;
        // BOOL is sent as TinyInt here, not Bit.
        case ParameterDataType.BOOL: return System.Data.SqlDbType.TinyInt;
      }
      // Reached for any DataType value not listed above.
      throw new Exception("Could not obtain SQLDBType for parameter " + Name);
    }

    public AdoWrapper.adoDataType GetADODataType() {
      switch (DataType) {
        case ParameterDataType.VARCHAR: return AdoWrapper.adoDataType.VARCHAR;
        case ParameterDataType.INTEGER: return AdoWrapper.adoDataType.INTEGER;
        // DECIMAL maps to the ADO NUMERIC type.
        case ParameterDataType.DECIMAL: return AdoWrapper.adoDataType.NUMERIC;
        // DATE and DATE_TIME share one ADO type, unlike the SqlDbType mapping.
        case ParameterDataType.DATE: return AdoWrapper.adoDataType.DATETIME;
        case ParameterDataType.DATE_TIME: return AdoWrapper.adoDataType.DATETIME;
        case ParameterDataType.BINARY_DATA: return AdoWrapper.adoDataType.BINARY;
        case ParameterDataType.BOOL: return AdoWrapper.adoDataType.BOOLEAN;
      }
      throw new Exception("Could not obtain ADODataType for parameter " + Name);
    }

    public int GetParameterLength() {

      switch (DataType) {
        // Length is the string length with a floor of 20, for example "abc" gives 20 and a
        // 25-character value gives 25.
        case ParameterDataType.VARCHAR: return Math.Max(20, Value.SafeToString().Length);
        case ParameterDataType.INTEGER: return 4;
        case ParameterDataType.DECIMAL: return 8;
        case ParameterDataType.DATE: return 16;
        case ParameterDataType.DATE_TIME: return 16;
        // Binary data uses int.MaxValue as its length.
        case ParameterDataType.BINARY_DATA: return 2147483647;
        case ParameterDataType.BOOL: return 4;
      }
      throw new Exception("Could not obtain datalength for parameter of type " + DataType.ToString());
    }
  }
}
