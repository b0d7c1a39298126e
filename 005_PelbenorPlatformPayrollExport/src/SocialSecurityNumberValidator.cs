/*
 * Checks an eleven-digit identity number against two mod-11 check digits, and derives a sex code
 * and a birth date from a valid one. IsValid runs the length and digit checks before
 * isCheckDigitsCorrect, whose per-character int.Parse depends on them. GetSexCode and GetBirthDate
 * both call IsValid first and return a fallback for invalid input. The birth year joins the
 * two-digit year to a century that calculateCentury picks from the three individual digits.
 */
using System;
using System.Linq;

namespace Pelbenor.Platform.PayrollExport
{
	public static class SocialSecurityNumberValidator
	{
		/// <summary>
		/// Applied to digits one to ten, where the tenth is the first check digit with weight 1, so
		/// a valid number makes this weighted sum a multiple of 11. The next array does the same
		/// over all eleven digits.
		/// </summary>
		private static readonly int[] multiplierOne = { 3, 7, 6, 1, 8, 9, 4, 5, 2, 1 };
		private static readonly int[] multiplierTwo = { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2, 1 };

		public static bool IsValid(string socialSecurityNumber)
		{
			if (string.IsNullOrEmpty(socialSecurityNumber) || socialSecurityNumber.Trim().Length != 11)
			{
				return false;
			}

			long i;
			// Guards the digit-by-digit int.Parse in isCheckDigitsCorrect against non-numeric
			// characters; the first eleven characters must be plain digits, since TryParse
			// alone accepts a leading sign or blank.
			if (!long.TryParse(socialSecurityNumber, out i) || !socialSecurityNumber.Take(11).All(c => c >= '0' && c <= '9'))
			{
				return false;
			}


			var checkDigitsCorrect = isCheckDigitsCorrect(socialSecurityNumber);

			return checkDigitsCorrect;
		}

		public static string GetSexCode(string socialSecurityNumber)
		{
			if(!IsValid(socialSecurityNumber))
			{
				return "0";
			}
			else
			{
				// Index 8 is the ninth digit, the last of the individual digits: an odd digit
				// there, such as 3, gives "2" and an even one gives "1".
				if(int.Parse(socialSecurityNumber.Substring(8, 1)) % 2 != 0)
				{
					return "2";
				}
				else
				{
					return "1";
				}
			}
		}

        public static DateTime GetBirthDate(string socialSecurityNumber)
        {
            if (!IsValid(socialSecurityNumber))
            {
                return DateTime.MinValue;
            }
            else
            {
                int combinedDay;
                if (int.TryParse(socialSecurityNumber.Substring(0, 2), out combinedDay) == false)
                {
                    return DateTime.MinValue;
                }

                int combinedMonth;
                if (int.TryParse(socialSecurityNumber.Substring(2, 2), out combinedMonth) == false)
                {
                    return DateTime.MinValue;
                }


                int combinedYear;
                if (int.TryParse(socialSecurityNumber.Substring(4, 2), out combinedYear) == false)
                {
                    return DateTime.MinValue;
                }

                int individualDigits;
                if (int.TryParse(socialSecurityNumber.Substring(6, 3), out individualDigits) == false)
                {
                    return DateTime.MinValue;
                }

                // calculateCentury returns 0 when no rule fits, which leaves a year such as 45
                // that the range check below rejects.
                combinedYear += calculateCentury(combinedYear, individualDigits);

                DateTime calculatedDate;

                // TryParseExact fails on impossible dates, such as day 31 in month 02 or a month
                // above 12, and the method then returns MinValue.
                if (DateTime.TryParseExact(combinedDay.ToString("00") + combinedMonth.ToString("00") + combinedYear.ToString("0000"),"ddMMyyyy", new System.Globalization.CultureInfo("nb-NO"), System.Globalization.DateTimeStyles.None, out calculatedDate))
                {

                    if (1854 <= calculatedDate.Year && calculatedDate.Year <= 2039)
                    {
                        return calculatedDate;
                    }
                }

                return DateTime.MinValue;
            }
        }




        private static bool isCheckDigitsCorrect(string socialSecurityNumber)
		{
			var digitArray = socialSecurityNumber.Substring(0, 10).Select(x => int.Parse(x.ToString())).ToArray();
			int sum1 = 0;
			for (var x = 0; x < digitArray.Length; x++)
			{
				sum1 += digitArray[x] * multiplierOne[x];
			}

			if ((sum1 % 11) != 0)
			{
				return false;
			}

			var digitArray2 = socialSecurityNumber.Substring(0, 11).Select(x => int.Parse(x.ToString())).ToArray();
			int sum2 = 0;
			for (var x = 0; x < digitArray2.Length; x++)
			{
				sum2 += digitArray2[x] * multiplierTwo[x];
			}

			if ((sum2 % 11) != 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Example: individual digits 512 give 2000 with year 05 and 1800 with year 60, while 950
		/// with year 60 gives 1900. 600 with year 45 matches no rule and gives 0.
		/// </summary>
		private static int calculateCentury(int year, int individualDigits)
		{
			if( 0 <= individualDigits && individualDigits <= 499)
            {
				return 1900;
			}
			else if(500 <= individualDigits && individualDigits <= 749 && 54 <= year && year <= 99)
            {
				return 1800;
			}
			else if(500 <= individualDigits && individualDigits <= 999 && 0 <= year && year <= 39)
			{
				return 2000;
			}
			else if(900 <= individualDigits && individualDigits <= 999 && 40 <= year && year <= 99)
			{
				return 1900;
			}
			return 0;
		}
	}
}
