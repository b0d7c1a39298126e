namespace Pelbenor.Platform.Models
{
    /// <summary>A payment of the web platform (api/biz/payments), with the employee and payroll run it came from.</summary>
    public class Payment
    {
        public int ID { get; set; }
        public int EmployeeNumber { get; set; }
        public int PayrollNumber { get; set; }
    }
}
