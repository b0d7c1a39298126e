/*
 * Turns a free-text licence period comment into a start date, an end date and a length counted as
 * whole calendar months plus leftover days. SafeCreateFromComment takes every run of digits from
 * the text and expects exactly six numbers: day, month and year of the start, then day, month and
 * year of the end. From those dates it works out the month and day counts. ToString shows those
 * counts with the unit words måned/måneder and dag/dager, followed by the two dates. Input it
 * can't read, impossible dates, or a period that crosses a year give null instead of an exception.
 */
using Pelbenor.Common.HelpLib;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelbenor.Platform.NorraVia
{
    public class LicencePeriodInfo
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        /// <summary>
        /// Number of whole calendar months in the period; SafeCreateFromComment excludes a partial
        /// first or last month from this count.
        /// </summary>
        public int MonthCount { get; set; }
        /// <summary>
        /// Days from partial months: the remainder of a partial first month plus the days of a
        /// partial last month, or the whole span when start and end fall in the same month.
        /// </summary>
        public int DayCount { get; set; }

        public LicencePeriodInfo(DateTime fromDate, DateTime toDate, int monthCount, int dayCount)
        {
            this.FromDate = fromDate;
            this.ToDate = toDate;

            this.MonthCount = monthCount;
            this.DayCount = dayCount;
        }

        public override string ToString()
        {
            // A zero count is left out, and " og " is added only when both counts are positive.
            // For example, 2 months and 1 day gives "2 måneder og 1 dag (d1-d2)", with the dates
            // in the current culture's short format. With both counts zero, only " (d1-d2)"
            // remains, including the leading space.
            string str = "";
            if (MonthCount > 0)
            {
                if (MonthCount > 1)
                {
                    str = string.Format("{0} måneder", MonthCount);
                }
                else
                {
                    str = string.Format("{0} måned", MonthCount);
                }
            }
            if (DayCount > 0)
            {
                if (MonthCount > 0)
                {
                    str += " og ";
                }
                if (DayCount > 1)
                {
                    str += string.Format("{0} dager", DayCount);
                }
                else
                {
                    str += string.Format("{0} dag", DayCount);
                }
            }
            str += " (" + FromDate.ToShortDateString() + "-" + ToDate.ToShortDateString() + ")";

            return str;
        }

        public static LicencePeriodInfo SafeCreateFromComment(string periodComment)
        {
            try
            {

                // Requiring at least one digit also makes sure the scan for the first digit below
                // stops inside the array.
                if (string.IsNullOrWhiteSpace(periodComment) || !periodComment.Any(c => char.IsDigit(c)))
                {
                    //We can not interpret any contents of this.
                    return null;
                }

                var chars = periodComment.ToCharArray();
                int charIndex = 0;
                // Numbers in the order they appear in the text; for example,
                // "01.03.2023-31.05.2023" gives 1, 3, 2023, 31, 5, 2023.
                List<int> timePeriodParts = new List<int>();
                string tmp = "";

                //Djusting past non-digit charakters until first digit
                while (!char.IsDigit(chars[charIndex]))
                {
                    charIndex++;
                }
                //Aggregate all digits into strings and convert to int.
                while (charIndex < chars.Length)
                {
                    // Each unbroken run of digits becomes one number. A non-digit closes the run,
                    // and further non-digits are skipped because tmp is then empty.
                    if (char.IsDigit(chars[charIndex]))
                    {
                        tmp += chars[charIndex];
                    }
                    else if (!string.IsNullOrEmpty(tmp))
                    {
                        //collect into list
                        timePeriodParts.Add(PELBENORConvert.ToInt(tmp, 0));
                        tmp = "";
                    }
                    charIndex++;
                }
                // Adds the last run when the text ends in a digit; without this step the end year
                // would be lost.
                if (!string.IsNullOrEmpty(tmp))
                {
                    timePeriodParts.Add(PELBENORConvert.ToInt(tmp, 0));
                }

                // Anything other than six numbers is rejected, for example a comment that also
                // contains times or a single date.
                if (timePeriodParts.Count != 6)
                {
                    return null;
                }
                // The numbers are read day-first. An impossible date such as 31.02 makes the
                // DateTime constructor throw, and the catch below turns that into null.
                var fromDate = new DateTime(timePeriodParts[2], timePeriodParts[1], timePeriodParts[0]);
                // A period counts as "missing" days at the start if it doesn't begin on the 1st,
                // and at the end if it doesn't finish on the last day of its month (DaysInMonth
                // handles leap years).
                var fromDayMissing = fromDate.Day != 1;
                var toDate = new DateTime(timePeriodParts[5], timePeriodParts[4], timePeriodParts[3]);
                var toDayMissing = toDate.Day != DateTime.DaysInMonth(toDate.Year, toDate.Month);
                // The month arithmetic below uses only month numbers, so a period that spans two
                // years is rejected.
                if (fromDate.Year != toDate.Year)
                {
                    return null;
                }

                int daycount = 0;
                // The count includes both ends: March to May gives 5 - 3 + 1 = 3.
                int monthcount = toDate.Month - fromDate.Month + 1;
                // For example, 01.03.2023-31.05.2023 gives 3 months and 0 days.
                if (!fromDayMissing && !toDayMissing)
                {
                    //Simpel måned forløb hele
                    return new LicencePeriodInfo(fromDate, toDate, monthcount, daycount);
                }
                //Special, same-month, can only happen here
                if (toDate.Date.Month == fromDate.Date.Month)
                {
                    // Within a single month the span is counted only in days: 05.03-20.03 gives 0
                    // months and 20 - 5 + 1 = 16 days.
                    monthcount = 0;
                    daycount += toDate.Day - fromDate.Day + 1;
                    return new LicencePeriodInfo(fromDate, toDate, monthcount, daycount);
                }

                //Special first month
                if (fromDayMissing)
                {
                    // The partial first month leaves the month count, and its remaining days are
                    // added, counting the start day. For example, 15.03.2023-31.05.2023 gives 3 -
                    // 1 = 2 months and 31 - 15 + 1 = 17 days.
                    monthcount--;
                    daycount += DateTime.DaysInMonth(fromDate.Year, fromDate.Month) - fromDate.Day + 1;
                }
                //Special last month
                if (toDayMissing)
                {
                    // The partial last month leaves the month count, and its days up to the end
                    // day are added. For example, 01.03-10.05 gives 2 months and 10 days.
                    monthcount--;
                    daycount += toDate.Day;
                }
                return new LicencePeriodInfo(fromDate, toDate, monthcount, daycount);
            }
            catch(Exception)
            {
                // Any exception, including a bad date, falls through to the null return, so
                // callers receive null instead of an exception.
                ;
            }
            return null;
        }
    }
}
