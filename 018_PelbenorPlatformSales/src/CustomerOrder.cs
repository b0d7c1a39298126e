/*
 * Data model for a sales order and its lines, serialized with Newtonsoft.Json. The V3-prefixed
 * values and CustomerKeyData are JsonIgnore, so they ride along with the order in memory and are
 * neither sent nor read back. The remaining members map to the order's JSON fields. The nested
 * Customer, the Items list of Item lines and the dimension and custom-value objects travel in the
 * same payload.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Sales
{

    /// <summary>
    /// This class has no base class, unlike Customer, so every serialized member is declared here.
    /// </summary>
    public class CustomerOrder
    {
        #region V3Meta
        /// <summary>
        /// Debitor nr (fra V3)
        /// </summary>
        [JsonIgnore]
        public int V3CustomerAccountNumber { get; set; }
        
        /// <summary>
        /// Nummer i serien (fra V3)
        /// </summary>
        [JsonIgnore]
        public int V3OrderNumber { get; set; }

        /// <summary>
        /// Status (fra V3)
        /// </summary>
        [JsonIgnore]
        public int V3StatusCode { get; set; }

        /// <summary>
        /// Debitorens orgnr v3
        /// </summary>
        [JsonIgnore]
        public string V3OrgNumber { get; set; }
        
        /// <summary>
        /// The ten V3Dim values default to 0. An order with no dimension data set therefore reads 0
        /// in each of them instead of needing a null check.
        /// </summary>
        [JsonIgnore]
        public int V3Dim1 { get; set; } = 0;

        [JsonIgnore]
        public int V3Dim2 { get; set; } = 0;

        [JsonIgnore]
        public int V3Dim3 { get; set; } = 0;

        [JsonIgnore]
        public int V3Dim4 { get; set; } = 0;

        [JsonIgnore]
        public int V3Dim5 { get; set; } = 0;

        [JsonIgnore]
        public int V3Dim6 { get; set; } = 0;

        [JsonIgnore]
        public int V3Dim7 { get; set; } = 0;

        [JsonIgnore]
        public int V3Dim8 { get; set; } = 0;

        [JsonIgnore]
        public int V3Dim9 { get; set; } = 0;

        [JsonIgnore]
        public int V3Dim10 { get; set; } = 0;
        #endregion V3Meta
       
        /// <summary>
        /// Used to write limited set of data from origin to sales after each GET
        /// </summary>
        [JsonIgnore]
        public CustomerSlim CustomerKeyData { get; set; }
        
        /// <summary>
        /// ID is nullable, unlike Item.ID, so an order object can have no ID at all. _createguid
        /// sits beside it as a plain string.
        /// </summary>
        public int? ID { get; set; }
        public string _createguid { get; set; }
        public int? AccrualID { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// JsonConverterAttribute passes the extra argument to the converter's constructor.
        /// CreatedAt passes an empty string, while DeliveryDate and OrderDate pass yyyy-MM-dd, so
        /// editing one of these strings changes how DynamicDateTimeConverter handles that date.
        /// </summary>
        [JsonConverter(typeof(DynamicDateTimeConverter), "")]
        public DateTime? CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public int CreditDays { get; set; }
        public int? CurrencyCodeID { get; set; }
        public decimal CurrencyExchangeRate { get; set; }
        public int? CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string CustomerOrgNumber { get; set; }
        public string CustomerPerson { get; set; }
        public int? DefaultSellerID { get; set; }
        public bool Deleted { get; set; }
        [JsonConverter(typeof(DynamicDateTimeConverter), "yyyy-MM-dd")]
        public DateTime? DeliveryDate { get; set; }
        public string DeliveryMethod { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryTerm { get; set; }
        /// <summary>
        /// DeliveryTermsID and DistributionPlanID are strings, whereas PaymentTermsID below is
        /// int?, so their JSON values bind as text.
        /// </summary>
        public string DeliveryTermsID { get; set; }
        public string DistributionPlanID { get; set; }
        public string EmailAddress { get; set; }
        public string FreeTxt { get; set; }
        public string InternalNote { get; set; }
        public string InvoiceAddressLine1 { get; set; }
        public string InvoiceAddressLine2 { get; set; }
        public string InvoiceAddressLine3 { get; set; }
        public string InvoiceCity { get; set; }
        public string InvoiceCountry { get; set; }
        public string InvoiceCountryCode { get; set; }
        public string InvoicePostalCode { get; set; }
        public string InvoiceReceiverName { get; set; }        
        /// <summary>
        /// OrderDate is the only non-nullable date here. An order built without setting it holds
        /// DateTime.MinValue, and that value goes to the converter when serializing.
        /// </summary>
        [JsonConverter(typeof(DynamicDateTimeConverter), "yyyy-MM-dd")]
        public DateTime OrderDate { get; set; }
        public string OrderNumber { get; set; }
        public int? OrderNumberSeriesID { get; set; }
        public string OurReference { get; set; }
        public decimal PayableRoundingAmount { get; set; }
        public decimal PayableRoundingCurrencyAmount { get; set; }
        public int? PaymentInfoTypeID { get; set; }
        public string PaymentTerm { get; set; }
        public int? PaymentTermsID { get; set; }
        public string PrintStatus { get; set; }
        public bool ReadyToInvoice { get; set; }
        public string Requisition { get; set; }
        public decimal RestAmountCurrency { get; set; }
        public decimal RestExclusiveAmountCurrency { get; set; }
        public string SalesPerson { get; set; }
        public string ShippingAddressLine1 { get; set; }
        public string ShippingAddressLine2 { get; set; }
        public string ShippingAddressLine3 { get; set; }
        public string ShippingCity { get; set; }
        public string ShippingCountry { get; set; }
        public string ShippingCountryCode { get; set; }
        public string ShippingPostalCode { get; set; }
        public string StatusCode { get; set; }
        public string SupplierOrgNumber { get; set; }
        public decimal TaxExclusiveAmount { get; set; }
        public decimal TaxExclusiveAmountCurrency { get; set; }
        public decimal TaxInclusiveAmount { get; set; }
        public decimal TaxInclusiveAmountCurrency { get; set; }


        public bool? UpdateCurrencyAmountsOnDateChange { get; set; }
        public bool? UpdateCurrencyOnToInvoice { get; set; }
        /// <summary>
        /// UpdatedAt is a string, not a DateTime? like CreatedAt, so it does not go through
        /// DynamicDateTimeConverter.
        /// </summary>
        public string UpdatedAt { get; set; }
        public string UpdatedBy { get; set; }
        public int? UseReportID { get; set; }
        public decimal? VatTotalsAmount { get; set; }
        public decimal? VatTotalsAmountCurrency { get; set; }
        public string YourReference { get; set; }
        /// <summary>
        /// Accrual, PaymentTerms, DeliveryTerms and OrderDistributionPlan are typed object and
        /// accept any JSON shape; their matching ID members are the typed references.
        /// </summary>
        public object Accrual { get; set; }
        public object PaymentTerms { get; set; }
        public object DeliveryTerms { get; set; }
        public int? DefaultDimensionsID { get; set; }
        public LinkedDimensions DefaultDimensions { get; set; }
        public Customer Customer { get; set; }
        /// <summary>
        /// Order lines, null unless the JSON or a caller fills the list.
        /// </summary>
        public List<Item> Items { get; set; }
        /// <summary>
        /// DefaultSeller is a string, while DefaultSellerID above holds the numeric reference.
        /// </summary>
        public string DefaultSeller { get; set; }
        public object OrderDistributionPlan { get; set; }        
        public CustomValues CustomValues { get; set; }
    }
}
