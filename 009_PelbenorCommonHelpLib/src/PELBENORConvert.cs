using System;
using System.Linq;
using System.Globalization;

namespace Pelbenor.Common.HelpLib
{
    /// <summary>
    /// Safe conversion class to temporary help older c# projects while they need to compile using .net 2.0 and is still
    /// using a .net framework higher than 3.5 
    /// </summary>
    public class PELBENORConvert
    {
        public static String ToShortISODate(String dateStr)
        {
            try
            {
                // DateTime.Parse uses the current culture; blank or unparseable text gives "".
                if (!String.IsNullOrWhiteSpace(dateStr))
                    return ToShortISODate(DateTime.Parse(dateStr));
            }
            catch (Exception) { }

            return "";
        }

        public static String ToShortISODate(DateTime date)
        {
            try
            {
                // Gives eight digits, year, month and day, with no separators, using the current
                // culture's calendar.
                return date.ToString("yyyyMMdd");
            }
            catch (Exception) { }

            return "";
        }
        /// <summary>
        /// Converts obj to date. First tries with default c# Convert.ToDateTime. If 
        /// this does not succeed and failValue is set this will be the 
        /// returned value
        /// </summary>
        /// <param name="obj">Object that should be converted</param>
        /// <param name="failValue">Value to return if obj is not a date</param>
        /// <param name="useInvariantCulture">Use InvariantCulture info if true</param>
        /// <returns></returns>
        public static DateTime ToDate(Object obj, DateTime? failValue, bool useInvariantCulture = false)
        {
            try
            {
                CultureInfo culture = useInvariantCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
                // Convert.ToDateTime returns DateTime.MinValue for null without throwing, so a
                // null obj gives MinValue rather than failValue. DBNull and unparseable text throw
                // and give failValue, or MinValue when failValue has no value.
                return Convert.ToDateTime(obj, culture);
            }
            catch (Exception) { }

            return failValue.HasValue ? failValue.Value : DateTime.MinValue;
        }

        /// <summary>
        /// Converts obj to nullable date. First tries with default c# Convert.ToDateTime. 
        /// </summary>
        /// <param name="obj">Object that should be converted</param>
        /// <param name="useInvariantCulture">Use InvariantCulture info if true</param>
        /// <returns></returns>
        public static DateTime? ToDate(Object obj, bool useInvariantCulture = false)
        {
            try
            {
                if (!IsNullValue(obj))
                {
                    CultureInfo culture = useInvariantCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
                    return Convert.ToDateTime(obj, culture);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Convert object to T if possisble. If not, returns failvalue
        /// </summary>
        /// <typeparam name="T">Convertion target datatype. Supported types: int, char, decimal, double, float, byte, long, short</typeparam>
        /// <param name="obj">The object to convert</param>
        /// <param name="failValue">Value tho return if conversion fails</param>
        /// <returns>The converted object or the failvalue</returns>
        public static T SafeConvert<T>(Object obj, T failValue)
        {
            try
            {
                if (!IsNullValue(obj))
                    return (T)Convert.ChangeType(obj, typeof(T));
            }
            catch (Exception) { }
            return failValue;
        }

        /// <summary>
        /// Convert object to T if possisble.
        /// </summary>
        /// <typeparam name="T">Convertion target datatype. Supported types: int, char, decimal, double, float, byte, long, short</typeparam>
        /// <param name="obj">The object to convert</param>
        /// <param name="value">The converted object. If conversion fails, failvalue is used instead</param>
        /// <param name="failValue">Value tho return if conversion fails</param>
        /// <returns>True if convertion succeeded, false if not and the failvalue is used instead</returns>
        public static bool SafeConvert<T>(Object obj, out T value, T failValue)
        {
            // value holds failValue on every path that returns false.
            value = failValue;
            try
            {
                if (!IsNullValue(obj))
                {
                    value = (T)Convert.ChangeType(obj, typeof(T));
                    return true;
                }

            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Determines whether the input object is equal to either 
        /// null or DBNull.Value or if the string representation of 
        /// the input object is null or whitespace. Useful to determine
        /// if an object is "empty"
        /// </summary>
        /// <param name="obj">The object to check</param>
        /// <returns>True if one of the above. Else false</returns>
        private static bool IsNullValue(Object obj)
        {
            if (obj == null)
                return true;
            if (obj == DBNull.Value)
                return true;
            // Any object whose ToString is null, empty or whitespace counts as empty, so a string
            // of spaces is treated like null.
            if (String.IsNullOrWhiteSpace(obj.ToString()))
                return true;
            return false;
        }

        /// <summary>
        /// Convert an object to decimal, intended for string objects inhereted from a Database, 
        /// but that indeed contains a valid decimal using comma as decimal divider.
        /// 
        /// This should not be neccessary - UNIlab have a json parser - but to be safe rather than sorry this has been implemented. 
        /// </summary>
        /// <param name="obj">Object to convert</param>
        /// <param name="onFail">Value to set if the object cannot be converted</param>
        /// <param name="decimals">Number of decimals</param>
        /// <param name="rounding">How to handle the rounding</param>
        /// <returns>Converted number, or onfail if this fails</returns>
        public static Decimal ToDecimal(Object obj, Int16 onFail, Int32 decimals, MidpointRounding rounding)
        {
            // onFail is an Int16, so the fallback is always a whole number between -32768 and
            // 32767.
            Decimal retDec = (Decimal)onFail;
            try
            {
                // Dots become commas before parsing with a Norwegian culture, whatever the current
                // one, so "2.45" reads as 2,45 where the comma is the decimal separator. With
                // decimals 1 that rounds to 2.5 under AwayFromZero and 2.4 under ToEven. An empty
                // obj returns onFail unrounded.
                Decimal parsedDec;
                if (!IsNullValue(obj) && Decimal.TryParse(PelbenorExtensions.SafeToString(obj).Replace('.', ','), NumberStyles.Number, CultureInfo.GetCultureInfo("nb-NO"), out parsedDec))
                    retDec = Math.Round(parsedDec, decimals, rounding);
            }
            catch (Exception) { }
            return retDec;
        }

        /// <summary>
        /// Convert object to decimal
        /// </summary>
        /// <param name="obj">Object to convert</param>
        /// <param name="onFail">If conversion fails, this value is returned instead</param>
        /// <param name="useInvariantCulture">Use InvariantCulture info if true</param>
        /// <returns>Convert object if possible. Else onfail</returns>
        public static Decimal ToDecimal(Object obj, Int16 onFail = 0, bool useInvariantCulture = false)
        {
            try
            {
                if (!IsNullValue(obj))
                {
                    CultureInfo culture = useInvariantCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
                    // With invariant culture "1,5" converts to 15, because the comma is read as a
                    // thousands separator; under a comma-decimal culture it is 1.5.
                    return Convert.ToDecimal(obj, culture);
                }
            }
            catch (Exception) { }
            return (Decimal)onFail;
        }

        /// <summary>
        /// Convert an integer object to short
        /// Intended for use with pelbenorLab3 1 => true, 0 => false
        /// </summary>
        /// <param name="integer">Integer to convert to boolean</param>
        /// <param name="onFail">If conversion fails, this value is returned instead</param>
        /// <returns></returns>
        public static Int16 ToShort(Int32 integer, Int16 onFail = 0)
        {
            try
            {
                // Values outside -32768..32767 overflow and return onFail; 40000 does.
                return Convert.ToInt16(integer);
            }
            catch (Exception) { }
            return onFail;
        }

        /// <summary>
        /// Convert object to short
        /// </summary>
        /// <param name="convertMe">Object to convert</param>
        /// <param name="onFail">If conversion fails, this value is returned instead</param>
        /// <returns></returns>
        public static Int16 ToShort(Object convertMe, Int16 onFail = 0)
        {
            try
            {
                if (!IsNullValue(convertMe))
                    return Convert.ToInt16(convertMe);
            }
            catch (Exception) { }
            return onFail;
        }

        /// <summary>
        /// Check if an object is "date" by the string rules provided by the framework
        /// </summary>
        /// <param name="text">Object to check</param>
        /// <param name="SQLSmallDateTimeLimit">Unused. Indended to limit big dates to a number of days since 01 jan 1900</param>
        /// <param name="useInvariantCulture">Use InvariantCulture info if true</param>
        /// <returns>True if object is a date, else false</returns>
        public static bool IsDateTime(String text, bool SQLSmallDateTimeLimit = false, bool useInvariantCulture = false)
        {
            try
            {
                CultureInfo culture = useInvariantCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
                // Only success under the chosen culture is reported, so day-first text may pass
                // under one culture and fail under another.
                Convert.ToDateTime(text, culture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Check if the input object can be converted to an integer (NOT int!)
        /// </summary>
        /// <param name="obj">Object to check</param>
        /// <param name="objAsInteger">Input (obj) converted to a 32-bit integer</param>
        /// <returns>True if object can be converted to a 32 bit number, else false</returns>
        public static bool IsInteger(Object obj, out int objAsInteger)
        {
            objAsInteger = 0;

            try
            {
                if (!IsNullValue(obj))
                {
                    // Convert.ToInt32 rounds a floating value to the nearest even integer, so 2.5
                    // gives 2 and true. The text "2.5" throws and gives false, as does any value
                    // outside the Int32 range.
                    objAsInteger = Convert.ToInt32(obj);
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Overloadable version of IsInteger
        /// </summary>
        public static bool IsInteger(Object checkMe)
        {
            int discard = 0;
            return IsInteger(checkMe, out discard);
        }

        /// <summary>
        /// Check if a text is a number
        /// </summary>
        /// <param name="text">Input to be checked</param>
        /// <param name="useInvariantCulture">Use InvariantCulture info if true</param>
        /// <returns>True if text is a number, else false</returns>
        public static bool IsNumber(Object possibleNumber, bool useInvariantCulture = false)
        {
            Double retval;
            return IsNumber(possibleNumber, out retval, useInvariantCulture);
        }

        /// <summary>
        /// Check if a text is a number
        /// </summary>
        /// <param name="textAsNumber">out variable containing the text converted to a number (double)</param>
        /// <param name="text">Input to be checked</param>
        /// <param name="useInvariantCulture">Use InvariantCulture info if true</param>
        /// <returns>True if text is a number, else false</returns>
        public static bool IsNumber(Object possibleNumber, out double textAsNumber, bool useInvariantCulture = false)
        {
            textAsNumber = 0d;
            try
            {
                if (!IsNullValue(possibleNumber))
                {
                    CultureInfo culture = useInvariantCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
                    // The same culture rule applies: with invariant culture "1,5" gives 15. Blank
                    // input is rejected before conversion.
                    textAsNumber = Convert.ToDouble(possibleNumber, culture);
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Convert Object to int64 if possible
        /// </summary>
        /// <param name="convertMe">Object to convert</param>
        /// <param name="onFail">Value to return if conversion fails</param>
        /// <returns></returns>
        public static long ToInt64(String convertMe, long onFail = 0L)
        {
            try
            {
                // A string must hold a whole number; "12.0" gives onFail.
                if (!IsNullValue(convertMe))
                    return Convert.ToInt64(convertMe);
            }
            catch (Exception) { }
            return onFail;
        }

        /// <summary>
        /// Convert Object to int if possible
        /// </summary>
        /// <param name="convertMe">Object to convert</param>
        /// <param name="onFail">Value to return if conversion fails</param>
        /// <returns></returns>
        public static Int32 ToInt(Object convertMe, Int32 onFail = 0)
        {
            try
            {
                if (!IsNullValue(convertMe))
                    return Convert.ToInt32(convertMe);
            }
            catch (Exception) { }
            return onFail;
        }

        /// <summary>
        /// Convert Object to double if possible
        /// </summary>
        /// <param name="convertMe">Object to convert</param>
        /// <param name="onFail">Value to return if conversion fails</param>
        /// <param name="useInvariantCulture">Use InvariantCulture info if true</param>
        /// <returns></returns>
        public static Double ToDouble(Object convertMe, Double onFail = 0, bool useInvariantCulture = false)
        {
            try
            {
                if (!IsNullValue(convertMe))
                {
                    CultureInfo culture = useInvariantCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
                    return Convert.ToDouble(convertMe, culture);
                }
            }
            catch (Exception) { }
            return onFail;
        }

        /// <summary>
        /// Returns the object's given string 
        /// representation, or an empty string.
        /// </summary>
        /// <param name="obj">The object to convert</param>
        /// <param name="defaultValue">Value to return in case of exception</param>
        /// <returns>String. Or empty string</returns>
        public static String SafeToString(Object obj, String onFail = "")
        {
            try
            {
                if (obj == null)
                    return onFail;
                // A ToString override that throws also gives onFail.
                return obj.ToString();
            }
            catch (Exception)
            {
                return onFail;
            }
        }

    }

}
