using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.BizFactory;
using Pelbenor.BizFactory.Context;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;
using Pelbenor.Platform.APIMap.Models;
using Pelbenor.Platform.Helpers;

namespace Pelbenor.Platform.Sales
{
    public class CustomerTransformer : ProgressReportingTransformerBase, IProgressReportingEntityTansformer, IV3EntityTransformer
    {
        #region Props
        public string APIRoute => "api/biz/customers";
        public string EntityDisplayName => "Kunde";
        public string V3KeyDisplayName => "Kundenr";
        public string EntityName => "Debitor";
        public int NumberSeriesType => 0;
        #endregion

        #region Interface Methods
        public object GetV3Key(object theCustomer, out bool isNumeric)
        {
            return GetV3CustomerNumber(theCustomer as Customer, out isNumeric);
        }

        public int GetV3CustomerNumber(Customer theCustomer, out bool isNumeric)
        {
            isNumeric = true;
            // A null customer yields key 0, still flagged as numeric.
            if (theCustomer == null) return 0;
            return theCustomer.V3CustomerNumber;
        }

        /// <summary>
        /// Checks if the customer has valid values that should cause an erro situation.
        /// Error and warning results are allowed and returned
        /// </summary>
        /// <param name="entity">The customer to validate</param>
        /// <returns>A customer transformer result</returns>
        public List<TransformValidationResult> IsValidForSend(object entity, out int webID)
        {
            return ValidateForSend(entity as Customer, out webID);
        } 
        #endregion

        #region Private members
        /// <summary>
        /// Checks if the customer has valid values that should cause an erro situation.
        /// Error and warning results are allowed and returned
        /// </summary>
        /// <param name="customer">The customer to validate</param>
        /// <param name="webID">The customerID to validate</param>
        /// <returns>A customer transformer result</returns>
        public List<TransformValidationResult> ValidateForSend(Customer customer, out int webID)
        {
            //Assume all is well unless proven otherwise
            webID = 0;

            if (customer == null) return new List<TransformValidationResult>() { TransformValidationResult.Error("Kan ikke validere kundeobjekt. Objektet er null/mangler") };
            else webID = customer.ID;

            // There is always exactly two results, the number series check then the dimension
            // check. Ok results are included, so callers must filter by status.
            List<TransformValidationResult> validationResults = new List<TransformValidationResult>() { customer.SubAccountNumberSeriesID <= 0 ?
                    TransformValidationResult.Error(String.Format("Fant ikke passende nummerserie for kontonr {0}", customer.V3CustomerNumber)) :
                    TransformValidationResult.Ok("Nummerserie er satt i henhold til kontonummer i V3"),
                    String.IsNullOrEmpty(customer.Dimensions?.MappingError) ? TransformValidationResult.Ok("Dimensjonskoblinger funnet") :
                    TransformValidationResult.Error(customer.Dimensions.MappingError)
            };

            return validationResults;
        } 
        #endregion

        #region V3 Data loading
        /// <summary>
        /// Load the customers specified by the provided pklist
        /// </summary>
        /// <param name="PKList">List of primary keys to fetch from database</param>
        /// <param name="session">The current platform session</param>
        /// <param name="cancelToken">Cancelationtoken to stop operations</param>
        /// <returns>A list of customers</returns>
        public async Task<IList> LoadFromV3(List<string> PKList, PlatformSession session, CancellationToken cancelToken)
        {
            //Inform about loading
            base.OnTransformProgressChanged("Laster kunder fra database");

            string strSQL = GetSQL(PKList);
            var loadResult = PelbenorContextSingleton.Get().RunSqlQuery(strSQL, out DataTable dtCustomers);
            // A failed query throws with the connection's last error. The Norwegian text is used
            // only when the connection has none.
            if (loadResult == false)
            {
                throw new Exception("Query to fetch customers failed. " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
            }

            var customers = await MapCustomers(dtCustomers, session, cancelToken);

            return customers;
        }

        public async Task<IList> LoadFromV3(List<string> pkList, PlatformSession session)
        {
            // The token source here is never cancelled, so this overload always runs to
            // completion.
            CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            return await LoadFromV3(pkList, session, cancelTokenSource.Token);
        }
        
        /// <summary>
        /// Maps a datatable to a list of customers
        /// </summary>
        /// <param name="dtCustomers">The source datatable to map from</param>
        /// <param name="session">The current platform session</param>
        /// <param name="cancelToken">To cancel the operation</param>
        /// <returns>A list of customers</returns>
        private async Task<List<Customer>> MapCustomers(DataTable dtCustomers, PlatformSession session, CancellationToken cancelToken)
        {
            // A null or empty table returns null, not an empty list, so callers of LoadFromV3 must
            // handle null.
            if (dtCustomers.IsNullOrEmpty()) return null;

            //This transform or we need a cache layer for the link lookup. In this method we need some 
            //number serie lookup, link lookup and dimension cache
            base.OnTransformProgressChanged("Klargjør hjelpebibliotek for oppslag");
            var entityLinkCache = session.GetEntityLinkLookup();
            var seriesHelper = session.GetNumberSeriesLookup();
            DimensionMapper dimMapper = new DimensionMapper();

            List<Customer> customers = new List<Customer>();

            // The joins to address, phone and e-mail tables give one row per combination, so a
            // customer with 2 addresses, 3 phones and 1 e-mail yields 6 rows. Grouping by Kontonr
            // folds them back into one customer.
            var groupedRows = dtCustomers.AsEnumerable().GroupBy(r=>r["Kontonr"]).ToList();

            for (int i = 0; i < groupedRows.Count; i++)
            {
                var custRows = groupedRows[i];
                // Customer-level columns (name, dimensions, credit days, MVANr, PlatformID) repeat
                // on every row of a group, so any row can serve as the head row.
                var headRow = custRows.First();

                // Cancelling returns the customers built so far rather than throwing, so callers
                // may get a partial list.
                if (cancelToken.IsCancellationRequested) return customers;

                Customer customer = new Customer();
                customer.V3CustomerNumber = headRow["Kontonr"].ToInt();
                customer.CustomerNumber = customer.V3CustomerNumber;

                //The platform ID
                customer.ID = headRow["PlatformID"].ToInt();
                // Every load makes a new guid, so the same customer gets a different _createguid
                // each run.
                customer._createguid = Guid.NewGuid();

                // Progress is reported with a zero-based index against the group count. The first
                // customer reports 0 of N.
                base.OnTransformProgressChanged(string.Format("Bygger datamodell for kunde {0}",customer.V3CustomerNumber), i, groupedRows.Count);

                // A PlatformID from the link table wins. The link cache is asked only when the row
                // had none, which ToInt turns into 0.
                if (customer.ID == 0) customer.ID =  await entityLinkCache.GetWebKey("Debitor", customer.V3CustomerNumber);
                
                customer.CreditDays = headRow["KredittDg"].ToInt();
                // A stored 0 is sent as null, so no credit days go out rather than zero days.
                if (customer.CreditDays == 0) customer.CreditDays = null;

                customer.Info = new Info();
                customer.Info.Name = headRow["Name"].SafeToString();
                
                //Look for relevant info based on selection
                var deliveryAdrRow = custRows.FirstOrDefault(r => r["IsDeliveryAdr"].ToInt() != 0);
                var invoiceAdrRow = custRows.FirstOrDefault(r => r["isMailAdr"].ToInt() != 0);

                //Use the main line if invoicing address is not defined among address lines
                customer.Info.InvoiceAddress = BuildAddressInfo(MoveToHelpLib.Coalesce(invoiceAdrRow, headRow));
                // The shipping address is only set when a separate delivery row exists. If the
                // same row is both the mail and the delivery address, or neither flag is set,
                // ShippingAddress stays unset.
                if (deliveryAdrRow != invoiceAdrRow) customer.Info.ShippingAddress = BuildAddressInfo(deliveryAdrRow);

                //Look for a default phone number ELSE use the main line phone number (might be null)
                var defPhoneNumber = custRows.FirstOrDefault(r => r["DefaultPhone"].ToInt() != 0);
                customer.Info.DefaultPhone = BuildPhoneInfo(MoveToHelpLib.Coalesce(defPhoneNumber, headRow));

                //Look for a default email address ELSE use the main line email address (might be null)
                var defEmailAddress = custRows.FirstOrDefault(r => r["DefaultEMail"].ToInt() != 0);
                customer.Info.DefaultEmail = BuildEmailInfo(MoveToHelpLib.Coalesce(defEmailAddress, headRow));

                //See if there is an OrgNumber
                string possibleOrgNo = headRow["MVANr"].SafeToString();
                string cleanOrgno;
                string ssn;

                // The invoice address country decides how MVANr is read, so the address must be
                // built before this check.
                if (IsOrganization(possibleOrgNo, customer.Info.InvoiceAddress?.CountryCode, out cleanOrgno, out ssn))
                {
                    customer.OrgNumber = cleanOrgno;
                    customer.IsPrivate = false;
                }
                else if(!String.IsNullOrWhiteSpace(ssn))
                {
                    customer.SocialSecurityNumber = ssn;
                    customer.IsPrivate = true;
                }

                // Handle dimension links
                await dimMapper.AddLinkedDimensions(session, customer, GetDimensionArray(headRow));

                //We need a number serie. Map it
                customer.SubAccountNumberSeriesID = await seriesHelper.GetSubAccountSerie(customer.V3CustomerNumber, 6);

                customers.Add(customer);
            }


            return customers;
        }

        /// <summary>
        /// Generate an array containing the Debitor dimensions
        /// </summary>
        /// <param name="row">The Customer database row</param>
        /// <returns>An array of dimension ID's</returns>
        private int[] GetDimensionArray(DataRow row)
        {
            // The order dim1 to dim10 is the position the dimension mapper receives.
            return new int[]{row["dim1"].ToInt(), row["dim2"].ToInt(),row["dim3"].ToInt(),row["dim4"].ToInt(),row["dim5"].ToInt(),row["dim6"].ToInt(),row["dim7"].ToInt(),
                    row["dim8"].ToInt(), row["dim9"].ToInt(), row["dim10"].ToInt() };
        }

        private PhoneInfo BuildPhoneInfo(DataRow phoneRow)
        {
            if (phoneRow == null) return null;
            try
            {
                string nr = phoneRow["phone"].SafeToString().OnlyNumbers();
                // Digits only, and fewer than 8 digits is dropped. For example "22 33 44" leaves 6
                // digits, so no phone is set.
                if (nr == null || nr.Length < 8) return null;
                return new PhoneInfo()
                {
                    Number = nr
                };
            }
            catch (Exception)
            {
                //Let this one go, a phone number is not essential
            }
            return null;
        }

        private EmailInfo BuildEmailInfo(DataRow emailRow)
        {
            if (emailRow == null) return null;
            try
            {
                string txtEmail = emailRow["EmailAddress"].SafeToString();
                if (!String.IsNullOrWhiteSpace(txtEmail))
                {
                    // The MailAddress constructor is used only as a format check and throws on bad
                    // input. The original text is stored, not the parsed address.
                    var addr = new MailAddress(txtEmail);
                    return new EmailInfo()
                    {
                        EmailAddress = txtEmail
                    };
                }
            }
            catch (Exception)
            {
                //We don't care, no email it is, runner!
            }
            return null;
        }

        /// <summary>
        /// Converts a raw datarow to an address object
        /// </summary>
        /// <param name="addressRow">The row to use </param>
        /// <returns>An address object or null</returns>
        private AddressInfo BuildAddressInfo(DataRow addressRow)
        {
            if (addressRow == null) return null;

            return new AddressInfo
            {
                AddressLine1 = addressRow["Address"].SafeToString(),
                AddressLine2 = addressRow["Address2"].SafeToString(),
                City = addressRow["City"].SafeToString(),
                CountryCode = addressRow["Country_code"].SafeToString(),
                Country = addressRow["Country"].SafeToString(),
                PostalCode = addressRow["Postal_code"].SafeToString()
            };
        }

        /// <summary>
        /// Figures out if the customer has an organization number or a social security number as the given organization number.
        /// 
        /// Return false also if there is doubt
        /// </summary>
        /// <param name="possibleOrgNo">The data from MVANr field</param>
        /// <param name="countryCode">The country code of the invoice address</param>
        /// <param name="cleanOrgno">The organization number with normalized zeroes</param>
        /// <param name="ssn">The social security number, if one was found</param>
        /// <returns></returns>
        private bool IsOrganization(string possibleOrgNo, string countryCode,  out string cleanOrgno, out string ssn)
        {
            cleanOrgno = "";
            ssn = "";
            if (String.IsNullOrWhiteSpace(possibleOrgNo))return false;

            //Foregin country, not our business
            if (!String.IsNullOrWhiteSpace(countryCode) && !countryCode.Equals("NO", StringComparison.OrdinalIgnoreCase)) 
            {
                cleanOrgno = possibleOrgNo;
                return true;
            }

            //fetch only numbersbecause try to fetch a clean orgnumber
            var numbersOnly = possibleOrgNo.OnlyNumbers();

            //If nothing was left
            if (String.IsNullOrEmpty(numbersOnly)) return false;

            //Classical organization number
            if (numbersOnly.Length == 9)
            {
                cleanOrgno = numbersOnly;
                return true;
            }

            // 11 digits is treated as a personal ID number and reported as not an organisation.
            // Any other length is treated as neither.
            if (numbersOnly.Length == 11)
            {
                ssn = numbersOnly;
                return false;
            }

        
            return false;
        }

        /// <summary>
        /// Creates an SQL query to run from the platform based on the given PKList
        /// </summary>
        /// <param name="PKList">A list of debitor.kontonr numbers</param>
        /// <returns>An SQL string</returns>
        private string GetSQL(List<string> PKList)
        {
            string strSQL = @"Select d.Kontonr,d.kategorit, isNull(d.active_eFakt,0) as active_eFakt, d.mvanr, n.Name,
                                  d.dim1, d.dim2, d.dim3, d.dim4, d.dim5, d.dim6, d.dim7, d.dim8, d.dim9, d.dim10,  
                                  a.address, a.address2, a.postal_code, a.city, a.country_code, a.Country,  a.mail as IsMailAdr, a.Delivery as IsDeliveryAdr,
                                  p.phone, p.phonetype, p.Standard as DefaultPhone,
                                  e.mailadr as EmailAddress, e.standard as DefaultEMail,
                                  d.KredittDg, pLink.WebID as PlatformID
                            from c..DEBITOR d
                            inner join c..c_Name n on d.NameID = n.ID
                            left join c..c_address a on a.NameLink = d.NameID
                            left join c..c_Phone p on p.NameLink = d.NameID
                            left join c..c_email e on e.namelink = d.NameID
                            left join c..e2bDebitor e2b on e2b.Kontonr = d.Kontonr
                            left join c..PlatformEntityLink pLink on pLink.TableName = 'Debitor' AND pLink.LocalID = d.Kontonr";


            // Keys that are null, blank or not whole numbers become 0 instead of being dropped, so
            // the IN list always has one entry per key. Only parsed longs reach the SQL text. An
            // empty or null list adds no filter and loads every debitor.
            if (!PKList.IsNullOrEmplty()) strSQL = strSQL + " where d.kontonr in (" + string.Join(",", PKList.Select(pk => long.TryParse(pk?.Trim(), out long nr) ? nr : 0)) + ")";

            // Ordering by kontonr keeps the customer output in account-number order after
            // grouping.
            strSQL += " order by d.kontonr";

            return strSQL;
        } 
        #endregion
    }
}
