/*
 * Describes a VAT type with its code, name, alias, incoming and outgoing accounts, code group and
 * a set of boolean flags.
 */
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Accounting.Models
{
    public class VatType
    {
        public string Alias { get; set; }
        public bool AvailableInModules { get; set; }
        public bool DirectJournalEntryOnly { get; set; }
        public int ID { get; set; }
        public bool InUse { get; set; }
        /// <summary>
        /// IncomingAccount and OutgoingAccount each sit beside an int ID that is set separately,
        /// and nothing here keeps each pair in step.
        /// </summary>
        public Account IncomingAccount { get; set; }
        public int IncomingAccountID { get; set; }
        public int JournalAccountNumber { get; set; }
        public bool Locked { get; set; }
        public string Name { get; set; }
        public Account OutgoingAccount { get; set; }
        public int OutgoingAccountID { get; set; }
        public bool OutputVat { get; set; }
        public bool ReversedTaxDutyVat { get; set; }
        public int StatusCode { get; set; }
        /// <summary>
        /// VatCode is text and is stored apart from the int ID and VatCodeGroupingValue.
        /// </summary>
        public string VatCode { get; set; }
        public VatCodeGroup VatCodeGroup { get; set; }
        public int VatCodeGroupID { get; set; }
        public int VatCodeGroupingValue { get; set; }
        public int VatTypeSetupID { get; set; }
        public bool Visible { get; set; }
    }
}
