/*
 * Holds the same kind of line data as JournalEntryLine: amounts, accounts, dates, VAT, payment and
 * document references, and links to an Accrual and a CostAllocation. It has no JournalEntry,
 * Account, SubAccount or VatType navigations, no reference-post links, no RestAmount fields, no
 * OriginalJournalEntryPost and no VatReportID, so those JournalEntryLine values have no place
 * here.
 */
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Accounting.Models
{
    public class JournalEntryLineDraft
    {
        public int AccountID { get; set; }
        public Accrual Accrual { get; set; }
        public int AccrualID { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountCurrency { get; set; }
        public int BatchNumber { get; set; }
        public CostAllocation CostAllocation { get; set; }
        public int CostAllocationID { get; set; }
        public int CurrencyCodeID { get; set; }
        public decimal CurrencyExchangeRate { get; set; }
        public int CustomerInvoiceID { get; set; }
        public int CustomerOrderID { get; set; }
        public string Description { get; set; }
        public LinkedDimensions Dimensions { get; set; }
        public int DimensionsID { get; set; }
        /// <summary>
        /// System.Nullable&lt;System.DateTime&gt; is the same type as the DateTime? used in
        /// JournalEntryLine, so these dates carry over directly.
        /// </summary>
        public System.Nullable<System.DateTime> DueDate { get; set; }
        public System.Nullable<System.DateTime> FinancialDate { get; set; }
        public int ID { get; set; }
        public string InvoiceNumber { get; set; }
        public bool IsExternal { get; set; }
        public ItemSource ItemSource { get; set; }
        public int ItemSourceID { get; set; }
        /// <summary>
        /// JournalEntryID is only an int here, with no JournalEntry object to follow.
        /// </summary>
        public int JournalEntryID { get; set; }
        public string JournalEntryNumber { get; set; }
        public int JournalEntryNumberNumeric { get; set; }
        public int JournalEntryTypeID { get; set; }
        public string PaymentID { get; set; }
        public int PaymentInfoTypeID { get; set; }
        public int PaymentReferenceID { get; set; }
        public int PeriodID { get; set; }
        public int PostPostJournalEntryLineID { get; set; }
        public System.Nullable<System.DateTime> RegisteredDate { get; set; }
        public string Signature { get; set; }
        public int StatusCode { get; set; }
        public int SubAccountID { get; set; }
        public int SupplierInvoiceID { get; set; }
        public decimal TaxBasisAmount { get; set; }
        public decimal TaxBasisAmountCurrency { get; set; }
        public System.Nullable<System.DateTime> VatDate { get; set; }
        public decimal VatDeductionPercent { get; set; }
        public decimal VatPercent { get; set; }
        public int VatPeriodID { get; set; }
        public string VatPostKey { get; set; }
        public int VatTypeID { get; set; }
    }
}
