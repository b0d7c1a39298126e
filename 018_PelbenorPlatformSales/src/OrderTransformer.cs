/*
 * Converts orders stored in the V3 database into platform CustomerOrder models and checks whether
 * each one can be uploaded. LoadFromV3 queries order heads, then queries all their lines in one
 * batch and groups them per order by order number. For each order it looks up the customer and web
 * keys, maps dimensions and VAT codes, and rewrites the lines: license-key text lines and
 * component lines are dropped, and each subscription line gets a licence/period comment.
 * IsValidForSend then reads the IDs and mapping errors that were filled in and returns one Ok or
 * Error result per check. Progress is reported through the base class while loading.
 */
using Newtonsoft.Json;
using Pelbenor.BizFactory.Context;
using Pelbenor.BizFactory.Context.Impl;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;
using Pelbenor.Platform;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.Sales.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.Platform.NorraVia;
using Item = Pelbenor.Platform.Sales.Item;

namespace Pelbenor.Platform.Sales
{
    public class OrderTransformer : ProgressReportingTransformerBase, IProgressReportingEntityTansformer, IV3EntityTransformer, IV3NumberSeriesEntityTransformer
    {
        /// <summary>
        /// Loads order heads from SQL rows, using the mapping that the static constructor
        /// registers.
        /// </summary>
        private DBTableMapper<CustomerOrder> _headModelMapper;
        /// <summary>
        /// Loads order lines from the SQL built in GetLines.
        /// </summary>
        private DBTableMapper<Item> _lineModelMapper;
        /// <summary>
        /// Runs once before the first instance is created, so the order mapping is registered
        /// before either mapper loads any rows.
        /// </summary>
        static OrderTransformer()
        {
            DBTableMapping.RegisterOrderMapping();
        }

        public OrderTransformer() : base()
        {
            _headModelMapper = new DBTableMapper<CustomerOrder>();
            _lineModelMapper = new DBTableMapper<Item>();
        }

        public string APIRoute
        {
            get { return "api/biz/orders"; }
        }

        public int NumberSeriesType
        {
            get { return 2; }
        }



        public string EntityDisplayName
        {
            get { return "Ordre"; }
        }

        public string EntityName { get { return "Ordre"; } }

        public string V3KeyDisplayName
        {
            get { return "Ordrenummer"; }
        }

        /// <summary>
        /// For a positive series ID the OrderNumber is cleared; for zero or a negative value the V3
        /// order number, as a string, is used as OrderNumber. A non-CustomerOrder argument throws
        /// ArgumentException.
        /// </summary>
        public void SetNumberseriesID(object entity, int seriesID)
        {
            var order = entity as CustomerOrder;
            if (order == null)
            {
                throw new ArgumentException("Can not set numberseries on customer order. Param is null/missing");
            }
            order.OrderNumber = seriesID > 0 ? null : order.V3OrderNumber.ToString();
            order.OrderNumberSeriesID = seriesID;
        }

        /// <summary>
        /// Always reports a numeric key. Returns 0 instead of throwing when the entity is not a
        /// CustomerOrder.
        /// </summary>
        public object GetV3Key(object entity, out bool isNumeric)
        {
            isNumeric = true;
            var order = entity as CustomerOrder;
            if (order == null)
            {
                return 0;                
            }
            return order.V3OrderNumber;
        }


        /// <summary>
        /// Builds one Ok or Error entry for each check. The component check adds an entry only on
        /// error, and the org-number check runs only when customer data was found. Any exception,
        /// including the ArgumentException for a non-order, is caught and added as a single error
        /// entry, so the method never throws. webID stays 0 for a null entity or a missing ID.
        /// </summary>
        public List<TransformValidationResult> IsValidForSend(object entity, out int webID)
        {
            webID = 0;
            var result = new List<TransformValidationResult>();
            try
            {
                var order = entity as CustomerOrder;
                if (order == null)
                {
                    throw new ArgumentException("Can not validate CustomerOrder. Object is null");
                }

                webID = order.ID.HasValue ? order.ID.Value : 0;

                // Only status 0 or 110200 passes. Any other code is reported with its description
                // from group 1102, falling back to "ukjent".
                if (order.V3StatusCode != 0 && order.V3StatusCode != 110200)
                {
                    var orderstatus = V3StatusCodeHelper.GetStatusCodeDescription(1102, order.V3StatusCode, "ukjent");
                    result.Add(TransformValidationResult.Error($"Kan ikke laste opp ordre med status {orderstatus} (statuskode: {order.V3StatusCode})"));
                }
                else
                {
                    result.Add(TransformValidationResult.Ok("Ordrestatus er \"Registrert\""));
                }

                // CustomerID is set by LoadFromV3 only when the customer lookup returned data, so
                // a missing customer shows up here.
                if (!order.CustomerID.HasNonZeroValue())
                {
                    result.Add(TransformValidationResult.Error($"Kunde {order.V3CustomerAccountNumber} eksisterer ikke på web klient"));
                }
                else
                {
                    result.Add(TransformValidationResult.Ok("Kunde ble funnet på webklient"));
                }

                // DefaultDimensions is assigned only when no existing dimension combination was
                // found. A MappingError on it means the head dimensions could not be linked.
                if (!string.IsNullOrWhiteSpace(order.DefaultDimensions?.MappingError))
                {
                    result.Add(TransformValidationResult.Error(order.DefaultDimensions.MappingError));
                }
                else
                {
                    result.Add(TransformValidationResult.Ok("Dimensjonskobling på ordrehode er ok"));
                }

                // Check products
                if (order.Items.Any(i => !i.AccountID.HasNonZeroValue() && i.V3ArticleNumber != "***"))                
                {
                    // Lines with article number "***" are comment lines and are excluded from the
                    // account, VAT and product checks. If any unmatched line has V3 account 0, a
                    // generic error is reported instead of a list of account numbers.
                    var missingAccountItems = order.Items.Where(i => !i.AccountID.HasNonZeroValue() && i.V3ArticleNumber != "***");
                    var missingAccounts = missingAccountItems.Select(i => i.V3Account);
                    if (missingAccounts.Any(a => a == 0))
                    {
                        result.Add(TransformValidationResult.Error("Varelinjer uten konto ble funnet"));
                    }
                    else
                    {
                        result.Add(TransformValidationResult.Error("Varelinjer med konto " + string.Join(", ", missingAccounts) + " mangler tilsvarende konto i web klient"));
                    }
                }
                else
                {
                    result.Add(TransformValidationResult.Ok("Koblede kontoer på varelinjer ble funnet på webklient"));
                }

                // VatTypeID is filled only when VatCodeLookup found a code for the line's V3 sales
                // code.
                if (order.Items.Any(i => !i.VatTypeID.HasNonZeroValue() && i.V3ArticleNumber != "***"))
                {
                    var missingVatItems = order.Items.Where(i => !i.VatTypeID.HasNonZeroValue() && i.V3ArticleNumber != "***");
                    var missingVat = missingVatItems.Select(i => i.V3VATSalesCode);
                    result.Add(TransformValidationResult.Error("Varelinjer med salgskode(r) " + string.Join(", ", missingVat) + " mangler tilsvarende momskode i web klient"));
                }
                else
                {
                    result.Add(TransformValidationResult.Ok("Koblede momskoder ble funnet for alle varelinjer"));
                }

                // ProductID comes from the SQL link join or from the entity-link lookup in
                // LoadFromV3.
                if (order.Items.Any(i => !i.ProductID.HasNonZeroValue() && i.V3ArticleNumber != "***"))
                {
                    var missingProducts = order.Items.Where(i => !i.ProductID.HasNonZeroValue() && i.V3ArticleNumber != "***").Select(i => i.V3ArticleNumber);
                    result.Add(TransformValidationResult.Error("Ordre inneholder varer som ikke ble funnet på webklient. Gjelder varenr: " + string.Join(", ", missingProducts)));
                }
                else
                {
                    result.Add(TransformValidationResult.Ok("Alle varer ble funnet på webklient"));
                }
                
                // Check dimensions
                if (order.Items.Any(i => !string.IsNullOrWhiteSpace(i.Dimensions?.MappingError)))
                {
                    // Distinct collapses identical mapping errors from several lines into one
                    // mention.
                    var itemDimErrors = order.Items.Where(i => !string.IsNullOrWhiteSpace(i.Dimensions?.MappingError)).Select(i => i.Dimensions.MappingError).Distinct();
                    result.Add(TransformValidationResult.Error("Dimensjon på varelinje(r) mangler på web klient." + string.Join(", ", itemDimErrors)));
                }
                else
                {
                    result.Add(TransformValidationResult.Ok("Dimensjonskobling på varelinjer er ok"));
                }

                // Check if any Component items are present
                if (order.Items.Any(i => i.V3Komp_level > 0))
                {
                    // LoadFromV3 already removes component lines, so this only fires for orders
                    // whose items were set some other way.
                    result.Add(TransformValidationResult.Error("Ordre inneholder komponentvarer. Det er ikke støtte for dette i webklient"));
                }

                if (order.CustomerKeyData != null)
                {
                    var v3Orgnumber = SalesUtils.OnlyNumbers(order.V3OrgNumber);
                    // For a private customer with a social security number, that number is
                    // compared. Otherwise the org number is compared. Both sides pass through
                    // SalesUtils.OnlyNumbers before the comparison.
                    var webOrgNumber = order.CustomerKeyData.IsPrivate && !string.IsNullOrWhiteSpace(order.CustomerKeyData.SocialSecurityNumber) ? SalesUtils.OnlyNumbers(order.CustomerKeyData.SocialSecurityNumber) : SalesUtils.OnlyNumbers(order.CustomerKeyData.OrgNumber);
                    string errorMessage = null;
                    if (v3Orgnumber != webOrgNumber)
                    {
                        if (order.CustomerKeyData.IsPrivate)
                        {
                            errorMessage = "Kundens fødselsnummer i V3 stemmer ikke med fødselsnummer registrert på webklient. Verdi i V3: \"" + order.V3OrgNumber + "\". Web: \"" + order.CustomerKeyData.SocialSecurityNumber + "\"";
                        }
                        else
                        {
                            errorMessage = "Kundens org. nummer i V3 stemmer ikke med org nummer registert på webklient. Verdi i V3: \"" + order.V3OrgNumber + "\". Web: \"" + order.CustomerKeyData.OrgNumber + "\"";
                        }
                    }                   
                    // The error text names the field that was compared: the birth number for
                    // private customers, the org number for everyone else.
                    result.Add(errorMessage == null ? TransformValidationResult.Ok("Kundens org. nummer / fødselsnummer er likt i V3 og på webklient") : TransformValidationResult.Error(errorMessage));
                }
            }
            catch (Exception ex)
            {
                result.Add(TransformValidationResult.Error("Feil under validering av ordre: " + ex.GetAllMessages()));
            }

            return result;
        }

        /// <summary>
        /// Creates a token source that is never cancelled, so the overload below runs to
        /// completion.
        /// </summary>
        public async Task<IList> LoadFromV3(List<string> pkList, PlatformSession session)
        {
            var cancelSource = new CancellationTokenSource(); //just dummy
            return await LoadFromV3(pkList, session, cancelSource.Token);
        }

        /// <summary>
        /// Returns null when no order heads match or when cancellation is seen between orders.
        /// Otherwise it returns the order list. Exceptions raised while an order is being built are
        /// rethrown with that order number; earlier ones keep their original stack.
        /// </summary>
        public async Task<IList> LoadFromV3(List<string> pkList, PlatformSession session, CancellationToken cancelToken)
        {
            if (session == null)
            {
                throw new ArgumentException("session");
            }

            var currentOrderNo = 0;
            try
            {
                // With an empty pkList the header query selects every order with status 110200 or
                // a null status instead of specific numbers.
                string orderSql = BuildHeaderQuery(pkList, "ordrenr");
                OnTransformProgressChanged("Laster ordre hodeinformasjo", step: 1);
                var orders = this._headModelMapper.Load(orderSql);
                // Returning here avoids calling GetLines with an empty number list, which would
                // throw.
                if (orders.IsNullOrEmplty())
                {
                    return null;
                }

                OnTransformProgressChanged("Laster varelinjer", step: 1);
                // With no explicit keys, the line query uses the numbers of the heads just loaded.
                // This keeps heads and lines consistent.
                var orderNumbers = pkList.IsNullOrEmplty() ? orders.Select(o => o.V3OrderNumber.ToString()) : pkList;
                var lines = GetLines(orderNumbers);

                // The lookup helpers are created once per call and shared by all orders and lines
                // in the loop below.
                var customerLookup = new CustomerLookup(session);

                var dimMapper = new DimensionMapper();
                // The dimension mapping is loaded once here before any BuildLinkedDimensions call.
                dimMapper.LoadMapping();

                var entityLinkCache = new EntityLinkLookup(session);
                var vatHelper = new Pelbenor.Platform.Helpers.VatCodeLookup(session);

                for (var orderIndex = 0; orderIndex < orders.Count; orderIndex++)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    var order = orders[orderIndex];
                    currentOrderNo = order.V3OrderNumber;
                    OnTransformProgressChanged($"Bygger modell for ordre {order.V3OrderNumber}", step: orderIndex, maxStep: orders.Count);
                
                    // Every order calls the customer lookup, whether or not an earlier order had
                    // the same account number.
                    order.CustomerKeyData = await customerLookup.GetCustomer(order.V3CustomerAccountNumber);
                    if (order.CustomerKeyData != null)
                    {
                        order.CustomerName = order.CustomerKeyData.Name;
                        order.CustomerID = order.CustomerKeyData.ID;
                    }

                    // An existing combination is referenced by ID. Otherwise the built Dimensions
                    // object is attached, and any MappingError on it is reported by
                    // IsValidForSend.
                    var mappedOrderDimensions = await dimMapper.BuildLinkedDimensions(session, order.V3Dim1, order.V3Dim2, order.V3Dim3, order.V3Dim4, order.V3Dim5, order.V3Dim6, order.V3Dim7, order.V3Dim8, order.V3Dim9, order.V3Dim10);
                    if (mappedOrderDimensions.CombinationExists)
                    {
                        order.DefaultDimensionsID = mappedOrderDimensions.DimensionsID;
                    }
                    else
                    {
                        order.DefaultDimensions = mappedOrderDimensions.Dimensions;
                    }

                    order.InternalNote = "Overført fra V3";

                    //Set order lines
                    order.Items = lines.Where(l => l.V3OrderNumber == order.V3OrderNumber).ToList(); //we know all order heads are loaded, so we know all lines belonging to order is in _orderLines list


                    //iterate lines from the back so we dont get index problems when inserting/removing lines
                    for (var itemIndex = order.Items.Count() - 1; itemIndex >= 0; itemIndex--)
                    {                        
                        // Lines are walked from last to first. RemoveAt and Insert at itemIndex
                        // shift only lines that were already processed, so the next index,
                        // itemIndex - 1, still points at the line above. An inserted comment is
                        // never revisited.
                        var item = order.Items[itemIndex];

                        //Check if it is an empty line signifying start of a new license key
                        if(item.V3ArticleNumber == "***")
                        {                            
                            //Check if line is containing license text specfically, not just another text
                            if (item.ItemText.StartsWith("Lisensnøkkel:"))
                            {
                                //Comment only lines should be removed when we load the order into webklient
                                order.Items.RemoveAt(itemIndex);
                            }
                            // All other "***" text lines are kept unchanged and skip the product,
                            // VAT and dimension mapping below.
                            continue;
                        }

                        // Lines with a component level above 0 are removed before any lookups are
                        // made for them.
                        if (item.V3Komp_level > 0)
                        {
                            //Remove line, since we don't support components in webklient yet
                            order.Items.RemoveAt(itemIndex);
                            continue;
                        }

                        // Only lines whose ProductID was not filled by the link join in GetLines
                        // trigger an extra lookup.
                        if (!item.ProductID.HasNonZeroValue())
                        {
                            item.ProductID = await entityLinkCache.GetWebKey("varer", item.V3ArticleNumber);
                        }
                        // The account lookup is skipped for V3 account 0, so such lines keep no
                        // AccountID and IsValidForSend reports "Varelinjer uten konto".
                        if (!item.AccountID.HasNonZeroValue() && item.V3Account > 0)
                        {
                            item.AccountID = await entityLinkCache.GetWebKey("konto", item.V3Account);
                        }

                        // Prices are set only when a VAT code is found. Otherwise PriceExVat and
                        // PriceIncVat keep whatever the mapper loaded.
                        var vatCode = await vatHelper.GetVATCodeByV3SalesCode(item.V3VATSalesCode);
                        if (vatCode != null)
                        {
                            item.VatTypeID = vatCode.PlatformID;
                            if (vatCode.IsIncVat)
                            {
                                item.PriceIncVat = item.V3Price;
                                // Example: V3Price 125 with a 25 percent inclusive code gives 125
                                // / 125 * 100 = 100 ex VAT.
                                item.PriceExVat = (item.V3Price / (100 + vatCode.VatPercent)) * 100;
                            }
                            else
                            {
                                item.PriceExVat = item.V3Price;
                                // Example: V3Price 100 with 25 percent gives 100 + 2500 / 100 =
                                // 125 inc VAT.
                                item.PriceIncVat = item.V3Price + ((item.V3Price * vatCode.VatPercent) / 100);
                            }
                        }

                        var mappedDimensions = await dimMapper.BuildLinkedDimensions(session, item.V3Dim1, item.V3Dim2, item.V3Dim3, item.V3Dim4, item.V3Dim5, item.V3Dim6, item.V3Dim7, item.V3Dim8, item.V3Dim9, item.V3Dim10);
                        if (mappedDimensions.CombinationExists)
                        {
                            item.DimensionsID = mappedDimensions.DimensionsID;
                        }
                        else
                        {
                            item.Dimensions = mappedDimensions.Dimensions;
                        }

                        //If line is from subscription - try to find a valid subscription time period                        
                        if (item.V3AboID > 0)
                        {
                            // The upward scan below passes only over "***" lines directly above
                            // this line. Those lines are still unprocessed because iteration runs
                            // backwards, so license-key lines above have not yet been removed and
                            // are skipped like any other text line.
                            Item subPeriodCommentLine = null;

                            //Find valid period line from one or more empty lines directly above                             
                            for (var j = itemIndex - 1; j >= 0; j--)
                            {
                                //valid periode comment line starts with 'Periode:'
                                var jitem = order.Items[j];
                                // The match is case-insensitive because of ToLower. The scan stops
                                // at the first matching comment or at the first real product line.
                                if (jitem.V3ArticleNumber == "***" 
                                    && jitem.ItemText.ToLower().StartsWith("periode"))
                                {
                                    subPeriodCommentLine = jitem;
                                    break;
                                }
                                else if(jitem.V3ArticleNumber != "***")
                                {
                                    break;
                                }
                            }

                            // A fixed quantity of 0 is treated as 1, which also prevents division
                            // by zero in numMonths.
                            var fastbeloeb = item.V3AboFastAntall == 0m ? 1m : item.V3AboFastAntall;
                            var lisensWord = fastbeloeb > 1m ? "Lisenser" : "Lisens";

                            //Calculate num months.
                            decimal numMonths = item.NumberOfItems / fastbeloeb; //NumberOfItems is number of abo months
                            // Example: NumberOfItems 24 with fixed quantity 2 gives 12 months and
                            // the text "2 Lisenser over 12 måneder".
                            var commentCreated = false;
                            if(subPeriodCommentLine != null)
                            {
                                // When the period comment cannot be parsed it is left as it is,
                                // and a new comment line is inserted instead.
                                var periodInfo = LicencePeriodInfo.SafeCreateFromComment(subPeriodCommentLine.ItemText);
                                if(periodInfo != null)
                                {
                                    //Update subPeriodCommentLine with number of licences - since webklient does not support such
                                    subPeriodCommentLine.ItemText = $"{fastbeloeb} {lisensWord} over {periodInfo.ToString()}";
                                    commentCreated = true;
                                }
                            }
                            // The month word is chosen before rounding. Example: 10 / 3 = 3.333…
                            // takes "måneder" and is then shown as 3.33.
                            if (!commentCreated)
                            {
                                //No comment line created so we must create one to give the user at least som info on the selected lisens

                                //create text for comment line to pattern "1 lisens over 12 måneder"
                                string mndWord = numMonths > 1 ? "måneder" : "måned";
                                if (numMonths % 1 != 0)
                                {
                                    numMonths = Decimal.Round(numMonths, 2); //workaround for webklient not accepting decimal point in txt - only 2 digits
                                }
                                // Inserting at itemIndex pushes the subscription line down by one,
                                // so the new comment sits directly above it.
                                order.Items.Insert(itemIndex, CreateCommentItem($"{fastbeloeb} {lisensWord} over {numMonths} {mndWord}")); //insert one comment line above the item line                                
                            }
                        }
                    }

                }

                return orders;
            }
            catch(Exception ex)
            {
                // currentOrderNo is set only inside the order loop. Failures while loading heads
                // or lines are rethrown unchanged.
                if(currentOrderNo > 0)
                {
                    throw new Exception($"Feil oppstod ved behandling av ordre {currentOrderNo}. {ex.GetAllMessages()}");
                }
                else
                {
                    throw;
                }
            }
        }

        #region Private stuff

        /// <summary>
        /// Builds a text-only line that the validation checks and the line loop treat like V3
        /// comment lines.
        /// </summary>
        private Item CreateCommentItem(string comment)
        {
            //Product number '***' is used in comment lines in V3. Do the same here
            return new Item() { ItemText = comment, V3ArticleNumber = "***" };
        }
 
 
        private async Task<List<Customer>> GetCustomers(IEnumerable<int> customerNumbers, PlatformSession session)
        {
            string filterExpression = null;
            if(customerNumbers.Count() <= 20)
            {
                filterExpression = $"CustomerNumber in ({String.Join(",", customerNumbers)})";
            }            
            var customers = await session.Get<List<Customer>>($"api/biz/customers?select=ID,CustomerNumber,OrgNumber,SocialSecurityNumber,IsPrivate&Filter={filterExpression}");
            return customers;
        }

        /// <summary>
        /// Throws ArgumentException when the list is null or empty. Each number goes through
        /// int.Parse, so a non-numeric key throws FormatException before any SQL runs.
        /// </summary>
        public List<Item> GetLines(IEnumerable<string> orderNumbers)
        {
            if (orderNumbers == null || orderNumbers.Count() == 0)
            {
                throw new ArgumentException("orderNumbers");
            }
            var orderNumbersStr = string.Join(",", orderNumbers.Select(n => int.Parse(n)));
            // The left joins fill in web product and account IDs from PlatformEntityLink, plus the
            // subscription's fixed quantity. Ordering by order number and then line ID keeps the
            // V3 line sequence that the subscription comment scan in LoadFromV3 relies on.
            var sql = $@"Select vlo.Ordrenr, vlo.Komp_level, vlo.Varenr, vlo.Varetekst, vlo.Antall, vlo.Pris, vlo.Rabatt, vlo.Kontonr, vlo.InnPris, vlo.Momsprosent, vlo.Mva, vlo.Netto, vlo.Snittpris, vlo.Komp_level, vlo.Status,
                            vlo.dim1, vlo.dim2, vlo.dim3, vlo.dim4, vlo.dim5, vlo.dim6, vlo.dim7, vlo.dim8, vlo.dim9, vlo.dim10, vlo.AB_ID as AboID, ab.fastantall as AboFastAntall, AB_AVREGNID, vlo.LineGUID,
                            vLink.WebID as PlatformProductID, kLink.WebID as PlatformAccountID, vlo.Momskode as V3VATSalesCode
                            from c..VARELNORDRE vlo
                            left join c..PlatformEntityLink vLink on vLink.TableName COLLATE DATABASE_DEFAULT = 'varer' and vLink.localStringID COLLATE DATABASE_DEFAULT = vlo.Varenr COLLATE DATABASE_DEFAULT
                            left join c..PlatformEntityLink kLink on kLink.TableName COLLATE DATABASE_DEFAULT = 'konto' and kLink.localID = vlo.Kontonr                            
                            left join c..abonnement ab on ab.id = vlo.AB_ID
                            where ordrenr in ({orderNumbersStr}) 
                            Order by vlo.ordrenr, vlo.ID";

            // One query returns the lines for all requested orders. LoadFromV3 then splits them by
            // V3OrderNumber.
            return _lineModelMapper.Load(sql);
        }


        /// <summary>
        /// The sort falls back to "Ordrenr" when orderByFields is blank. Explicit keys are parsed
        /// as int the same way as in GetLines.
        /// </summary>
        private string BuildHeaderQuery(List<string> orderNumbers, string orderByFields)
        {
            string orderByExpression = string.IsNullOrWhiteSpace(orderByFields) ? "Ordrenr" : orderByFields;
            string whereExpression = null;
            if (!orderNumbers.IsNullOrEmplty())
            {
                whereExpression = "o.Ordrenr in (" + string.Join(",", orderNumbers.Select(n => int.Parse(n))) + ")";
            }
            else
            {
                whereExpression = "IsNull(o.[Status], 110200) = 110200"; //Only sent/registerted orders
            }
            // The inner joins to DEBITOR and c_Name drop orders without a matching customer and
            // name row. PlatformOrderID comes from any existing 'Ordre' link for the order number.
            return $@"Select n.Name, d.KredittDg, d.MVANr, d.Rekvisisjon as DebitorRekvisisjon, s1.Navn as Selgernr1_Name, oLink.WebID as PlatformOrderID, o.* 
                         from c..ORDRE o
                         inner join c..DEBITOR d on d.Kontonr = o.Kundenr 
                         inner join c..c_Name n on n.ID = d.NameID                         
                         left join c..Selger s1 on o.Selgernr1 = s1.Nr                         
                         left join c..PlatformEntityLink oLink on oLink.TableName COLLATE DATABASE_DEFAULT = 'Ordre' and oLink.LocalID = o.Ordrenr 
                         where {whereExpression}

                         Order by {orderByExpression}";
        }


        #endregion Private stuff
    }
}
