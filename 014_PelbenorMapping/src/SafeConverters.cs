/*
 * Two ISafeTypeConverter implementations turn a raw value, such as a database field, into a
 * requested type. DefaultSafeConverter logs and rethrows failures, while NormalizingSafeConverter
 * special-cases nullable dates and decimals.
 */
using System;
using System.Diagnostics;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping.Data;

namespace Pelbenor.Mapping {

  public class DefaultSafeConverter : ISafeTypeConverter { 

      public object SafeConvert(object value, Type dataType) {
        try {
          if (value == DBNull.Value || value == null) {
            return DefaultTypeHelper.GetDefault(dataType);
          }

          // Unwraps Nullable so that int? converts as int.
          var t = Nullable.GetUnderlyingType(dataType);
          if (t == null) {
            t = dataType;
          }

          if (t.IsEnum) {
           // The unboxing cast needs the value to be a boxed int already, and the result stays an
           // int, not the enum.
           return  (int)value;
          } 

          return Convert.ChangeType(value, t);
        }
        catch (Exception e) {
          PELBENORHelper.LogException(new StackFrame(), e);
          // A bare throw keeps the original stack trace after logging.
          throw;
        }
      }
    }
  public class NormalizingSafeConverter : ISafeTypeConverter {
    public object SafeConvert(object value, Type dataType) {
      // Null input gives false for bool, a boxed zero of the requested type for other primitives and null otherwise.
      if (value == DBNull.Value || value == null)
        return dataType.IsPrimitive ? (dataType == typeof(bool) ? false : Activator.CreateInstance(dataType)) : null;

      // Only DateTime? takes this path, while plain DateTime falls through to Convert.ChangeType.
      if (dataType == typeof(DateTime?))
        return PELBENORConvert.ToDate(value, false);
      // Decimals are parsed with a zero default and then normalized.
      if (dataType == typeof(decimal))
        return MappingUtils.Normalize(PELBENORConvert.ToDecimal(value, (short)0, false));

      return Convert.ChangeType(value, Nullable.GetUnderlyingType(dataType) ?? dataType);
    }
  }
}
