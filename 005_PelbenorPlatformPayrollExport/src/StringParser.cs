/*
 * Parses text to int or decimal using TryParse under the current culture, and returns the caller's
 * default, zero unless one is given, for null or unparsable input.
 */
namespace Pelbenor.Platform.PayrollExport
{
	internal class StringParser
	{
		public static int ParseInt(string intString, int defaultValue = 0)
		{
			int value;
			if(int.TryParse(intString, out value))
			{
				return value;
			}

			return defaultValue;
		}

		public static decimal ParseDecimal(string decimalString, decimal defaultValue = 0)
		{
			decimal value;
			if (decimal.TryParse(decimalString, out value))
			{
				return value;
			}

			return defaultValue;
		}
	}
}
