/*
 * Holds an accrual amount with its balance and result account IDs, a status, and a list of
 * AccrualPeriod rows that point back to it; Periods is null until assigned.
 */
using System.Collections.Generic;

namespace Pelbenor.Platform.Accounting.Models
{
    public class Accrual
    {
        public decimal AccrualAmount { get; set; }
        public int AccrualJournalEntryMode { get; set; }
        public int BalanceAccountID { get; set; }
        public int ID { get; set; }
        public JournalEntryLineDraft JournalEntryLineDraft { get; set; }
        public int JournalEntryLineDraftID { get; set; }
        public List<AccrualPeriod> Periods { get; set; }
        public int ResultAccountID { get; set; }
        public int StatusCode { get; set; }
    }
}
