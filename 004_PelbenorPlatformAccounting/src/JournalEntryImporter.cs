/*
 * Moves journal entry lines from the web API into the local V3 ledger, one voucher at a time.
 * GetEntities downloads the current year's lines and uses GetJournalEntryLinks to tag or drop
 * lines whose voucher number is already stored in local transactions, while GetJournalEntryLines
 * fetches a single voucher. ImportToV3 checks the number series, fiscal year, single voucher,
 * earlier import and account existence. It then folds VAT-linked amounts into their target lines,
 * maps accounts and dimensions, and books the lines through V3JournalHelper. The created V3
 * voucher number is kept in LastCreatedEntries and copied onto every imported line.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform.Accounting.Models;

namespace Pelbenor.Platform.Accounting
{
   /// <summary>
   /// Exposes both the typed and the untyped import interface; the untyped members only cast and
   /// forward to the typed ones.
   /// </summary>
   public class JournalEntryImporter : IImportEntityToV3<JournalEntryLine>, IImportEntityToV3
    {
        /// <summary>
        /// Must be set to a non-blank name before ImportToV3, otherwise the import fails before
        /// anything is checked.
        /// </summary>
        public string V3NumberSerieName { get; set; }
        /// <summary>
        /// Cleared at the start of every ImportToV3 call, so it only holds the result string of the
        /// latest run that reached the ledger write.
        /// </summary>
        public string LastCreatedEntries { get; private set; }
        /// <summary>
        /// Returns the same text whether or not a plural is asked for.
        /// </summary>
        public string GetEntityDisplayName(bool isPlural)
        {
            return "Bilag";
        }

        async Task<IList> IImportEntityToV3.GetEntities(PlatformSession session, bool includeExistingInV3)
        {
            return await this.GetEntities(session, includeExistingInV3);
        }
        /// <summary>
        /// Downloads the lines for the year held in the shared context and then reconciles them
        /// against vouchers already present locally.
        /// </summary>
        public async Task<List<JournalEntryLine>> GetEntities(PlatformSession session, bool includeExistingInV3)
        {
            int year = PelbenorContextSingleton.Get().Year;
            //Obs,viktig med sortering, da eksisterende bilag merkes for import - og vi oppdager ingen hull i bilagsnumrene om eksisterende bilag er øverst i listen i Pelbenor-feltet.
            string uri = $"api/biz/journalentrylines?expand=Dimensions,Account,SubAccount,VatType,VatJournalEntryPost,VatJournalEntryPost.Account&Filter=FinancialDate ge '{year}-01-01' and FinancialDate lt '{year+1}-01-01'";
            // The sort order also decides the order in which the removal loop below visits lines.
            uri += "&orderby=JournalEntryNumberNumeric desc";

            // A failed request throws, and a blank error message is replaced with a fixed text so
            // the exception message is never empty.
            var journalEntryLinesResponse = await session.SafeGetIgnoreNulls<List<JournalEntryLine>>(uri);
            if (!journalEntryLinesResponse.IsSuccess)
                throw new Exception($"Nedlasting av bilag feilet. {(String.IsNullOrWhiteSpace(journalEntryLinesResponse.ErrorMessage) ? "Feilmelding ikke spesifisert" : journalEntryLinesResponse.ErrorMessage)}");

            
            // Maps web voucher numbers to local voucher numbers and is loaded once, before the
            // loop, instead of once per line.
            var leftOutEntryNumbers = GetJournalEntryLinks();

            // The list is changed in place, so the caller gets the same list object the response
            // returned.
            var journalEntryLines = journalEntryLinesResponse.Result;
            
            //Fjern eventuelle overflødige linjer i inkludertlisten
            for (var i = journalEntryLines.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so that RemoveAt never shifts a line that has not yet
                // been visited.
                var orgLine = journalEntryLines[i];
                int v3EntryNumber;

                // Uten PlatformID kan vi ikke sjekke eller skille mellom nye og allerede eksisterende bilag.
                // Vi sorterer på Pelbenor-siden, slik at eksisterende bilag kommer øverst i listen - og kan trimmes ut fra v3 bilags-serien
                if(leftOutEntryNumbers.TryGetValue(orgLine.JournalEntryNumber, out v3EntryNumber))
                {
                    // With includeExistingInV3 the line stays and carries its local voucher
                    // number; without it, every line of an already linked voucher is removed.
                    if (includeExistingInV3)
                        orgLine.V3JournalEntryNumber = v3EntryNumber;
                    else
                        journalEntryLines.RemoveAt(i);
                }
            }
            return journalEntryLines;

        }

        /// <summary>
        /// The lines of one web voucher, with the same expands as GetEntities, so ImportToV3 can book them.
        /// </summary>
        public async Task<List<JournalEntryLine>> GetJournalEntryLines(PlatformSession session, string journalEntryNumber)
        {
            // Uses the same expands as GetEntities so the returned lines carry the Account,
            // SubAccount, VatType and VAT post data that ImportToV3 reads; a null number becomes
            // an empty filter value and single quotes are doubled.
            string uri = "api/biz/journalentrylines?expand=Dimensions,Account,SubAccount,VatType,VatJournalEntryPost,VatJournalEntryPost.Account" +
                         $"&Filter=JournalEntryNumber eq '{(journalEntryNumber ?? "").Replace("'", "''")}'";
            var response = await session.SafeGetIgnoreNulls<List<JournalEntryLine>>(uri);
            if (!response.IsSuccess)
                throw new Exception($"Nedlasting av bilag {journalEntryNumber} feilet. {response.ErrorMessage}");
            return response.Result;
        }

        public async Task<ImportResult> ImportToV3(IList entites, PlatformSession session, CancellationToken cancelToken, IProgress<ImportProgressData> progress)
        {
            // The cast runs before the null check; a null argument is reported as missing, while a
            // non-null list of another type gives null here and is reported as the wrong type.
            var jEntries = entites as List<JournalEntryLine>;

            if (entites == null)
                throw new System.ArgumentException("Can not import journalentries. No entites in params");
            if(jEntries == null)
                throw new System.ArgumentException("Can not import journalentries. Entites of wrong type");
            return await this.ImportToV3(jEntries, session, cancelToken, progress);
        }
        /// <summary>
        /// Argument errors before the try block throw to the caller, but any exception inside it is
        /// returned as ImportResult.Fail instead of being thrown.
        /// </summary>
        public async Task<ImportResult> ImportToV3(List<JournalEntryLine> entryLines, PlatformSession session, CancellationToken cancelToken, IProgress<ImportProgressData> progress)
        {
            this.LastCreatedEntries = null;
            if (entryLines.IsNullOrEmpty())
                throw new System.ArgumentException("Can not import journalentries. Entitylist is null or empty");
            if (session == null)
                throw new System.ArgumentException("Can not import journalentries. Sessionobject missing");

            try
            {
                if (String.IsNullOrWhiteSpace(this.V3NumberSerieName))
                    throw new Exception("Kan ikke importere. Ingen nummerserie er valgt");
                if (this.IsDivergentFinanceYearActive())
                    throw new Exception("V3 klienten bruker avvikende regnskapsår. Det er ikke støtte for å importere bilag fra web-firma til V3 klient med avvikende regnskapsår");

                // Grouping is by JournalEntryID, so lines from two vouchers in one call are
                // rejected before any account or ledger work starts.
                var distinctEntries = entryLines.GroupBy(l => l.JournalEntryID);
                if (distinctEntries.Count() > 1)
                    throw new ArgumentException("Kan ikke importere bilag. Det er angitt flere bilagsnummer i listen over linjer som skal importeres");

                int v3EntryNumber;
                // Only the first line's number is checked, which is enough once the grouping above
                // has proven that all lines share one voucher.
                if (this.IsPlatformEntryNumberImported(entryLines.First().JournalEntryNumber, out v3EntryNumber))
                    throw new ArgumentException($"Kan ikke importere. Bilag {entryLines.First().JournalEntryNumberNumeric} er allerede importert som V3 bilag {v3EntryNumber}");

                // ------------------- Valider og rapporter framdriften
                progress?.Report(new ImportProgressData(5, "Kontrollerer data"));


                // Sjekker at kontoene (i pivot'en) eksisterer i V3 systemet.
                List<int> platformAccountNumbers = entryLines.Select(e => e.Account.AccountNumber)
                    .ToList();
                // Sub-account numbers are added only for lines whose SubAccountID is positive, so
                // those accounts must exist locally too.
                platformAccountNumbers.AddRange(entryLines.Where(l => l.SubAccountID > 0).Select(l => l.SubAccount.AccountNumber).ToList());
                platformAccountNumbers = platformAccountNumbers.Distinct().ToList();

                //kobling mellom platform og lokal kontoplan
                var accountMap = this.GetAccountMap();

                // Passing true makes a missing account throw, listing the missing numbers, instead
                // of returning false.
                this.VerifyAccountsExistLocal(platformAccountNumbers, accountMap,true);

                //Dim mapping
                var dimMapper = new DimensionMapper();
                // The dimension mapping is only loaded when at least one line has dimensions, and
                // it is used in the booking loop below.
                if(entryLines.Any(l => l.Dimensions != null))
                    dimMapper.LoadMapping();

                //----------------------- Konverter/parse til v3-formatet
                var helper = new V3JournalHelper();

                //------------------------ siste verifikasjon
                progress?.Report(new ImportProgressData(10, "Overfører linjer for bilagnr " + entryLines.First().JournalEntryNumberNumeric));


                //akkumuler verdier for eventuelle mva-er. mvabeløp skal ikke importeres som eget bilag
                var vatEntryDictionary = new Dictionary<int, decimal>();
                // Each line with a VAT post adds its own Amount under the VAT post's account
                // number. For example, linked lines of 25 and 10 on VAT account 2710 leave 35
                // under key 2710.
                foreach(var entryLine in entryLines)
                {
                    if(entryLine.VatJournalEntryPost != null)
                    {
                        var vatAccountNumber = entryLine.VatJournalEntryPost.Account.AccountNumber;
                        if (!vatEntryDictionary.ContainsKey(vatAccountNumber))
                            vatEntryDictionary.Add(vatAccountNumber, 0);
                        vatEntryDictionary[vatAccountNumber] += entryLine.Amount;
                    }
                }

                //importer hver linje i konteringssettet - unntatt mva-linjene siden disse er merket
                foreach (var entryLine in entryLines)
                {
                    // Lines linked to a VAT post are not booked on their own, since their amount
                    // already sits in the dictionary.
                    if (entryLine.VatJournalEntryPostID != 0) continue;
                    helper.AddLine();
                    //bruk eventuelt akkumulert mva-beløp
                    decimal amount = entryLine.Amount;
                    // Only the first booked line on the matching account gets the accumulated sum,
                    // because the key is removed right after; if no booked line uses that account,
                    // the sum is not written at all.
                    if (vatEntryDictionary.ContainsKey(entryLine.Account.AccountNumber))
                    {
                        amount += vatEntryDictionary[entryLine.Account.AccountNumber];
                        vatEntryDictionary.Remove(entryLine.Account.AccountNumber);
                    }

                    // A sub-account takes precedence over the main account, and the chosen number
                    // is then swapped for its local mapping when one exists.
                    var accountNumber = entryLine.SubAccount is object ? entryLine.SubAccount.AccountNumber : entryLine.Account.AccountNumber;
                    AccountMapping map;
                    if (accountMap.TryGetValue(accountNumber, out map))
                        accountNumber = map.LocalAccountNumber;

                    helper.AddLineDateValue("dato", entryLine.FinancialDate);
                    helper.AddLineIntValue("periode", entryLine.PeriodID);
                    helper.AddLineIntValue("kontonr", accountNumber);
                    helper.AddLineValue("momskode", entryLine.VatType?.VatCode);
                    helper.AddLineValue("tekst", entryLine.Description);
                    helper.AddLineDecimalValue("tsum", amount);
                    helper.AddLineValue("PlatformBilagsnr", entryLine.JournalEntryNumber);
                    if (entryLine.Dimensions is object)
                    {
                        // The mapper is expected to return at least ten values, written as dim1 to
                        // dim10.
                        var dimArray = await dimMapper.GetV3DimensionsFromLinkedDimensions(entryLine.Dimensions, session);
                        for (int i = 0; i < 10; i++)
                            helper.AddLineIntValue($"dim{i + 1}", dimArray[i]);
                    }
                }


                progress?.Report(new ImportProgressData(60, "Bokfører bilag"));

                // Kall til dll som skriver til V3.
                this.LastCreatedEntries = helper.ExecuteToLedger(this.V3NumberSerieName);


                progress?.Report(new ImportProgressData(90, "Oppdaterer koblinger"));

                // The result string is parsed as one integer and written onto every line; a value
                // that cannot be parsed gives 0.
                entryLines.ForEach(l => l.V3JournalEntryNumber = PELBENORConvert.ToInt(this.LastCreatedEntries, 0));

                progress?.Report(new ImportProgressData(100, "Fullført"));
                return ImportResult.Ok() ;
            }
            catch(Exception ex)
            {
                return ImportResult.Fail(ex);
            }
        }

        /// <summary>
        /// A null or empty repository result gives an empty map, so unmapped account numbers are
        /// used unchanged. Any failure, including a duplicate PlatformAccountNumber in
        /// ToDictionary, is logged and rethrown with the base message.
        /// </summary>
        private Dictionary<int,AccountMapping> GetAccountMap()
        {
            try
            {
                var repository = new AccountMappingRepository();
                var mapToLocalAccounts = repository.GetAll();

                if (mapToLocalAccounts.IsNullOrEmplty())
                    return new Dictionary<int, AccountMapping>();
                return mapToLocalAccounts.ToDictionary(m => m.PlatformAccountNumber, m => m);
            }
            catch(Exception ex)
            {
                PELBENORHelper.LogException(ex);
                throw new Exception("Failed to load account mapping. " + ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Translates web account numbers to local ones through the mapping and checks them against
        /// the local account table in a single IN query.
        /// </summary>
        private bool VerifyAccountsExistLocal(List<int> platformAccounts, Dictionary<int,AccountMapping> mapping,bool isNotFoundException)
        {
            //sjekk først om konfigurert motstykke i lokal kontoplan
            //Dette er kontoer vi har importert til lokal db (import kontoplan)
            var localAccNumers = new List<int>();
            foreach(int num in platformAccounts)
            {
                AccountMapping m;
                if (mapping.TryGetValue(num, out m))
                    localAccNumers.Add(m.LocalAccountNumber);
                else
                    localAccNumers.Add(num);
            }
            // Duplicates are removed before counting. For example, web accounts 3000 and 3001 both
            // mapped to local 3000 expect one row, not two.
            localAccNumers = localAccNumers.Distinct().ToList();

            System.Data.DataTable resultFromV3;
            string localValueQuery = "Select Kontonr from y..Konto where Kontonr in (" + String.Join(",", localAccNumers) + ")";
            if (!PelbenorContextSingleton.Get().RunSqlQuery(localValueQuery, out resultFromV3))
                throw new Exception("Query to find local accounts failed. " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
            
            //Alle eksisterer, vi klarer å mappe OK til eksisterende konti i lokal
            if (resultFromV3.Rows.Count == localAccNumers.Count)
                return true;

            // The flag decides between a plain false and an exception that names every missing
            // local number.
            if (!isNotFoundException)
                return false;

            var localAccounts = resultFromV3.AsEnumerable();

            // Missing numbers are found by comparing the first column of each returned row with
            // the requested list.
            var notFound = localAccNumers.Where((a) => !localAccounts.Any((r) => r.Field<int>(0) == a)).ToList();
            throw new Exception($"Følgdende konto(er) eksisterer ikke i V3 klienten ({PelbenorContextSingleton.Get().Year}): {string.Join(", ", notFound)}");


        }

        /// <summary>
        /// A start month above 1 means the local fiscal year does not begin in January, and
        /// ImportToV3 refuses to import in that case.
        /// </summary>
        private bool IsDivergentFinanceYearActive()
        {
            //start avvikende type: 1 = jan, 2 = feb, ... avstemmingsmønsteret
            var startMonth = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>("Select top 1 Startmaned from y..System",0);
            return startMonth > 1;
        }

        /// <summary>
        /// Sjekker om registreringen er importert tidligere - skal ikke importere på nytt og opprette dobbeltregistreringer
        /// </summary>
        /// <param name="entryNumber"></param>
        public bool IsPlatformEntryNumberImported(string entryNumber, out int v3EntryNumber)
        {
            // Single quotes are doubled and null becomes an empty string; any positive local
            // voucher number counts as already imported.
            v3EntryNumber = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>("Select top 1 Bilagsnr from y..Trans where PlatformBilagsnr='" + (entryNumber ?? "").Replace("'", "''") + "'", 0);
            return (v3EntryNumber > 0);
        }

        /// <summary>
        /// The links come from local transactions that have a non-empty web voucher number.
        /// </summary>
        public Dictionary<string, int> GetJournalEntryLinks()
        {
            System.Data.DataTable result;
            if (!PelbenorContextSingleton.Get().RunSqlQuery("Select Distinct(PlatformBilagsnr), Bilagsnr from y..Trans where LEN(IsNull(PlatformBilagsnr,'')) > 0", out result))
                throw new Exception("Query to obtain transaction links failed. " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
            // ToDictionary throws if the same web voucher number comes back with two different
            // local voucher numbers, because DISTINCT applies to the pair.
            return result.AsEnumerable().ToDictionary<DataRow, string, int>(row => row.Field<string>(0),
                                        row => row.Field<int>(1));
        }
    }
}
