/*
 * Data model for one order line, serialized with Newtonsoft.Json as an element of
 * CustomerOrder.Items. The V3-prefixed members are JsonIgnore and ride along only in memory. The
 * rest map to the line's JSON fields, including quantity, discount, VAT and sum amounts in both
 * base and currency form.
 */
using System;
using Newtonsoft.Json;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Sales
{

    public class Item
    {
        #region V3Meta

        /// <summary>
        /// Each JsonIgnore member keeps its default after deserializing and never appears in the
        /// outgoing JSON. A value set here reaches the server only if it is copied into a
        /// serialized field.
        /// </summary>
        [JsonIgnore]
        public int V3OrderNumber { get; set; }
        [JsonIgnore]
        public string V3ArticleNumber { get; set; }
        [JsonIgnore]
        public int V3Account { get; set; }

        [JsonIgnore]
        public int V3VATSalesCode { get; set; }

        /// <summary>
        /// V3AboFastAntall and V3Price are decimal, like NumberOfItems and the prices below, so
        /// fractional quantities and amounts keep their exact value.
        /// </summary>
        [JsonIgnore]
        public decimal V3AboFastAntall { get; set; }
        
        [JsonIgnore]
        public int V3AboID { get; set; }

        [JsonIgnore]
        public int V3AvregnID { get; set; }

        [JsonIgnore]
        public decimal V3Price { get; set; }
        
        #region V3DimensionStuff
        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public int V3Dim1 { get; set; } = 0;

        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public int V3Dim2 { get; set; } = 0;

        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public int V3Dim3 { get; set; } = 0;

        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public int V3Dim4 { get; set; } = 0;

        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public int V3Dim5 { get; set; } = 0;

        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public int V3Dim6 { get; set; } = 0;

        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public int V3Dim7 { get; set; } = 0;

        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public int V3Dim8 { get; set; } = 0;

        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public int V3Dim9 { get; set; } = 0;

        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public int V3Dim10 { get; set; } = 0;
        #endregion V3DimensionStuff

        /// <summary>
        /// Meta fra V3
        /// </summary>
        [JsonIgnore]
        public string V3LineGUID { get; set; }
        
        /// <summary>
        /// Like the other JsonIgnore ints, V3Komp_level reads 0 unless code sets it.
        /// </summary>
        [JsonIgnore]
        public int V3Komp_level { get; set; }
        #endregion V3Meta

        /// <summary>
        /// ID is a plain int, so a line without an ID serializes as 0, unlike CustomerOrder.ID,
        /// which can be null.
        /// </summary>
        public int ID { get; set; }
        public string _createguid { get; set; }
        public int? AccountID { get; set; }
        public bool CalculateGrossPriceBasedOnNetPrice { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// CreatedAt is a string while UpdatedAt and VatDate are DateTime?, and none of them has a
        /// DynamicDateTimeConverter attribute, unlike the order's dates.
        /// </summary>
        public string CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public int? CurrencyCodeID { get; set; }
        public decimal CurrencyExchangeRate { get; set; }
        public int? CustomerOrderID { get; set; }
        /// <summary>
        /// Deleted is bool? here but bool on CustomerOrder, so a line can carry no deleted flag at
        /// all.
        /// </summary>
        public bool? Deleted { get; set; }
        public int? DimensionsID { get; set; }
        public decimal Discount { get; set; }
        public decimal DiscountCurrency { get; set; }
        public decimal DiscountPercent { get; set; }
        public int? ItemSourceID { get; set; }
        public string ItemText { get; set; }
        /// <summary>
        /// Quantity and every price, discount and sum below are decimal. None is computed in this
        /// class, so totals such as SumTotalIncVat hold whatever the JSON or a caller supplies.
        /// </summary>
        public decimal NumberOfItems { get; set; }
        public decimal PriceExVat { get; set; }
        public decimal PriceExVatCurrency { get; set; }
        public decimal PriceIncVat { get; set; }
        public bool PriceSetByUser { get; set; }
        public int? ProductID { get; set; }
        public bool ReadyToInvoice { get; set; }
        public int SortIndex { get; set; }
        public int StatusCode { get; set; }
        
        public decimal SumTotalExVat { get; set; }
        public decimal SumTotalExVatCurrency { get; set; }
        public decimal SumTotalIncVat { get; set; }
        public decimal SumTotalIncVatCurrency { get; set; }
        public decimal SumVat { get; set; }
        public decimal SumVatCurrency { get; set; }
        public string Unit { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? VatDate { get; set; }
        public decimal VatPercent { get; set; }
        public int? VatTypeID { get; set; }
        /// <summary>
        /// This is the line's own LinkedDimensions object, next to DimensionsID above.
        /// </summary>
        public LinkedDimensions Dimensions { get; set; }
        public string ItemSource { get; set; }
        public CustomValues CustomValues { get; set; }

    }
}
