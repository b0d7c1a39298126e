/*
 * Extension that strips every non-digit character, so "12-34 AB" becomes "1234".
 */
using System;

namespace Pelbenor.Platform.Sales
{
    internal static class SalesUtils
    {
        public static string OnlyNumbers(this string value)
        {
            // Null or blank input yields null, but "abc" yields "".
            if (string.IsNullOrWhiteSpace(value))
                return null;

            System.Text.RegularExpressions.Regex _nonNumeric = new System.Text.RegularExpressions.Regex(@"[^\d]");
            return _nonNumeric.Replace(value, "");
        }
    }
}
