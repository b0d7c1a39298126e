/*
 * Holds a licence period as whole months plus leftover days between two dates, and builds one from
 * a free-text comment that contains two dates. SafeCreateFromComment collects the digit runs as
 * day, month and year of the start and then of the end, then counts inclusive calendar months.
 * Partial first or last months are turned into days. It returns null whenever the text cannot be
 * read as such a period. ToString renders the counts in Norwegian, followed by the date range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform.Sales
{
    internal class LicencePeriodInfo
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int MonthCount { get; set; }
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
            string retval = "";
            if (this.MonthCount > 0)
            {
                // Exactly one month takes the singular form; a zero count adds no month text at
                // all.
                retval = this.MonthCount <= 1 ? string.Format("{0} måned", this.MonthCount) : string.Format("{0} måneder", this.MonthCount);
            }

            if (this.DayCount > 0)
            {
                if (this.MonthCount > 0)
                {
                    retval += " og ";
                }

                retval += this.DayCount <= 1 ? string.Format("{0} dag", this.DayCount) : string.Format("{0} dager", this.DayCount);
            }

            // The date range is always appended, even when both counts are zero.
            retval = retval + " (" + this.FromDate.ToShortDateString() + "-" + this.ToDate.ToShortDateString() + ")";
            return retval;
        }

        public static LicencePeriodInfo SafeCreateFromComment(string periodComment)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(periodComment) || !periodComment.Any(c => char.IsDigit(c)))
                {
                    return null;
                }

                char[] periodCommentChars = periodComment.ToCharArray();
                int i = 0;
                List<int> numbersList = new List<int>();

                string currentStringNumber = "";
                // Skips leading non-digits; this cannot run past the end because the check above
                // ensures at least one digit exists.
                while (!char.IsDigit(periodCommentChars[i]))
                {
                    ++i;
                }

                for (; i < periodCommentChars.Length; ++i)
                {
                    if (char.IsDigit(periodCommentChars[i]))
                    {
                        currentStringNumber += periodCommentChars[i].ToString();
                    }
                    else
                    {
                        // Every non-digit ends the current run and adds an entry, so adjacent
                        // separators also add an entry for the empty run and change the count
                        // checked below.
                        numbersList.Add(PELBENORConvert.ToInt(currentStringNumber, 0));
                        currentStringNumber = "";
                    }
                }

                if (!string.IsNullOrEmpty(currentStringNumber))
                {
                    numbersList.Add(PELBENORConvert.ToInt(currentStringNumber, 0));
                }

                // Expects day, month, year of the start, then of the end, as in
                // "15.1.2023-31.3.2023".
                if (numbersList.Count != 6)
                {
                    return null;
                }

                DateTime from = new DateTime(numbersList[2], numbersList[1], numbersList[0]);
                bool isNotFullFromMonth = from.Day != 1;

                DateTime to = new DateTime(numbersList[5], numbersList[4], numbersList[3]);
                bool isNotFullToMonth = to.Day != DateTime.DaysInMonth(to.Year, to.Month);

                // Periods crossing a year boundary are rejected.
                if (from.Year != to.Year)
                {
                    return null;
                }

                int dayCount = 0;
                // Inclusive count, so 15.1 to 31.3 gives 3 before partial months are removed.
                int monthCount = (to.Month - from.Month) + 1;

                if (!isNotFullFromMonth && !isNotFullToMonth)
                {
                    return new LicencePeriodInfo(from, to, monthCount, dayCount);
                }

                if (to.Date.Month == from.Date.Month)
                {
                    monthCount = 0;
                    // Within one month only days count: the 3rd to the 10th gives 8.
                    dayCount += (to.Day - from.Day) + 1;

                    return new LicencePeriodInfo(from, to, monthCount, dayCount);
                }

                if (isNotFullFromMonth)
                {
                    --monthCount;
                    // For 15.1 to 31.3, this leaves 2 months and adds 31-15+1 = 17 days.
                    dayCount += DateTime.DaysInMonth(from.Year, from.Month) - from.Day + 1;
                }

                if (isNotFullToMonth)
                {
                    --monthCount;
                    dayCount += to.Day;
                }

                return new LicencePeriodInfo(from, to, monthCount, dayCount);
            }
            catch (Exception)
            {
            }

            // Reached when the DateTime constructor rejects a value such as month 13.
            return null;
        }
    }
}
