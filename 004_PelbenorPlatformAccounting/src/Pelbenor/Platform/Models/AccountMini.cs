/*
 * Reduced account payload holding only ID, number, name and VAT type, copied from a full Account;
 * SendEntity uses it to update existing accounts.
 */
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Models
{
    public class AccountMini
    {
        public int ID { get; set; }
        public int AccountNumber { get; set; }
        public string AccountName { get; set; }
        public int? VatTypeID { get; set; }

        public AccountMini(Account fullAccountModel)
        {
            ID = fullAccountModel.ID;
            AccountNumber = fullAccountModel.AccountNumber;
            AccountName = fullAccountModel.AccountName;
            VatTypeID = fullAccountModel.VatTypeID;
        }
    }
}
