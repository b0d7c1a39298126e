/*
 * Converts loose values to int or decimal, falling back to the caller's default on null or failed
 * conversion, and expands short database prefixes in SQL text into names built from a client
 * number and year.
 */
namespace Pelbenor.BizFactory;
using System;
using System.Globalization;

internal static class ContextUtils
{
    public static int SafeInt(object value, int defaultValue)
    {
        try
        {
            if (value != null)
            {
                // DBNull.Value, non-numeric text or an out-of-range number makes Convert throw,
                // and the catch turns that into defaultValue.
                return Convert.ToInt32(value);
            }
        }
        catch (Exception)
        {
        }

        return defaultValue;
    }

    public static decimal SafeDecimal(object value, decimal defaultValue)
    {
        try
        {
            if (value != null)
            {
                // Commas become dots first and the text is read with the invariant culture, so "3,5"
                // reads as 3.5.
                return Convert.ToDecimal(value != null ? Convert.ToString(value, CultureInfo.InvariantCulture).Replace(",", ".") : null, CultureInfo.InvariantCulture);
            }
        }
        catch (Exception)
        {
        }

        return defaultValue;
    }

    /// <summary>
    /// Plain text replacement in a fixed order: "ty.." must go before "y..", or it would become "t"
    /// plus the year database; with client 5 and year 2024, "ty..Orders" becomes
    /// "unit_5_2024..Orders".
    /// </summary>
    public static string TranslatePelbenorSQLPrefixes(string sql, int clientNo, int year)
    {
        return sql.Replace("c..", string.Format("pelbenor_{0}..", clientNo))
            .Replace("t..", string.Format("unit_{0}..", clientNo))
            .Replace("ty..", string.Format("unit_{0}_{1}..", clientNo, year))
            .Replace("y..", string.Format("pelbenor_{0}_{1}..", clientNo, year))
            .Replace("e..", string.Format("unie_{0}..", clientNo))
            .Replace("m..", "utool..")
            .Replace("a..", "uniadmin..");
    }
}
