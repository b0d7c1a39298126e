/*
 * Holds a period identified only by its number, No.
 */
namespace Pelbenor.Platform.Accounting.Models
{
    public class Period
    {
        public int No { get; set; }
    }
}
