/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace Pelbenor.Automation.MELLARIO
{
    internal class PeriodicInvoice
    {
    }
}
