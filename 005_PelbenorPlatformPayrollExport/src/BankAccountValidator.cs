/*
 * Resolves a raw account number or IBAN into a BankAccount by asking the platform, and reports the
 * expected IBAN length for a country prefix. FindBankAccountAsync first tries an account-number
 * lookup, then an IBAN check, and only then falls back to a bare BankAccount. createBankAccount
 * turns each successful response into that shape. The length table is fixed at construction and is
 * only read.
 */
namespace Pelbenor.Platform.PayrollExport;

using Pelbenor.Platform.Payroll;

public class BankAccountValidator
{
    private readonly PlatformSession _session;

    /// <summary>
    /// Keys are uppercase two-letter prefixes, which is why GetIbanLength upper-cases its input
    /// before each lookup.
    /// </summary>
    private Dictionary<string, long> _ibanLengths = new ()
    {
        { "AL", 28 },
        { "AD", 24 },
        { "AT", 20 },
        { "AZ", 28 },
        { "BH", 22 },
        { "BY", 28 },
        { "BE", 16 },
        { "BA", 20 },
        { "BR", 29 },
        { "BG", 22 },
        { "BI", 27 },
        { "CR", 22 },
        { "HR", 21 },
        { "CY", 28 },
        { "CZ", 24 },
        { "DK", 18 },
        { "DJ", 27 },
        { "DO", 28 },
        { "TL", 23 },
        { "EG", 29 },
        { "SV", 28 },
        { "EE", 20 },
        { "FK", 18 },
        { "FO", 18 },
        { "FI", 18 },
        { "FR", 27 },
        { "GE", 22 },
        { "DE", 22 },
        { "GI", 23 },
        { "GR", 27 },
        { "GL", 18 },
        { "GT", 28 },
        { "HU", 28 },
        { "IS", 26 },
        { "IQ", 23 },
        { "IE", 22 },
        { "IL", 23 },
        { "IT", 27 },
        { "JO", 30 },
        { "KZ", 20 },
        { "XK", 20 },
        { "KW", 30 },
        { "LV", 21 },
        { "LB", 28 },
        { "LY", 25 },
        { "LI", 21 },
        { "LT", 20 },
        { "LU", 20 },
        { "MT", 31 },
        { "MR", 27 },
        { "MU", 30 },
        { "MD", 24 },
        { "MC", 27 },
        { "MN", 20 },
        { "ME", 22 },
        { "NL", 18 },
        { "NI", 28 },
        { "MK", 19 },
        { "NO", 15 },
        { "OM", 23 },
        { "PK", 24 },
        { "PS", 29 },
        { "PL", 28 },
        { "PT", 25 },
        { "QA", 29 },
        { "RO", 24 },
        { "RU", 33 },
        { "LC", 32 },
        { "SM", 27 },
        { "ST", 25 },
        { "SA", 24 },
        { "RS", 22 },
        { "SC", 31 },
        { "SK", 24 },
        { "SI", 19 },
        { "SO", 23 },
        { "ES", 24 },
        { "SD", 18 },
        { "SE", 24 },
        { "CH", 21 },
        { "TN", 24 },
        { "TR", 26 },
        { "UA", 29 },
        { "AE", 23 },
        { "GB", 22 },
        { "VA", 22 },
        { "VG", 24 },
        { "YE", 30 }
    };

    public BankAccountValidator(PlatformSession session)
    {
        _session = session;
    }

    /// <summary>
    /// Returns null for null or blank input, so callers must tell that apart from a bank account
    /// that wasn't found. The input goes into the query string as given.
    /// </summary>
    public async Task<BankAccount?> FindBankAccountAsync(string accountNumber)
    {
        if (string.IsNullOrWhiteSpace(accountNumber))
        {
            return null;
        }

        var response = await _session.SafeGetIgnoreNulls<BankAccountSearchResult>("api/biz/banks/?action=get-iban-upsert-bank&bankaccountnumber=" + accountNumber);

        if (response.IsSuccess)
        {
            return createBankAccount(response.Result);
        }

        // Runs only if the account-number lookup failed, so the same text is then tried as an
        // IBAN.
        response = await _session.SafeGetIgnoreNulls<BankAccountSearchResult>("api/biz/banks/?action=verify-iban-upsert-bank&iban=" + accountNumber);

        if (response.IsSuccess)
        {
            return createBankAccount(response.Result);
        }

        // When neither call succeeds, the result still carries the input number, with IBAN and
        // BankID left at their defaults.
        return new BankAccount { AccountNumber = accountNumber };
    }

    /// <summary>
    /// An unknown prefix gives 0 rather than throwing: "no" becomes "NO" and yields 15, while "ZZ"
    /// yields 0. A null prefix throws on ToUpper.
    /// </summary>
    public long GetIbanLength(string countryPrefix)
    {
        if (!_ibanLengths.ContainsKey(countryPrefix.ToUpper()))
        {
            return 0;
        }

        return _ibanLengths[countryPrefix.ToUpper()];
    }

    /// <summary>
    /// Reads Bank.ID, so the response must include a bank object.
    /// </summary>
    private static BankAccount createBankAccount(BankAccountSearchResult result)
    {
        return new BankAccount
        {
            AccountNumber = result.AccountNumber,
            IBAN = result.IBAN,
            BankID = result.Bank.ID
        };
    }
}
