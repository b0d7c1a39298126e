/*
 * Holds one period's share of an Accrual, identified by AccountYear and PeriodNo, with its own
 * Amount, status and a link to a journal entry line draft.
 */
namespace Pelbenor.Platform.Accounting.Models
{
    public class AccrualPeriod
    {
        public int AccountYear { get; set; }
        public Accrual Accrual { get; set; }
        public int AccrualID { get; set; }
        public decimal Amount { get; set; }
        public int ID { get; set; }
        public int JournalEntryDraftLineID { get; set; }
        public JournalEntryLineDraft JournalEntryLineDraft { get; set; }
        public int PeriodNo { get; set; }
        public int StatusCode { get; set; }
    }
}
