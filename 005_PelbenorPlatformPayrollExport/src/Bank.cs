/*
 * Holds a bank record as the platform's bank lookup returns it. Its Address, Phone and Email types
 * come from the payroll namespace through the aliases below. BankAccountValidator copies its ID
 * into a BankAccount.
 */
namespace Pelbenor.Platform.PayrollExport;
using Address = Pelbenor.Platform.Payroll.Address;
using Phone = Pelbenor.Platform.Payroll.Phone;
using Email = Pelbenor.Platform.Payroll.Email;

public class Bank
{
    public string CreatedBy { get; set; } = default!;

    public string Name { get; set; } = default!;

    public int StatusCode { get; set; }

    public string BIC { get; set; } = default!;

    public int PhoneID { get; set; }

    public DateTime CreatedAt { get;set; } = default!;

    public string Web { get; set; } = default!;

    public int AddressID { get; set; }

    public string InitialBIC { get; set; } = default!;

    public bool Deleted { get; set; }

    public string BankCode { get; set; } = default!;

    public int EmailID { get; set; }

    public int ID { get; set; }

    public DateTime UpdatedAt { get; set; } = default!;

    public string UpdatedBy { get; set; } = default!;

    public Address Address { get; set; } = default!;

    public Phone Phone { get; set; } = default!;

    public Email Email { get; set; } = default!;

    public CustomValues CustomValues { get; set; } = default!;
}
