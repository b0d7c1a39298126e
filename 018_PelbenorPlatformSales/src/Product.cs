/*
 * Defines the product entity, extending PlatformBaseEntity, that is serialized as JSON with
 * Newtonsoft. Most values are nullable, so an absent field stays null instead of becoming zero or
 * false; V3KontoAvgiftPliktig_1 and Type are plain ints and default to 0.
 */
using Newtonsoft.Json;
using System;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Sales
{
    public class Product : PlatformBaseEntity
    {
        /// <summary>
        /// Newtonsoft.Json skips this property when serializing and deserializing, so
        /// V3ArticleNumber is only set and read in code.
        /// </summary>
        [JsonIgnore]
        public string V3ArticleNumber { get; set; }
        public int V3KontoAvgiftPliktig_1 { get; set; }
        public decimal? AverageCost { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public int? DefaultVatTypeAccountsID { get; set; }
        public decimal? PriceExVat { get; set; }
        public decimal? CostPrice { get; set; }
        public DateTime? CreatedAt { get; set; }
        public bool? CalculateGrossPriceBasedOnNetPrice { get; set; }
        public string ExternalProductNumber { get; set; }
        public int? VariansParentID { get; set; }
        public decimal? PriceIncVat { get; set; }
        public string Unit { get; set; }
        public string Description { get; set; }
        public int? DefaultProductCategoryID { get; set; }
        public string Name { get; set; }

        public object ImageFileID { get; set; }
        public decimal? ListPrice { get; set; }
        public int? StatusCode { get; set; }
        public int? AccountID { get; set; }
        public string PartName { get; set; }
        public int Type { get; set; }
        public int? VatTypeID { get; set; }
    }
}
