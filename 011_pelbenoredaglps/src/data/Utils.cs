using pelbenor.edag.lps;

namespace pelbenor.edag.data
{
    /// <summary>The company's organisation numbers and the last message prefix used.</summary>
    public static class Utils
    {
        /// <summary>The prefix of the last message built, so the next one goes on with it.</summary>
        public static string GetLastPrefix() => Db.Value("SELECT TOP 1 Prefix FROM c..EDAG_Message ORDER BY ID DESC").ts();

        /// <summary>The company's (legal entity's) number from its VAT number (y..Bedrift.MVANr); bOnlyNumbers drops "NO", "MVA" and spaces.</summary>
        public static string getMVAnumber(bool bOnlyNumbers)
        {
            string mva = Db.Value("SELECT TOP 1 MVANr FROM y..Bedrift").ts();
            return bOnlyNumbers ? mva.OnlyNumbers() : mva;
        }

        /// <summary>The number the A-melding is reported under (y..LN_System.ReportingOrgNo), the company's own when none is set.</summary>
        public static string getReportingMVAnumber(bool bOnlyNumbers)
        {
            string org = Db.Value("SELECT TOP 1 ReportingOrgNo FROM y..LN_System").ts();
            return org.Trim().Length == 0 ? getMVAnumber(bOnlyNumbers) : bOnlyNumbers ? org.OnlyNumbers() : org;
        }
    }

    /// <summary>
    /// AGA rounding: batches of earlier periods may hold rounded AGA (y..LN_TransBatch.AgaRounded) while the
    /// company has chosen not to round (y..LN_System.AgaNoRounding); resetting clears the rounding so a rebuild
    /// computes AGA unrounded.
    /// </summary>
    public static class AGASupport
    {
        public static bool HasNonAvrundingSet()
            => Db.Value("SELECT TOP 1 AgaNoRounding FROM y..LN_System").GetSafeInt() != 0
                && Db.Value("SELECT COUNT(*) FROM y..LN_TransBatch WHERE ISNULL(AgaRounded,0) <> 0").GetSafeInt() > 0;

        public static void ResetAvrunding() => Db.Execute("UPDATE y..LN_TransBatch SET AgaRounded = 0 WHERE ISNULL(AgaRounded,0) <> 0");
    }
}
