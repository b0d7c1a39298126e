/*
 * Plain data holder for a journal entry: numbering fields, financial year, external reference
 * data, an accrual, and two separate line lists, one of JournalEntryLine and one of
 * JournalEntryLineDraft. It has no logic, so keeping ID fields in step with their object
 * properties, such as JournalEntryAccrualID and JournalEntryAccrual, is left to the code that
 * fills it.
 */
using System.Collections.Generic;

namespace Pelbenor.Platform.Accounting.Models
{
    public class JournalEntry
    {
        public string Description { get; set; }
        public List<JournalEntryLineDraft> DraftLines { get; set; }
        public string ExternalReference { get; set; }
        public string ExternalSource { get; set; }
        public int FinancialYearID { get; set; }
        public int ID { get; set; }
        public bool IsExternal { get; set; }
        public Accrual JournalEntryAccrual { get; set; }
        public int JournalEntryAccrualID { get; set; }
        public string JournalEntryDraftGroup { get; set; }
        public string JournalEntryNumber { get; set; }
        public int JournalEntryNumberNumeric { get; set; }
        public List<JournalEntryLine> Lines { get; set; }
        public int NumberSeriesID { get; set; }
        public int NumberSeriesTaskID { get; set; }
        public int StatusCode { get; set; }
    }
}
