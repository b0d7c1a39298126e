namespace Pelbenor.Platform.PayrollExport
{
    /// <summary>One field of a salary entry's details as the details grid shows it: label and value.</summary>
    public class SalaryTransactionDetails
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
