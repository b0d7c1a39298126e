/*
 * Decides whether a proposed next number for a named series is acceptable. Each of the three
 * registered rules queries the largest number already in use and accepts only values above it. The
 * rule table is static, built on first use and shared by every instance. A series without a rule
 * is always reported as valid. GetCurrentMax reuses a rule only for the maximum it reports, and it
 * throws for series without a rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenor.Mapping;
using Pelbenor.Common.HelpLib;
using Pelbenor.BizFactory;

namespace Pelbenor.NumberSeries
{
    /// <summary>
    /// A rule returns whether nextID is acceptable. It also reports the largest number in use and a
    /// message that is set on rejection.
    /// </summary>
    public delegate bool ValidationDelegate(int nextID, out int currentMax, out string validationMsg);
    public class SeriesValidationException : Exception
    {
        public SeriesValidationException(string message) : base(message) { }
    }

    /// <summary>
    /// This class is used to check if it is valid to change the NextNumber on a numberseries
    /// All validation rules should be found here.
    /// </summary>
    public class SeriesValiation
    {
        /// <summary>
        /// Keys must match series names exactly, because the default string comparer is
        /// case-sensitive.
        /// </summary>
        static Dictionary<string, ValidationDelegate> _allRules;

        public bool IsValid(string serieName, int nextID, out string validationMsg)
        {
            p_CheckRulesList();
            validationMsg = "";
            bool valid = true;
            // Without a rule, the result is true and the message stays empty.
            if (_allRules.ContainsKey(serieName))
            {
                int currentMax;
                valid = _allRules[serieName].Invoke(nextID, out currentMax, out validationMsg);
            }
            return valid;
        }

        public bool IsValid(string serieName, int nextID, out int currentMax, out string validationMsg)
        {
            p_CheckRulesList();
            validationMsg = "";
            // The value -1 is what callers see when the series has no rule.
            currentMax = -1;
            bool valid = true;
            if (_allRules.ContainsKey(serieName))
            {
                valid = _allRules[serieName].Invoke(nextID, out currentMax, out validationMsg);                
            }
            return valid;
        }

        public int GetCurrentMax(string serieName)
        {
            p_CheckRulesList();
            int currentMax = -1;
            if (_allRules.ContainsKey(serieName))
            {
                string validationMsg;
                // The 1 only makes the rule run its query. The true or false result and the
                // message are discarded, and only the maximum is kept.
                _allRules[serieName].Invoke(1, out currentMax, out validationMsg);
                return currentMax;
            }
            throw new Exception("No maxvalue could be retrieved for serie " + serieName + ". Implementation missing");            
        }

        private void p_CheckRulesList()
        {
            // Filled on the first call to any public method. Every later call reuses the same
            // entries.
            if (_allRules == null)
            {
                _allRules = new Dictionary<string, ValidationDelegate>();
                _allRules.Add("PostPostRef", IsPPRefValid);
                _allRules.Add("PlukkID", IsPickIDValid);
                _allRules.Add("BIZTRAFFIC_WORKSESSION", IsCommitSessionIDValid);
            }
        }

        private bool IsPPRefValid(int nextPPRef, out int currentMax, out string valdationMsg)
        {
            valdationMsg = null;
            // Only PPRef values below 2000000000 count toward the maximum.
            currentMax = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>("SELECT MAX(PPRef) from c..PostPost WITH(NOLOCK) where PPRef < 2000000000 ", 0);
            // The next number must be strictly greater than the maximum. With a maximum of 500, a
            // next value of 500 is rejected and 501 is accepted.
            if (currentMax >= nextPPRef)
            {
                valdationMsg = string.Format("Kan ikke sette {0} som neste PostPostReferanse. Neste nummer må være høyere enn {1}", nextPPRef, currentMax);
                return false;
            }
            return true;
        }

        private bool IsPickIDValid(int nextPickID, out int currentMax, out string valdationMsg)
        {
            valdationMsg = null;
            // The outer MAX takes the largest of five per-table maxima. Four subqueries ignore
            // values at or above 1999999999, but the VARELNINNKJOP subquery has no such limit.
            string sql = @"Select Max(q.maxPickID) as maxPickID from
                            (
	                            SELECT Max(PickID) as maxPickID from c..Leveringslinje WITH(NOLOCK) where pickID < 1999999999  
	                            UNION ALL          
	                            SELECT Max(plukkid) as maxPickID from c..VareReservasjon WITH(NOLOCK) where plukkid < 1999999999  
	                            UNION ALL
	                            SELECT Max(plukkid) as maxPickID from c..VARELNFAKT WITH(NOLOCK) where plukkid < 1999999999  
	                            UNION ALL
	                            SELECT Max(plukkid) as maxPickID from c..VARELNORDRE WITH(NOLOCK) where plukkid < 1999999999  
	                            UNION ALL
	                            SELECT Max(plukkid) as maxPickID from c..VARELNINNKJOP WITH(NOLOCK)
                            )q";

            currentMax = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>(sql, 0);
            if (currentMax >= nextPickID)
            {
                valdationMsg = string.Format("Kan ikke sette {0} som neste PlukkID. Neste nummer må være høyere enn {1}", nextPickID, currentMax );
                return false;
            }            
            return true;
        }

        private bool IsCommitSessionIDValid(int nextSessionId, out int currentMax, out string valdationMsg)
        {
            valdationMsg = null;
            currentMax = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>("Select MAX(CommitSessionID) from c..External_InvoiceChangesLog WITH (NOLOCK) where CommitSessionID < 2000000000", 0);
            // The same strict rule, written the other way round: a next value equal to the maximum
            // is rejected.
            if (nextSessionId <= currentMax)
            {
                valdationMsg = string.Format("Kan ikke sette {0} som neste sesjonsID. Neste nummer må være høyere enn {1}", nextSessionId, currentMax);
                return false;
            }
            return true;
        }
    }
}
