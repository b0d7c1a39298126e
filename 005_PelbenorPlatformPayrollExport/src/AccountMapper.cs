/*
 * Checks whether the chart of accounts in the local V3 database matches the accounts on the
 * platform. IsAlignedAsync fetches the platform list through the session's API and the V3 list
 * through a SQL query on the shared context singleton, then compares the two in both directions on
 * account number and name. An API failure is shown in a message box and becomes an empty list. A
 * SQL failure throws straight out of IsAlignedAsync.
 */
namespace Pelbenor.Platform.PayrollExport;

using System.Data;
using System.Windows.Forms;
using Pelbenor.BizFactory;
using Pelbenor.Platform.Models;

class AccountMapper
{
    private readonly PlatformSession _session;

    public AccountMapper(PlatformSession session)
    {
        _session = session;
    }

    /// <summary>
    /// Returns true only when every V3 account has a platform account with equal number and name,
    /// and the other way round. Duplicates don't count, so V3 {1000 Bank} against platform {1000
    /// Bank, 1000 Bank} is aligned. Names are compared case-sensitively.
    /// </summary>
    public async Task<bool> IsAlignedAsync()
    {
        var platformAccounts = await GetPlatformAccountsAsync();
        var v3Accounts = getV3Accounts();

        foreach (var account in v3Accounts)
        {
            if (platformAccounts.Count(x => x.AccountNumber == account.AccountNumber && x.AccountName == account.AccountName) == 0)
            {
                return false;
            }
        }

        foreach (var account in platformAccounts)
        {
            if (v3Accounts.Count(x => x.AccountNumber == account.AccountNumber && x.AccountName == account.AccountName) == 0)
            {
                return false;
            }
        }

        return true;
    }

    public async Task<List<Account>> GetPlatformAccountsAsync()
    {
        try
        {

            var response = await _session.SafeGet<List<Account>>("api/biz/accounts?select=Id, AccountNumber, AccountName&filter=Deleted eq 'false'");

            if(!response.IsSuccess)
            {
                throw new Exception(response.ErrorMessage);
            }

            return response.Result;
        }
        catch (Exception e)
        {

            MessageBox.Show("AccountMapper.getPlatformAccounts error: " + e.Message);
            // When V3 has any accounts, this empty list makes IsAlignedAsync return false.
            return [];
        }
    }

    private List<Account> getV3Accounts()
    {
        // The query runs on the process-wide context, and its last connection error is put into
        // the exception text.
        if (!PelbenorContextSingleton.Get().RunSqlQuery(getSql(), out System.Data.DataTable table))
        {
            throw new Exception("Query to fetch customers failed. " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
        }

        List<Account> accounts = new();

        foreach (System.Data.DataRow row in table.AsEnumerable())
        {
            var account = new Account
            {
                AccountNumber = row.Field<int>("Kontonr"),
                AccountName = row.Field<string>("Navn")
            };

            accounts.Add(account);
        }

        return accounts;
    }

    private string getSql()
    {
        return @"select Kontonr, Navn, Kontotype, Henvisningskonto, Momskode, Rapportgruppe, ValutaType, SAFTMapping
                from y..Konto";
    }
}
