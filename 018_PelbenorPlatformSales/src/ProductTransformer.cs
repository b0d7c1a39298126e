/*
 * Converts V3 articles into platform Product models and checks each one before upload. LoadFromV3
 * runs one SQL query, then builds a Product from each row: it resolves the web ID, derives ex- and
 * inc-VAT prices and a sales account from the VAT code, and attaches linked dimensions.
 * IsValidForSend reads the AccountID and dimension mapping error that the load step left on the
 * product. Progress is reported per article through the base class.
 */
using Newtonsoft.Json;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;
using Pelbenor.Platform;
using Pelbenor.Platform.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Sales
{
    public class ProductTransformer : ProgressReportingTransformerBase, IProgressReportingEntityTansformer, IV3EntityTransformer
    {
        private DBTableMapper<V3Article> _mapper;
        /// <summary>
        /// Registers the product column mapping once before the mapper in the instance constructor
        /// is used.
        /// </summary>
        static ProductTransformer() {
            DBTableMapping.RegisterProductMapping();
        }

        public ProductTransformer() : base()
        {
            _mapper = new DBTableMapper<V3Article>();
        }


        public string APIRoute
        {
            get { return "api/biz/products"; }
        }

        public int NumberSeriesType
        {
            get { return 0; }
        }

        public string EntityDisplayName
        {
            get { return "Vare"; }
        }

        public string EntityName { get { return "Varer"; } }
        
        public string V3KeyDisplayName
        {
            get { return "Varenummer"; }
        }

        /// <summary>
        /// Article numbers are strings, so the key is reported as non-numeric. A non-Product entity
        /// returns null.
        /// </summary>
        public object GetV3Key(object entity, out bool isNumeric)
        {
            isNumeric = false;
            var product = entity as Product;
            if(product == null)
            {
                return null;
            }
            return product.V3ArticleNumber;
        }

        /// <summary>
        /// Returns exactly two results, for the account link and the dimension mapping, or a single
        /// error when the entity is not a Product. AccountID is missing whenever no VAT code was
        /// found during loading.
        /// </summary>
        public List<TransformValidationResult> IsValidForSend(object entity, out int webID)
        {
            var product = entity as Product;
            webID = product != null ? product.ID : 0;
            if(product == null)
            {
                return new List<TransformValidationResult>() { TransformValidationResult.Error("Kan ikke validere produkt. Objektreferansen er null") };
            }
            return new List<TransformValidationResult>()
            {
                product.AccountID.HasNonZeroValue() ? TransformValidationResult.Ok("Konto funnet på webklient") : TransformValidationResult.Error("Ingen kobling til konto funnet"),                
                string.IsNullOrEmpty(product.Dimensions?.MappingError) ? TransformValidationResult.Ok("Dimensjonskoblinger funnet") : TransformValidationResult.Error(product.Dimensions.MappingError)
            };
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

        public async Task<IList> LoadFromV3(List<string> pkList, PlatformSession session, CancellationToken cancelToken)
        {
            OnTransformProgressChanged("Laster varer fra database", step: 0);
            string sql = BuildQuery(pkList);
            // Returns null when the query finds no articles, and also when cancellation is seen
            // between articles.
            var articleList = _mapper.Load(sql);
            if (!articleList.Any())
            {
                return null;
            }            

            //caching entity links
            var entityLinkCache = new EntityLinkLookup(session);
            var vatHelper = new Pelbenor.Platform.Helpers.VatCodeLookup(session);
            var dimMapper = new DimensionMapper();

            var outPutList = new List<Product>();
            int index = 0;
            foreach (V3Article article in articleList)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return null;
                }
                OnTransformProgressChanged($"Bygger datamodell for vare {article.Varenr}", step: index++, maxStep: articleList.Count);

                var product = new Product();
                // A PlatformProductID of 0 from the link join means no 'Varer' link was found, so
                // the entity-link lookup is tried instead.
                product.ID = article.PlatformProductID;
                if (product.ID == 0)
                {
                    product.ID = await entityLinkCache.GetWebKey("varer", article.Varenr);                    
                }
                product._createguid = Guid.NewGuid();
                product.V3ArticleNumber = article.Varenr;
                product.PartName = article.Varenr;
                product.Name = article.Varenavn1;
                product.Unit = article.Enhet;
                product.Type = MapToPlatformArticleType(article.Articletype);
                product.CostPrice = article.Innpris_selvkost;

                
                // The VAT type, prices and account are all set only when the article's VAT
                // indicator resolves to a code.
                var vatCode = await vatHelper.GetVATCodeByV3SalesCode(article.Momsind);
                if (vatCode != null)
                {                    
                    if (vatCode.IsIncVat){
                        product.PriceIncVat = article.Pris1;
                        // Example: Pris1 250 with a 25 percent inclusive code gives 250 / 125 *
                        // 100 = 200 ex VAT.
                        product.PriceExVat = (article.Pris1 / (100 + vatCode.VatPercent)) * 100;
                    }
                    else
                    {
                        product.PriceExVat = article.Pris1;
                        product.PriceIncVat = article.Pris1 + ((article.Pris1 * vatCode.VatPercent) / 100);
                    }

                    // A zero-percent code prefers the tax-free account when one is set. For
                    // example, 0 percent with Kontonr_avgfritt 0 falls back to Kontonr_avgpliktig.
                    var salesAccount = vatCode.VatPercent == 0 && article.Kontonr_avgfritt > 0 ? article.Kontonr_avgfritt : article.Kontonr_avgpliktig;
                    // When both article accounts are 0, the system default account for taxable or
                    // non-taxable sales is used, chosen by the VAT percent.
                    if (salesAccount == 0)
                    {
                        //if still no sales account use default accounts fund in system acounting [Systemkonto]
                        salesAccount = vatCode.VatPercent == 0 ? V3SystemAccounts.Get().DefaultAccountNonTaxableSales : V3SystemAccounts.Get().DefaultAccountTaxableSales;
                    }

                     product.VatTypeID = vatCode.PlatformID;
                     product.AccountID = await entityLinkCache.GetWebKey("Konto", salesAccount);
                }

                // Attaches linked dimensions to the product. IsValidForSend reads any mapping
                // failure from product.Dimensions.MappingError.
                await dimMapper.AddLinkedDimensions(session, product, article.dim1, article.dim2, article.dim3, article.dim4, article.dim5, article.dim6,
                    article.dim7, article.dim8, article.dim9, article.dim10);

                outPutList.Add(product);
            }

            return outPutList;
        }

        /// <summary>
        /// Selects either the listed article numbers, or every article outside the two excluded
        /// statuses that appears on at least one line in VARELNTILB, VARELNORDRE or VARELNFAKT.
        /// </summary>
        private string BuildQuery(List<string> pkList)
        {
            string sql = @"Select v.Varenr, v.Varenavn1, v.Varenavn2, v.Pris1, v.Pris2, v.Pris3, v.Innpris_selvkost, v.Snittpris, v.Kontonr_avgpliktig, v.kontonr_avgfritt, v.Enhet, v.ArticleType, v.momsind, v.Varegruppe,
                            v.dim1, v.dim2, v.dim3, v.dim4, v.dim5, v.dim6, v.dim7, v.dim8, v.dim9, v.dim10,
                            pl.WebID as PlatformProductID
                            from c..VARER v
                            left join c..PlatformEntityLink pl on pl.TableName = 'Varer' and pl.LocalStringID = v.varenr";
            if(pkList.IsNullOrEmplty())
            {
                sql += Environment.NewLine + @"left join c..VARELNTILB vlt on vlt.ID = (Select top 1 ID from c..VARELNTILB t where t.Varenr = v.Varenr)
                                                 left join c..VARELNORDRE vlo on vlo.ID = (Select top 1 ID from c..VARELNORDRE o where o.Varenr = v.Varenr)
                                                 left join c..VARELNFAKT vlf on vlf.ID = (Select top 1 ID from c..VARELNFAKT f where f.Varenr = v.Varenr)
                                                 where v.[Status] not in (280101, 280102) AND (vlt.ID is not null or vlo.ID is not null or vlf.ID is not null)";
            }
            else
            {
                // Each key is wrapped in single quotes, with embedded quotes doubled and null
                // treated as an empty string.
                sql += Environment.NewLine + "where v.Varenr in ("+ String.Join(", ", pkList.Select(s => "'" + (s ?? string.Empty).Replace("'", "''") + "'")) +")";
            }
            sql += Environment.NewLine + "order by varenr";
            return sql;
        }


        /// <summary>
        /// Maps 0 to 1, keeps 1 to 3 unchanged, and maps every other value to 3. For example, 5 and
        /// -1 both become 3.
        /// </summary>
        private int MapToPlatformArticleType(int v3Type)
        {
            var type = v3Type == 0 ? 1 : v3Type;
            if (type > 0 && type <= 3)
            {
                return type;
            }
            return 3; 
        }
    }
}
