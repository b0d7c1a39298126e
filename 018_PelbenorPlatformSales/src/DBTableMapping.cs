/*
 * Registers column-to-property mappings with DBTableMapper so values from named columns can be set
 * onto CustomerOrder, Item and V3Article objects. Each Register method creates a fresh mapper for
 * one type, configures it with a fluent chain and ends the chain with RegisterMappingForType.
 * Nothing is stored in fields, so the class holds no state between calls. Order and item columns
 * are listed one by one with explicit conversions, while the article mapping is left to
 * AutoBuildMapping.
 */
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;

namespace Pelbenor.Platform.Sales
{
    /// <summary>
    /// All members are static, so callers use the type name and an instance would carry nothing.
    /// </summary>
    internal class DBTableMapping
    {

        #region múltiplos mapeamentos
        /// <summary>
        /// Registers orders with their items first, then articles; calling it again repeats both
        /// registrations with newly built mappers.
        /// </summary>
        public static void RegisterMappingForAllTypes()
        {
            RegisterOrderMapping();
            RegisterProductMapping();
        }
        #endregion

        #region produtos
        //Mapping Produto
        public static void RegisterProductMapping()
        {
            // The mapper is a local that goes out of scope after registration; nothing in this
            // class keeps a reference to it.
            var updateMapping = new DBTableMapper<V3Article>();

            // No column setters are given for V3Article; the mapping is left to
            // AutoBuildMapping(true), whose returned mapper lets RegisterMappingForType follow
            // directly.
            updateMapping.AutoBuildMapping(true)
                .RegisterMappingForType();
        }
        #endregion

        #region Pedidos
        /// <summary>
        /// Builds two mappers, one for CustomerOrder headers and one for Item lines. Each column
        /// name is paired with a setter that converts the raw value v and assigns it to the target
        /// c or i.
        /// </summary>
        public static void RegisterOrderMapping()
        {
            var updateMapping = new DBTableMapper<CustomerOrder>();

            // Text columns go through SafeToString and whole numbers through
            // PELBENORConvert.ToInt. Date columns use ToDate, but Ordredato alone unwraps the
            // result with .Value, so OrderDate cannot stay empty like CreatedAt or DeliveryDate,
            // and a value that converts to no date throws. PlatformOrderID fills the entity ID,
            // and dim1 to dim10 fill V3Dim1 to V3Dim10.
            updateMapping.AddReadOnlyMapping("Registreringsdato", (c, v) => c.CreatedAt = PELBENORConvert.ToDate(v))
                        .AddReadOnlyMapping("Kommentarer", (c, v) => c.Comment = v.SafeToString())
                        .AddReadOnlyMapping("KredittDg", (c, v) => c.CreditDays = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("Leveringsdato", (c, v) => c.DeliveryDate = PELBENORConvert.ToDate(v))
                        .AddReadOnlyMapping("Ordredato", (c, v) => c.OrderDate = PELBENORConvert.ToDate(v).Value)
                        .AddReadOnlyMapping("Vaar_Ref", (c, v) => c.OurReference = v.SafeToString())
                        .AddReadOnlyMapping("Deres_Ref", (c, v) => c.YourReference = v.SafeToString())
                        .AddReadOnlyMapping("Fritekst", (c, v) => c.FreeTxt = v.SafeToString())
                        .AddReadOnlyMapping("transportmaate", (c, v) => c.DeliveryName = v.SafeToString())
                        .AddReadOnlyMapping("status", (c, v) => c.V3StatusCode = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("PlatformOrderID", (c, v) => c.ID = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("Kundenr", (c, v) => c.V3CustomerAccountNumber = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("MVANr", (c, v) => c.CustomerOrgNumber = v.SafeToString())
                        .AddReadOnlyMapping("KundeNavn", (c, v) => c.CustomerName = v.SafeToString())
                        .AddReadOnlyMapping("MVANr", (c, v) => c.V3OrgNumber = v.SafeToString())
                        .AddReadOnlyMapping("Ordrenr", (c, v) => c.V3OrderNumber = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("DebitorRekvisisjon", (c, v) => c.Requisition = v.SafeToString())
                        .AddReadOnlyMapping("dim1", (c, v) => c.V3Dim1 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim2", (c, v) => c.V3Dim2 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim3", (c, v) => c.V3Dim3 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim4", (c, v) => c.V3Dim4 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim5", (c, v) => c.V3Dim5 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim6", (c, v) => c.V3Dim6 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim7", (c, v) => c.V3Dim7 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim8", (c, v) => c.V3Dim8 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim9", (c, v) => c.V3Dim9 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim10", (c, v) => c.V3Dim10 = PELBENORConvert.ToInt(v))
                        .RegisterMappingForType();


            // Item lines get their own mapper; their lower-case "ordrenr" column fills
            // V3OrderNumber, the same property the header fills from "Ordrenr".
            var itemMapping = new DBTableMapper<Item>();

            // Quantity, price, discount, VAT percent and AboFastAntall use ToDecimal so fractions
            // survive, whereas account numbers, codes, IDs and Komp_level go through ToInt.
            // LineGUID stays a string. The dim columns repeat the header's dimension mapping one
            // to one.
            itemMapping.AddReadOnlyMapping("Varenr", (i, v) => i.V3ArticleNumber = v.SafeToString())
                        .AddReadOnlyMapping("PlatformProductID", (i, v) => i.ProductID = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("varetekst", (i, v) => i.ItemText = v.SafeToString())
                        .AddReadOnlyMapping("Antall", (i, v) => i.NumberOfItems = PELBENORConvert.ToDecimal(v))
                        .AddReadOnlyMapping("Pris", (i, v) => i.V3Price = PELBENORConvert.ToDecimal(v))
                        .AddReadOnlyMapping("rabatt", (i, v) => i.DiscountPercent = PELBENORConvert.ToDecimal(v))
                        .AddReadOnlyMapping("kontonr", (i, v) => i.V3Account = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("PlatformAccountID", (i, v) => i.AccountID = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("V3VATSalesCode", (i, v) => i.V3VATSalesCode = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("momsprosent", (i, v) => i.VatPercent = PELBENORConvert.ToDecimal(v))
                        .AddReadOnlyMapping("ordrenr", (i, v) => i.V3OrderNumber = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim1", (i, v) => i.V3Dim1 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim2", (i, v) => i.V3Dim2 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim3", (i, v) => i.V3Dim3 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim4", (i, v) => i.V3Dim4 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim5", (i, v) => i.V3Dim5 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim6", (i, v) => i.V3Dim6 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim7", (i, v) => i.V3Dim7 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim8", (i, v) => i.V3Dim8 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim9", (i, v) => i.V3Dim9 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("dim10", (i, v) => i.V3Dim10 = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("AboFastAntall", (i, v) => i.V3AboFastAntall = PELBENORConvert.ToDecimal(v))
                        .AddReadOnlyMapping("AboID", (i, v) => i.V3AboID = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("AB_AVREGNID", (i, v) => i.V3AvregnID = PELBENORConvert.ToInt(v))
                        .AddReadOnlyMapping("LineGUID", (i, v) => i.V3LineGUID = v.SafeToString())
                        .AddReadOnlyMapping("Komp_level", (i, v) => i.V3Komp_level = PELBENORConvert.ToInt(v))
                        .RegisterMappingForType();
        }
        #endregion

    }
}
