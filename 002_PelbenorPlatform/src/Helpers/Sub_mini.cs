/*
 * Parsing helpers that return zero instead of failing on unparsable strings.
 */
using System;

namespace Pelbenor.Platform.Helpers
{
	public class Sub_mini
	{
		public Sub_mini()
		{
		}

		public static string ArrayToCText(Array thisArray)
		{
			return "";
		}

		/// <summary>
		/// TryParse leaves 0 in the out value on failure, so "abc" or null gives 0m.
		/// </summary>
		public decimal SFDecimal(string val)
		{
			decimal returnValue = 0m;
			try
			{
				decimal.TryParse(val, out returnValue);
				return returnValue;
			}
			catch
			{
				return 0m;
			}
		}

		public int SFInt(string val)
		{
			int returnValue = 0;
			try
			{
				int.TryParse(val, out returnValue);
				return returnValue;
			}
			catch
			{
				return 0;
			}
		}
	}
}
