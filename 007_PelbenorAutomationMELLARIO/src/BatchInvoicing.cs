namespace Pelbenor.Automation.MELLARIO
{
    /// <summary>
    /// Empty class in the MELLARIO automation namespace; it has no members.
    /// </summary>
    class BatchInvoicing
    {
    }
}
