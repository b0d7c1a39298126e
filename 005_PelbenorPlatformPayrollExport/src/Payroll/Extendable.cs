namespace Pelbenor.Platform.Payroll
{
    /// <summary>
    /// Base of the platform's payroll entities: the platform's ID (0 for one not saved yet) and its
    /// deleted flag.
    /// </summary>
    public class Extendable
    {
        public int ID { get; set; }
        public bool Deleted { get; set; }
    }
}
