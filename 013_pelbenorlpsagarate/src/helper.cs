/*
 * Extension helpers: term maps a month period to a term number, and GetSafeDecimal and ts convert
 * database values to a decimal or a string. Both converters turn null, DBNull and any conversion
 * failure into zero or an empty string.
 */
using System;
using CastingClass = pelbenor.edag.lps.MyExtensionSupport;

namespace pelbenor.lps.agarate
{
    static class helper
    {
        /// <summary>
        /// Til å runde av periodetall til terminperiode
        /// </summary>
        public static int term(this int period)
        {
            // Periods 2 and below give 1, and 12 and above give 6. Other periods are halved and
            // rounded away from zero, so 3 gives 2, 5 gives 3 and 11 gives 6.
            if (period <= 2)
            {
                return 1;
            }
            else
                if (period >= 12)
                {
                    return 6;
                }
                else
                {
                    Double x = (Double)period;
                    Double y = 2.0;
                    return (int)Math.Round((x / y), 0, MidpointRounding.AwayFromZero);
                }
        }

        public static decimal GetSafeDecimal(this object dt, bool bRoundTwoDecimals = true)
        {
            if (dt == null)
            {
                return decimal.Zero;
            }
            if (dt.GetType() == typeof(System.DBNull))
            {
                return decimal.Zero;
            }
            try
            {
                // A '.' is swapped for the current culture's decimal separator before parsing. By
                // default the result is rounded to two decimals with Math.Round's to-even rule, so
                // 2.345 becomes 2.34.
                string s = dt.ToString().Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                if (bRoundTwoDecimals == false)
                {
                    return Convert.ToDecimal(s);
                }
                return Math.Round(Convert.ToDecimal(s), 2);
            }
            catch (Exception)
            {
            }
            // Reached only when parsing or conversion threw.
            return decimal.Zero;
        }

        public static string ts(this object st)
        {
            try
            {
                if (st == null)
                {
                    return "";
                }
                // DBNull is mapped to "" explicitly before the general conversion.
                if (st == DBNull.Value)
                {
                    return "";
                }
                else
                {
                    return Convert.ToString(st);
                }
            }
            catch
            {
                //ok
            }
            return "";
        }

    }
}
