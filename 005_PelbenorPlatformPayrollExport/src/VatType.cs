/*
 * Plain data record for a VAT type, with its code, alias, flags and audit fields. It refers to the
 * incoming and outgoing accounts and the code group both by ID and by object, and it holds its
 * report references and dated percentage rates. It has no logic of its own.
 */
using System;
using System.Collections.Generic;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.PayrollExport
{
    public class VatType
    {
        public string CreatedBy { get; set; }
        public bool ReversedTaxDutyVat { get; set; }
        public int VatTypeSetupID { get; set; }
        public bool InUse { get; set; }
        public DateTime UpdatedAt { get; set; }
        public int OutgoingAccountID { get; set; }
        public bool Deleted { get; set; }
        public bool Visible { get; set; }
        public int ID { get; set; }
        public string UpdatedBy { get; set; }
        public string Name { get; set; }
        public bool OutputVat { get; set; }
        public string VatCode { get; set; }
        public bool Locked { get; set; }
        public string Alias { get; set; }
        public string VatCodeGroupingValue { get; set; }
        public int IncomingAccountID { get; set; }
        public int VatCodeGroupID { get; set; }
        public bool AvailableInModules { get; set; }
        public bool DirectJournalEntryOnly { get; set; }
        public int JournalAccountNumber { get; set; }
        public DateTime CreatedAt { get; set; }
        public int StatusCode { get; set; }
        /// <summary>
        /// Pairs with IncomingAccountID, and OutgoingAccount pairs with OutgoingAccountID. Nothing
        /// here keeps the ID and the object in sync.
        /// </summary>
        public Account IncomingAccount { get; set; }
        public Account OutgoingAccount { get; set; }
        public VatCodeGroup VatCodeGroup { get; set; }
        public List<VatReportReference> VatReportReferences { get; set; }
        /// <summary>
        /// Each entry carries ValidFrom and ValidTo. This class does not choose which rate applies
        /// on a given date.
        /// </summary>
        public List<VatTypePercentage> VatTypePercentages { get; set; }
        public CustomValues CustomValues { get; set; }
    }
}
