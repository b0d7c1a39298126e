/*
 * Adds a PlatformSession lookup that finds an account's platform ID from its account number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Accounting
{
    public static class AccountingExtensions
    {
        /// <summary>
        /// Returns an account ID based on its account number or NULL if no account 
        /// </summary>
        public static async Task<int?> GetAccountID(this PlatformSession session, int accountNumber)
        {
            // Only id and AccountName are selected, filtered on the exact number. A null or empty
            // result gives null, and more than one match throws, so a number that is not unique
            // never resolves to an arbitrary account.
            string route = $"api/biz/accounts?select=id,AccountName&filter=AccountNumber eq {accountNumber}";
            var accountList = await session.Get<List<Account>>(route);

            if(accountList.IsNullOrEmpty()) return null;

            if(accountList.Count > 1)
            {
                throw new Exception($"Multiple accounts found for account {accountNumber}");
            }
            
            return accountList.First().ID;
        }
    }
}
