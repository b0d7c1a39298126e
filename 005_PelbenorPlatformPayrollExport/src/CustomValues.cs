/*
 * It has no members, so a bank's CustomValues carries no data.
 */
namespace Pelbenor.Platform.PayrollExport;

public class CustomValues
{
}
