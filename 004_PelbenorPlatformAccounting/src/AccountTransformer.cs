/*
 * Turns rows of the local Konto table into platform Account models, checks whether each can be
 * uploaded, and sends them to the accounts API. LoadFromV3 reads the rows through a DBTableMapper
 * and fetches the platform's existing accounts to find each one's ID by account number. It then
 * builds one Account per row. IsValidForSend marks as errors the accounts the loader flagged with
 * a customer, supplier or currency link. SendEntity posts accounts with ID 0 and updates the rest
 * with a reduced model, then turns synchronisation back on when the platform reports it off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;
using Pelbenor.Mapping.Extensions;
using Pelbenor.Platform.Accounting.Models;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.Transform;

namespace Pelbenor.Platform.Accounting
{
    public class AccountTransformer : ProgressReportingTransformerBase, IProgressReportingEntityTansformer, IV3EntityTransformer, IEntitySender
    {
        DBTableMapper<V3Account> _dbMapper;
        
        public string APIRoute => "api/biz/accounts";

        /// <summary>
        /// Registers an automatically built column mapping for V3Account once, before any instance
        /// mapper is created.
        /// </summary>
        static AccountTransformer()
        {
            DBTableMapper<V3Account> mapper = new DBTableMapper<V3Account>();            
            mapper.AutoBuildMapping(true).RegisterMappingForType();            
        }

        public AccountTransformer()
        {
            _dbMapper = new DBTableMapper<V3Account>();
            _dbMapper.IgnoreMissingColumns = true;
        }

        /// <summary>
        /// Needs a non-null Account and a session; anything else throws before any request is made.
        /// </summary>
        public async Task<APIResponse> SendEntity(PlatformSession session, object entity)
        {
            var platformAccount = entity as Account;
            if (entity == null)
                throw new Exception("AccountTransformer. Can not send. Reason: entity is null");

            if (platformAccount == null)
                throw new Exception($"AccountTransformer. Can not send. Reason: entity is of wrong type. Type {entity.GetType().FullName}");

            if (session == null)
                throw new Exception($"AccountTransformer. Can not send. Reason: session is null/missing");

            //If the account is a new account, we simply post the account and return the response from that
            if (platformAccount.ID == 0)
            {
                return await session.Post(platformAccount, APIRoute);
            }

            //If its an existing account, we update the virtual account
            var putRoute = MoveToHelpLib.EnsureLastSlash(APIRoute) + platformAccount.ID.ToString();
            // Only ID, number, name and VAT type go into the update, so the other fields of the
            // platform account are left out of the request.
            APIResponse response = await session.Put(new AccountMini(platformAccount), putRoute);

            //If everything went well and DoSyncronize is false for the account, we update it. 
            if (response.IsSuccess && platformAccount.DoSynchronize)
            {
                // Reads DoSynchronize from the PUT response body; when it comes back false
                // although the local model wants it true, a second PUT sets it to true, and that
                // response is the one returned.
                var doSyncValue = JSONHelper.GetSingleValue(response.ResponseRaw, "DoSynchronize").SafeToString();
                if (doSyncValue.ToLower() == "false")
                {
                    var json = "{\"ID\": " + platformAccount.ID.ToString() + ", \"DoSynchronize\": true }";
                    response = await session.Send(json, putRoute, "Put");
                }
            }

            return response;
        }
        
        public string EntityName => "Account";
        public string EntityDisplayName => "Konto";
        public string V3KeyDisplayName => "Kontonummer";

        public object GetV3Key(object entity, out bool isNumeric)
        {
            // The key is always the account number and always numeric; anything that is not an
            // Account gives null.
            isNumeric = true;
            if (entity is Account a) return a.AccountNumber;
            return null;
        }

        public List<TransformValidationResult> IsValidForSend(object entity, out int webID)
        {
            // Returns four checks, each Ok or Error, and puts the account's ID in webID, where 0
            // means the account is not yet on the platform. Anything other than an Account throws
            // ArgumentException.
            webID = 0;

            var validationResultList = new List<TransformValidationResult>();

            if (entity is Account account)
            {
                webID = account.ID;
                validationResultList.Add(account.VatTypeID.HasNonZeroValue() ? new TransformValidationResult(ValidationResultType.Ok,             "Momskode funnet") : 
                                                                               new TransformValidationResult(ValidationResultType.Error, "Ingen momskode funnet"));
                // LoadFromV3 sets CustomerID and SupplierID to 99 for kontotype 1 and 2, so those
                // accounts end up here as errors.
                validationResultList.Add(account.CustomerID == 0             ? new TransformValidationResult(ValidationResultType.Ok,             "Ingen kobling til kunde") : 
                                                                               new TransformValidationResult(ValidationResultType.Error, $"Konto {account.AccountNumber} er koblet mot kunde. Dette er ikke støttet i opplastingen"));
                validationResultList.Add(account.SupplierID == 0             ? new TransformValidationResult(ValidationResultType.Ok,             "Ingen kobling til leverandør") : 
                                                                               new TransformValidationResult(ValidationResultType.Error, $"Konto {account.AccountNumber} er koblet mot leverandør. Dette er ikke støttet i opplastingen"));
                // The same holds for CurrencyCodeID: a non-zero value, such as the 99 set for a
                // valutatype other than NO, is an error.
                validationResultList.Add(!account.CurrencyCodeID.HasNonZeroValue() ? new TransformValidationResult(ValidationResultType.Ok,             "Valuta i NOK")  : 
                                                                               new TransformValidationResult(ValidationResultType.Error, $"Konto {account.AccountNumber} har valuta. Dette er ikke støttet i opplastingen"));
            }
            else
                throw new ArgumentException("Can not validate for send. Object is null or of wrong type");

            return validationResultList;
        }

        /// <summary>
        /// Runs the full load with a token from a new source that nothing cancels.
        /// </summary>
        public async Task<IList> LoadFromV3(List<string> pkList, PlatformSession session)
        {
            var cancelSource = new CancellationTokenSource();
            return await LoadFromV3(pkList, session, cancelSource.Token);
        }

        public async Task<IList> LoadFromV3(List<string> pkList, PlatformSession session, CancellationToken cancelToken)
        {
            // With a null or empty pkList, every account numbered 1000 to 9999 is loaded and no
            // filter is passed to the platform query; otherwise both are limited to the numeric
            // keys. Progress goes out through OnTransformProgressChanged: first two stage messages
            // with 0, then one message per row with a running count.
            try
            {
                OnTransformProgressChanged("Laster kontoer fra databasen", 0);
                var v3AccountList = _dbMapper.Load(getAccountsQuery(pkList));

                OnTransformProgressChanged("Henter eksisterende kontoer på webklient", 0);
                
                string route = pkList.IsNullOrEmplty() ? null : "AccountNumber in (" + getNumericKeyList(pkList) + ")";
                var platformEntities = await session.GetSlimEntityList("account", "AccountNumber", "AccountName", route, null);

                var vatLookup = session.GetVATCodeLookup();
                DimensionMapper dimensionMapper = new DimensionMapper();

                int count = 0;
                var webAccountList = new List<Account>();
                foreach (var account in v3AccountList)
                {
                    OnTransformProgressChanged($"Bygger modell for konto {account.kontonr}", count++, v3AccountList.Count);

                    // Matches on the numeric account number; no match leaves ID 0, which makes
                    // SendEntity create the account.
                    PlatformEntitySlim platformEntity = platformEntities.FirstOrDefault(a => a.NumberValueNumeric == account.kontonr);

                    var webAccount = new Account();
                    webAccount.ID = platformEntity?.ID ?? 0;
                    webAccount.AccountNumber = account.kontonr;
                    webAccount.AccountName = account.navn;

                    // Always asks for synchronisation, and SendEntity relies on this to decide
                    // whether to re-enable it after an update.
                    webAccount.DoSynchronize = true;  
                    webAccount.UseVatDeductionGroupID = null;
                    webAccount.AccountSetupID = null;
                    webAccount.CurrencyCodeID = null;
                    webAccount.SystemAccount = false;                    
                    webAccount.CustomerID = account.kontotype == 1 ? 99 : 0;
                    webAccount.SupplierID = account.kontotype == 2 ? 99 : 0;

                    // The local momskode is looked up and awaited one account at a time inside the
                    // loop.
                    webAccount.VatTypeID = await vatLookup.GetVATTypeID(account.momskode);

                    // Currency types other than NO set the currency to 99, so validation rejects the account.
                    if (!string.IsNullOrWhiteSpace(account.valutatype) && account.valutatype.ToUpper() != "NO")
                    {
                        webAccount.CurrencyCodeID = 99;
                    }

                    webAccountList.Add(webAccount);
                }
                
                return webAccountList;
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), ex);
                // Logged with the current stack frame, then rethrown unchanged to the caller.
                throw;
            }
        }

        private string getAccountsQuery(List<string> pkList)
        {
            return $@"
                select k.Kontonr, k.Navn, k.dopostpost, k.Henvisningskonto, k.Kontotype, k.Konto_kostnad, k.Locked, k.Momskode,
                    k.SAFTMapping, k.Saldo, k.SaldoValuta, k.ValutaType, k.ValutaRegulert 
                from y..Konto k
                {getWhereClause(pkList)}";
        }

        private string getWhereClause(List<string> pkList)
        {
            // Keys ["1920", "3000"] give WHERE k.Kontonr in (1920,3000); with no keys, the default
            // range 1000 to 9999 applies.
            if (!pkList.IsNullOrEmplty())
                return "WHERE k.Kontonr in (" + getNumericKeyList(pkList) + ")";

            return $"WHERE k.Kontonr between 1000 AND 9999";
        }

        private static string getNumericKeyList(List<string> pkList)
        {
            // Keys that do not parse as int are dropped and the rest are printed again, so
            // ["0042", "abc", "3000"] gives 42,3000.
            return string.Join(",", pkList
                .Select(pk => int.TryParse(pk, out int number) ? number.ToString() : null)
                .Where(pk => pk != null));
        }
    }
}
