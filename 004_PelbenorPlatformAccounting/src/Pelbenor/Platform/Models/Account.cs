/*
 * Platform account model that is sent to the accounts API; AccountTransformer builds it from local
 * rows. The constructor makes new accounts visible and unlocked, and whether UsePostPost is
 * serialised depends on whether the account already exists.
 */
using Pelbenor.Platform;
using Pelbenor.Platform.Models;
using System;

namespace Pelbenor.Platform.Models
{
    public class Account : PlatformBaseEntity
    {
        public int? AccountID { get; set; }
        public int AccountNumber { get; set; }
        public string AccountName { get; set; }
        public string Description { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public int? CurrencyCodeID { get; set; }
        public DateTime? CreatedAt { get; set; }
        public string Keywords { get; set; }
        public bool Locked { get; set; }
        public bool LockManualPosts { get; set; }
        public int? CostAllocationID { get; set; }
        public int? StatusCode { get; set; }
        public bool Visible { get; set; }
        public bool Active { get; set; }
        public bool DoSynchronize { get; set; }
        public bool SystemAccount { get; set; }
        public int? VatTypeID { get; set; }
        public int? UseVatDeductionGroupID { get; set; }
        public int? AccountGroupID { get; set; }
        public int? SaftMappingAccountID { get; set; }
        public int? TopLevelAccountGroupID { get; set; }
        public int EmployeeID { get; set; }
        public int SupplierID { get; set; }
        public int? AccountSetupID { get; set; }
        public int CustomerID { get; set; }

        public Account() : base()
        {
            this.LockManualPosts = false;
            this.Locked = false;
            this.Visible = true;
        }

        /// <summary>
        /// Follows the ShouldSerialize naming convention: a serializer that honours it writes
        /// UsePostPost only while ID is zero or negative, that is when the account is posted as
        /// new, and leaves it out of later updates.
        /// </summary>
        public new bool ShouldSerializeUsePostPost()
        {
            return this.ID <= 0;
        }
    }
}
