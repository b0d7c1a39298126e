/*
 * Holds a journal entry line with amounts in base and foreign currency, accounts, dates, VAT data,
 * payment data and links to invoices, orders, accruals, cost allocations and a
 * JournalEntryLineDraft. Most relations appear twice, as an int ID and as a navigation object.
 * Several properties hold other JournalEntryLine objects, so lines can form a graph. The class
 * only stores values and performs no checks or calculations.
 */
using Newtonsoft.Json;
using System;
using Pelbenor.Platform.Accounting;
using Pelbenor.Platform.Accounting.Models;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Accounting.Models
{
    public class JournalEntryLine
    {
        /// <summary>
        /// Newtonsoft.Json skips this property when writing and reading JSON, so its value exists
        /// only on the in-memory object.
        /// </summary>
        [JsonIgnore]
        public int V3JournalEntryNumber { get; set; }
        public int ID { get; set; }
        public int AccountID { get; set; }
        /// <summary>
        /// Each navigation property, such as Accrual, sits beside its int ID. The two are set
        /// separately and nothing here keeps them consistent; an unset ID reads as 0.
        /// </summary>
        public Accrual Accrual { get; set; }
        public int AccrualID { get; set; }
        /// <summary>
        /// Amount, AmountCurrency and CurrencyExchangeRate are independent fields, and no code here
        /// computes one from the others.
        /// </summary>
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
        /// The dates are nullable, so an unset date stays null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public DateTime? FinancialDate { get; set; }
        public string InvoiceNumber { get; set; }
        public bool IsExternal { get; set; }
        public ItemSource ItemSource { get; set; }
        public int ItemSourceID { get; set; }
        public JournalEntry JournalEntry { get; set; }
        public int JournalEntryID { get; set; }
        public JournalEntryLineDraft JournalEntryLineDraft { get; set; }
        public int JournalEntryLineDraftID { get; set; }
        /// <summary>
        /// The entry number is kept both as text and as JournalEntryNumberNumeric, and neither is
        /// derived from the other here.
        /// </summary>
        public string JournalEntryNumber { get; set; }
        public int JournalEntryNumberNumeric { get; set; }
        public int JournalEntryTypeID { get; set; }
        /// <summary>
        /// This is a plain int with no matching navigation property, unlike OriginalReferencePostID
        /// below.
        /// </summary>
        public int OriginalJournalEntryPost { get; set; }
        public JournalEntryLine OriginalReferencePost { get; set; }
        public int OriginalReferencePostID { get; set; }
        public string PaymentID { get; set; }
        public int PaymentInfoTypeID { get; set; }
        public int PaymentReferenceID { get; set; }
        public int PeriodID { get; set; }
        public int PostPostJournalEntryLineID { get; set; }
        public JournalEntryLine ReferenceCreditPost { get; set; }
        public int ReferenceCreditPostID { get; set; }
        public JournalEntryLine ReferenceOriginalPost { get; set; }
        public int ReferenceOriginalPostID { get; set; }
        public DateTime? RegisteredDate { get; set; }
        /// <summary>
        /// RestAmount and RestAmountCurrency are stored values and are not calculated from Amount
        /// here.
        /// </summary>
        public decimal RestAmount { get; set; }
        public decimal RestAmountCurrency { get; set; }
        public string Signature { get; set; }
        public int StatusCode { get; set; }
        public int SubAccountID { get; set; }
        public int SupplierInvoiceID { get; set; }
        public decimal TaxBasisAmount { get; set; }
        public decimal TaxBasisAmountCurrency { get; set; }
        public DateTime? VatDate { get; set; }
        public decimal VatDeductionPercent { get; set; }
        public JournalEntryLine VatJournalEntryPost { get; set; }
        public int VatJournalEntryPostID { get; set; }
        public decimal VatPercent { get; set; }
        public int VatPeriodID { get; set; }
        public string VatPostKey { get; set; }
        public int VatReportID { get; set; }
        public int VatTypeID { get; set; }
        public Account Account { get; set; }
        public Account SubAccount { get; set; }
        public VatType VatType { get; set; }
    }
}
