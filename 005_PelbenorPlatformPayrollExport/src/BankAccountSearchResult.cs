/*
 * Holds what the platform's bank lookup calls return, and BankAccountValidator reads it.
 */
namespace Pelbenor.Platform.PayrollExport;

internal class BankAccountSearchResult
{
    public string AccountNumber { get; set; } = default!;

    public string IBAN { get; set; } = default!;

    public Bank Bank { get; set; } = default!;
}
