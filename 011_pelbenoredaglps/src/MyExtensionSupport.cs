/*
 * Conversion helpers that turn loosely typed values, such as DataRow cells, into strings, numbers,
 * booleans and dates. They return a default instead of throwing: null and DBNull become empty or
 * zero, and failed conversions are caught.
 */
using System;
namespace pelbenor.edag.lps
{
	using System;
	using System.Data;
    using System.Globalization;

	/// <summary> extension metoder </summary>
	public static class MyExtensionSupport
	{
		#region Provider Support
		/// <summary>
		/// Keeps only characters for which Char.IsDigit is true. For example, "12-34 a" gives
		/// "1234".
		/// </summary>
		public static string OnlyNumbers(this string sOrg)
		{
			string t = "";
			for (int i = 0; i < sOrg.Length; i++)
			{
				t += ((Char.IsDigit(sOrg[i])) ? sOrg[i].ts() : "");
			}
			return t;
		}
		public static Boolean IsNullOrEmpty(this Array array)
		{
			if (array == null)
				return true;
			if (array.Length == 0)
				return true;
			return false;
		}
		/// <summary>
		/// Returns "" for null, for DBNull and when Convert.ToString throws.
		/// </summary>
		public static string ts(this object o)
		{
			try
			{
				if (o == null) return "";
				if (o.Equals(System.DBNull.Value)) return "";
				return System.Convert.ToString(o);
			}
            catch (System.Exception) { /*ignored*/ }
			return "";
		}
        /// <summary>
        /// Truncates toward zero by subtracting the fractional part. For example, 7.9 gives 7, and
        /// -7.9 gives -7 because -7.9 % 1 is -0.9.
        /// </summary>
        public static Int32 GetSafeSKDInt(this Object dt)
        {
            if (dt == null)
                return 0;
            if (dt.GetType() == typeof(System.DBNull))
                return 0;
            try
            {
                Double d = System.Convert.ToDouble(dt);
                return System.Convert.ToInt32(d - d % 1);
            }
            catch (System.Exception) { return 0; }
        }
        /// <summary>
        /// Recognises ja/nei, true/false and sant/usant, ignoring case and surrounding spaces.
        /// Anything else is true only if GetSafeInt gives a non-zero value, so "2" is true while
        /// null and "x" are false.
        /// </summary>
        public static Boolean GetBooleanValue(this object ss)
        {
            String s = ss as String;
            if (s != null)
            {
                String s1 = s.Trim().ToLower();
                if (s1.Equals(@"ja"))
                    return true;
                if (s1.Equals(@"nei"))
                    return false;
                if (s1.Equals(@"true"))
                    return true;
                if (s1.Equals(@"false"))
                    return false;
                if (s1.Equals(@"sant"))
                    return true;
                if (s1.Equals(@"usant"))
                    return false;
            }
            if (ss.GetSafeInt() == 0)
                return false;
            return true;
        }
        public static Int32 GetSafeInt(this object dt)
        {
            if (dt == null)
                return 0;
            if (dt.GetType() == typeof(System.DBNull))
                return 0;
            try
            {
                // Decimal, double and float values are rounded half away from zero. For example,
                // 2.5 gives 3 and -2.5 gives -3. Other types go straight to Convert.ToInt32, and
                // overflow or bad input returns 0.
                if (dt.GetType() == typeof(Decimal))
                    return System.Convert.ToInt32(System.Math.Round(System.Convert.ToDecimal(dt),0,MidpointRounding.AwayFromZero));
                if (dt.GetType() == typeof(Double))
                    return Convert.ToInt32(Math.Round(Convert.ToDouble(dt), MidpointRounding.AwayFromZero));
                if (dt.GetType() == typeof(Single))
                    return Convert.ToInt32(Math.Round(Convert.ToSingle(dt), MidpointRounding.AwayFromZero));
                return System.Convert.ToInt32(dt);
            }
            catch (System.Exception) { return 0; }
        }


		public static Double GetSafeDouble(this Object dt, Boolean bRoundTwoDecimals = true)
		{
			if (dt == null)
				return 0.0;
			if (dt.GetType() == typeof(System.DBNull))
				return 0.0;
			try
			{
                // Replaces "." with the current culture's decimal separator so text like "1.5"
                // parses under a comma culture.
                string s = dt.ToString().Replace(@".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                // Rounding to two decimals is the default. For example, 1.234 gives 1.23.
                if(bRoundTwoDecimals)
				    return System.Math.Round(System.Convert.ToDouble(s), 2);
                return System.Convert.ToDouble(s);
            }
            catch (System.Exception) { return 0.0; }
		}
		public static Decimal GetSafeDecimal(this Object dt, Boolean bRoundTwoDecimals = true)
		{
			if (dt == null)
				return 0;
			if (dt.GetType() == typeof(System.DBNull))
				return 0;

			try
			{
				string s = dt.ToString().Replace(@".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                if (bRoundTwoDecimals)
					return System.Math.Round(System.Convert.ToDecimal(s), 2);
                return System.Convert.ToDecimal(s);
			}
            catch (System.Exception) { return 0; }
		}
		/// <summary>
		/// Returns true only when the table exists and has at least one column and one row.
		/// </summary>
		public static Boolean ContainsData(this System.Data.DataTable dbt)
		{
			if (dbt == null) return false;
			if (dbt.Columns.Count > 0 && dbt.Rows.Count > 0)
				return true;
			return false;
		}
		/// <summary>
		/// Returns the default DateTime for null, for any value that fails conversion, and for
		/// results whose year is 1.
		/// </summary>
		public static DateTime GetSafeDateTime(this Object dt)
		{
			if (dt == null)
				return new DateTime();
			try
			{
				DateTime date = System.Convert.ToDateTime(dt);
				if (date.Year > 1) return date;
			}
			catch (System.Exception) { /*ignored*/ }
            return new DateTime();
		}
        #endregion
    }
}
