/*
 * Plain data models for a customer record and the objects nested in it, bound to and from JSON by
 * Newtonsoft.Json with no logic of their own. Customer holds the customer card in Info. Info in
 * turn holds typed address, phone and email objects. Customer links its distribution settings
 * through Distributions. Defaultseller stands alone, and none of the other classes here refers to
 * it. Values marked JsonIgnore live only in memory and never cross the JSON boundary.
 */
using System;
using Pelbenor.Platform.Models;
using Newtonsoft.Json;

namespace Pelbenor.Platform.Sales
{

    /// <summary>
    /// Members declared here come in addition to those inherited from PlatformBaseEntity.
    /// </summary>
    public class Customer : PlatformBaseEntity
    {

        /// <summary>
        /// Newtonsoft.Json skips this in both directions, so it is never written to the outgoing
        /// JSON and stays 0 after deserializing; it only holds a value if code sets it after
        /// reading a customer.
        /// </summary>
        [JsonIgnore]
        public int V3CustomerNumber { get; set; }
        /// <summary>
        /// This is the serialized customer number, separate from the in-memory V3CustomerNumber
        /// above. CustomerLookup matches on the same server field.
        /// </summary>
        public int CustomerNumber { get; set; }

        /// <summary>
        /// Typed as object, like Account below, so any JSON value (null, number, string or object)
        /// binds without a conversion error; callers must check the runtime type before using it.
        /// </summary>
        public object CustomerNumberKidAlias { get; set; }
        public int BusinessRelationID { get; set; }
        public string OrgNumber { get; set; }
        public string SocialSecurityNumber { get; set; }
        public bool IsPrivate { get; set; }
        public int? CreditDays { get; set; }
        public int? DefaultDistributionsID { get; set; }
        /// <summary>
        /// This nested object travels alongside the nullable DefaultDistributionsID, and neither is
        /// filled in from the other here.
        /// </summary>
        public Distributions Distributions { get; set; }
        public int? PaymentTermsID { get; set; }
        public int? DeliveryTermsID { get; set; }
        public string WebUrl { get; set; }
        public string GLN { get; set; }
        public string PeppolAddress { get; set; }
        public string EfakturaIdentifier { get; set; }
        public string EInvoiceAgreementReference { get; set; }
        public int? CustomerInvoiceReminderSettingsID { get; set; }
        public bool DontSendReminders { get; set; }
        public int? CurrencyCodeID { get; set; }
        public string CurrencyCode { get; set; }
        /// <summary>
        /// These are three related values: a nullable account ID, a nullable int and a non-nullable
        /// decimal that is 0 when the JSON omits it.
        /// </summary>
        public int? AcceptableDelta4CustomerPaymentAccountID { get; set; }
        public int? AcceptableDelta4CustomerPaymentAccount { get; set; }
        public decimal AcceptableDelta4CustomerPayment { get; set; }
        public int SubAccountNumberSeriesID { get; set; }
        public int? DefaultSellerID { get; set; }
        public string ReminderEmailAddress { get; set; }
        public object Account { get; set; }
        public int? DefaultCustomerInvoiceReportID { get; set; }
        public int? DefaultCustomerOrderReportID { get; set; }
        public int? DefaultCustomerQuoteReportID { get; set; }
        public int? FactoringNumber { get; set; }
        public bool AvtaleGiro { get; set; }
        public bool AvtaleGiroNotification { get; set; }
        public int StatusCode { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// Starts as an empty Info, so a newly constructed Customer can have Info.Name and the
        /// other card fields set without a null check.
        /// </summary>
        public Info Info { get; set; } = new Info();
    }

    /// <summary>
    /// Customer card information
    /// </summary>
    public class Info
    {        
        public int ID { get; set; }
        public bool? Deleted { get; set; }
        public int? DefaultBankAccountID { get; set; }
        public string Name { get; set; }
        public int? ShippingAddressID { get; set; }
        public int? StatusCode { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public int? DefaultEmailID { get; set; }
        public string CreatedBy { get; set; }
        public int? InvoiceAddressID { get; set; }
        public int? DefaultPhoneID { get; set; }
        public int? DefaultContactID { get; set; }
        public DateTime? CreatedAt { get; set; }
        public string DefaultContact { get; set; }
        /// <summary>
        /// The collections are plain string arrays, while the default address, phone and email
        /// below are typed objects; the arrays stay null unless the JSON or a caller supplies them.
        /// </summary>
        public string[] Contacts { get; set; }
        public string[] Addresses { get; set; }
        public string[] Phones { get; set; }
        public string[] Emails { get; set; }
        public string[] BankAccounts { get; set; }
        public AddressInfo InvoiceAddress { get; set; }
        public AddressInfo ShippingAddress { get; set; }
        public PhoneInfo DefaultPhone { get; set; }
        public EmailInfo DefaultEmail { get; set; }
        /// <summary>
        /// This holds a nullable int, next to DefaultBankAccountID, rather than a bank account
        /// object.
        /// </summary>
        public int? DefaultBankAccount { get; set; }
    }

    /// <summary>
    /// One address of a customer card, used for both Info.InvoiceAddress and Info.ShippingAddress.
    /// </summary>
    public class AddressInfo
    {
        public int ID { get; set; }
        public string _createguid { get; set; }
        public string _guid { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        /// <summary>
        /// The underscore-named members _createguid, _guid and _isDirty are ordinary properties
        /// that nothing in these models sets or reads, so their values come only from JSON or
        /// callers. The same holds in PhoneInfo and EmailInfo.
        /// </summary>
        public bool _isDirty { get; set; }
    }

    public class PhoneInfo
    {
        public int ID { get; set; }
        public string _createguid { get; set; }
        public string _guid { get; set; }
        /// <summary>
        /// Type is a raw int with no enum in these models.
        /// </summary>
        public int Type { get; set; }
        public string Number { get; set; }
        public string CountryCode { get; set; }
        public string Description { get; set; }
        public bool _isDirty { get; set; }
    }

    public class EmailInfo
    {
        public int ID { get; set; }
        public string _createguid { get; set; }
        public string _guid { get; set; }
        public string EmailAddress { get; set; }
        public string Description { get; set; }
        public bool _isDirty { get; set; }
    }

    /// <summary>
    /// Every member except ID and Deleted is typed object, so each plan and plan ID accepts any
    /// JSON shape, and reading one needs a cast or type check.
    /// </summary>
    public class Distributions
    {
        public object CustomerInvoiceDistributionPlanID { get; set; }
        public object CustomerInvoiceDistributionPlan { get; set; }
        public object CustomerOrderDistributionPlanID { get; set; }
        public object CustomerOrderDistributionPlan { get; set; }
        public object CustomerQuoteDistributionPlanID { get; set; }
        public object CustomerQuoteDistributionPlan { get; set; }
        public object CustomerInvoiceReminderDistributionPlanID { get; set; }
        public object CustomerInvoiceReminderDistributionPlan { get; set; }
        public object PayCheckDistributionPlanID { get; set; }
        public object PayCheckDistributionPlan { get; set; }
        public object AnnualStatementDistributionPlanID { get; set; }
        public object AnnualStatementDistributionPlan { get; set; }
        public object StatusCode { get; set; }
        public object CustomValues { get; set; }
        public int ID { get; set; }
        public bool Deleted { get; set; }
        public object CreatedAt { get; set; }
        public object UpdatedAt { get; set; }
        public object CreatedBy { get; set; }
        public object UpdatedBy { get; set; }
    }

    /// <summary>
    /// This seller record has its own ID, EmployeeID and UserID. CustomValues is its only strongly
    /// typed nested object, and fields of unknown shape are typed object.
    /// </summary>
    public class Defaultseller
    {
        public CustomValues CustomValues { get; set; }
        public bool Deleted { get; set; }
        public string Name { get; set; }
        public object StatusCode { get; set; }
        public object DefaultDimensionsID { get; set; }
        public int EmployeeID { get; set; }
        public object TeamID { get; set; }
        public int ID { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string CreatedBy { get; set; }
        public int UserID { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
