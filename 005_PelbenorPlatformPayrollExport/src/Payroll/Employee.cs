using System;
using System.Collections.Generic;

namespace Pelbenor.Platform.Payroll
{
    /// <summary>An employee on the platform (api/biz/employees), with its business relation.</summary>
    public class Employee : Extendable
    {
        public int EmployeeNumber { get; set; }
        public string SocialSecurityNumber { get; set; }
        /// <summary>"0" not chosen, "1" woman, "2" man.</summary>
        public string Sex { get; set; }
        public DateTime BirthDate { get; set; }
        public int SubEntityID { get; set; }
        public string InternationalID { get; set; }
        public string InternasjonalIDType { get; set; }
        public string InternasjonalIDCountry { get; set; }
        public PaymentInterval PaymentInterval { get; set; }
        public string FreeText { get; set; }
        public BusinessRelation BusinessRelationInfo { get; set; }
        public List<Employment> Employments { get; set; }
    }

    /// <summary>How often the employee is paid; Standard follows the company's setting.</summary>
    public enum PaymentInterval
    {
        Standard = 0,
        Monthly = 1,
        Biweekly = 2,
        Weekly = 3
    }

    /// <summary>Name and default contact details of a person or company.</summary>
    public class BusinessRelation
    {
        public string Name { get; set; }
        public Address InvoiceAddress { get; set; }
        public Phone DefaultPhone { get; set; }
        public Email DefaultEmail { get; set; }
        public BankAccount DefaultBankAccount { get; set; }
    }

    public class Address
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
    }

    public class Phone
    {
        public string Number { get; set; }
        public string CountryCode { get; set; }
    }

    public class Email
    {
        public string EmailAddress { get; set; }
    }

    public class BankAccount
    {
        public string AccountNumber { get; set; }
        public string IBAN { get; set; }
        /// <summary>"employee" for an employee's salary account.</summary>
        public string BankAccountType { get; set; }
        /// <summary>0 when the bank is not in the platform's bank register.</summary>
        public int BankID { get; set; }
    }
}
