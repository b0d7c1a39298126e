/*
 * Reads recurring salary transaction templates from the V3 payroll database with SQL, turns each
 * row into a SalaryTransaction and a display summary, and posts selected ones to the platform API.
 * GetSummaryListAsync must run first, because it loads the dimension mapping and the shared
 * CommonEntities cache and then fills the _transactions list that TransferTransactionsAsync
 * filters by V3Id. Employees, wage types, accounts and employments come from that cache.
 * Supplements, car-benefit checks and the client start year each run their own query through the
 * context singleton. After each successful post, the template's row in PlatformEntityLink is
 * replaced with one holding the new platform id.
 */
using Pelbenor.Platform.Payroll;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.WizardHelper;
using Pelbenor.Platform;
using Newtonsoft.Json;
using Pelbenor.BizFactory;
using System.Linq;
using Pelbenor.Platform.Accounting;

namespace Pelbenor.Platform.PayrollExport
{
    public class SalaryTransactionMapper
    {
        private readonly PlatformConfiguration _configuration;
        private readonly CommonEntities _commonEntities;
        private readonly SalaryTransactionValidator _validator;
        private readonly DimensionMapper _dimensionMapper;
        /// <summary>
        /// Assigned only in GetSummaryListAsync and read by TransferTransactionsAsync, so it stays
        /// null until a summary list has been built.
        /// </summary>
        private List<SalaryTransaction> _transactions;

        public string CompanyName
        {
            get
            {
                return _configuration.GetCompanyName();
            }
        }

        public SalaryTransactionMapper(
          PlatformConfiguration configuration,
          CommonEntities commonEntities,
          SalaryTransactionValidator validator,
          DimensionMapper dimensionMapper)
        {
            _configuration = configuration;
            _commonEntities = commonEntities;
            _validator = validator;
            _dimensionMapper = dimensionMapper;
        }

        /// <summary>
        /// Loads the mapping and the entity cache before building transactions, because row mapping
        /// looks up employees, wage types and employments in that cache. Each call replaces
        /// _transactions, so a later transfer uses the most recent list.
        /// </summary>
        public async Task<List<SalaryTransactionSummary>> GetSummaryListAsync()
        {
            _dimensionMapper.LoadMapping();
            await _commonEntities.LoadAllAsync();
            var wageTypesWithSupplements = _commonEntities.GetEntityList<WageType>()
                .Where(x => x.SupplementaryInformations != null 
                    && x.SupplementaryInformations.Count > 0)
                .ToList();
            _transactions = getV3SalaryTransactions();
            return _transactions.Select(x => composeSummary(x)).ToList();
        }

        /// <summary>
        /// Unknown employee numbers or wage type ids resolve to new empty placeholder objects, so
        /// the names come out null instead of throwing.
        /// </summary>
        private SalaryTransactionSummary composeSummary(SalaryTransaction transaction)
        {
            SalaryTransactionSummary summary = new SalaryTransactionSummary
            {
                V3Id = transaction.V3Id,
                EmployeeNumber = transaction.EmployeeNumber,
                EmployeeName = getEmployeeByEmployeeNumber(transaction.EmployeeNumber).BusinessRelationInfo?.Name,
                V3TransType = transaction.V3TransType,
                V3TransTypeName = transaction.V3TransTypeName,
                WageTypeNumber = transaction.WageTypeNumber,
                WageTypeName = getWageType(transaction.WageTypeID).WageTypeName,
                Text = transaction.Text,
                Amount = transaction.Amount,
                Rate = transaction.Rate,
                Sum = transaction.Sum,
                LedgerAccountLabel = getLedgerAccountLabel(transaction.Account),
                V3EmploymentID = transaction.V3EmploymentId,
                recurringPostValidFrom = transaction.recurringPostValidFrom,
                recurringPostValidTo = transaction.recurringPostValidTo,
                SalaryTransactionCarInfoID = transaction.SalaryTransactionCarInfoID,
                CarInfo = transaction.CarInfo,
                AGAZoneID = transaction.AGAZoneID
            };

            // V3TypeID is 1-based and indexes both V3Dims and V3DimLabel at V3TypeID - 1, so type
            // 3 reads V3Dims[2]. The label is the raw number, plus a space and the name when a
            // V3DimValue with that type and number exists. For example, 120 becomes "120 Sales".
            // Slots for unmapped types stay null.
            foreach (DimensionTypeMapping mapping in _dimensionMapper.Mappings)
            {
                V3DimValue dim = _commonEntities.V3DimValues.FirstOrDefault(x => x.DimType == mapping.V3TypeID && x.Number == transaction.V3Dims[mapping.V3TypeID - 1]);
                summary.V3DimLabel[mapping.V3TypeID - 1] = $"{transaction.V3Dims[mapping.V3TypeID - 1]}" + (dim == null ? "" : " " + dim.Name);
            }

            // The summary's AlreadyTransferred flag is derived from these results.
            summary.Validations = _validator.Validate(transaction);
            return summary;
        }

        /// <summary>
        /// Three outcomes: an empty string when there is no account number, a not-found message
        /// followed by the number when the cache lacks the account, and otherwise number and name,
        /// as in "5000 Salary".
        /// </summary>
        private string getLedgerAccountLabel(int? ledgerAccount)
        {
            if (!ledgerAccount.HasValue)
            {
                return "";
            }

            Pelbenor.Platform.Models.Account account = _commonEntities.GetEntityList<Pelbenor.Platform.Models.Account>().FirstOrDefault(x => x.AccountNumber== ledgerAccount);
            if (account == null)
            {
                return "Ikke funnet: " + ledgerAccount;
            }

            return $"{account.AccountNumber} {account.AccountName}";
        }

        /// <summary>
        /// A failed query throws with the database's last error, and a null table gives an empty
        /// list. Each row adds two more queries: one for its supplements and one for the
        /// car-benefit check in setRecurringDates.
        /// </summary>
        private List<SalaryTransaction> getV3SalaryTransactions()
        {
            DataTable table;
            if (!PelbenorContextSingleton.Get().RunSqlQuery(getV3TemplateTransactions(), out table))
            {
                throw new Exception("Feil ved henting av faste lønnsposter i V3: " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon() + ".");
            }

            List<SalaryTransaction> transactions = new List<SalaryTransaction>();
            if (table == null)
            {
                return transactions;
            }

            foreach (DataRow row in table.AsEnumerable())
            {
                // When the employee number or wage type id is not cached, EmployeeID and
                // WageTypeNumber are taken from new empty placeholder objects rather than failing.
                SalaryTransaction transaction = new SalaryTransaction
                {
                    ID = DataRowParser.GetInt(row, "ID"),
                    Deleted = false,
                    PayrollRunID = 0,
                    V3Id = DataRowParser.GetInt(row, "V3Id"),
                    EmployeeNumber = DataRowParser.GetInt(row, "EmpNo"),
                    EmployeeID = getEmployeeByEmployeeNumber(DataRowParser.GetInt(row, "EmpNo")).ID,
                    FromDate = DataRowParser.GetDateTime(row, "FromDate"),
                    ToDate = DataRowParser.GetDateTime(row, "ToDate"),
                    V3TransType = DataRowParser.GetString(row, "TransType"),
                    V3TransTypeName = DataRowParser.GetString(row, "TransTypeName"),
                    WageTypeID = DataRowParser.GetInt(row, "WageTypeID"),
                    WageTypeNumber = getWageType(DataRowParser.GetInt(row, "WageTypeID")).WageTypeNumber,
                    Text = DataRowParser.GetString(row, "Description"),
                    Amount = Convert.ToDecimal(DataRowParser.GetDouble(row, "Amount")),
                    Rate = Convert.ToDecimal(DataRowParser.GetDouble(row, "Rate")),
                    Account = DataRowParser.GetInt(row, "LR_Account"),
                    V3EmploymentId = DataRowParser.GetInt(row, "v3EmploymentID"),
                    EmploymentID = DataRowParser.GetInt(row, "EmploymentID"),
                    MunicipalityNo = null,
                    SystemType = SalaryTransaction.StdSystemType.None,
                    calcAGA = null,
                    AGAExtra = null,
                    IsRecurringPost = true,
                    RecurringID = 0,
                    ChildSalaryTransactionID = 0,
                    SalaryBalanceID = null,
                    TaxbasisID = null,
                    Taxbasis = null,
                    VatTypeID = null,
                    Supplements = getSupplements(DataRowParser.GetInt(row, "V3Id")),
                    SalaryTransactionCarInfoID = null,
                    CarInfo = null,
                    AGAZoneID = null,
                    JournalEntryLineID = null,
                    ImportReferenceLogID = null
                };
                // Rate has already been resolved in SQL. Both values pass through double before
                // the product is taken, so Amount 2 and Rate 150.5 give Sum 301.0.
                transaction.Sum = transaction.Amount * transaction.Rate;

                // Dates
                setRecurringDates(transaction);
                // setRecurringDates must run before these resets because it reads FromDate and
                // ToDate. From here on the validity period lives only in the recurringPost fields.
                transaction.FromDate = DateTime.MinValue;
                transaction.ToDate = DateTime.MinValue;

                // Dimensions
                setDimensions(row, transaction);

                // When the EmploymentID read from the row is 0, an employment is chosen from the
                // employee's cached employments.
                if (transaction.EmploymentID== 0)
                {
                    transaction.EmploymentID = getEmploymentId(transaction);
                }

                transactions.Add(transaction);
            }

            return transactions;
        }

        /// <summary>
        /// Picks an employment in this order: none gives 0, and exactly one is used as is. With
        /// more, it prefers the standard one in the employee's sub-entity, then the
        /// earliest-starting one in that sub-entity, then any standard one, and otherwise returns
        /// 0. For example, with no standard employment and two in the sub-entity starting in March
        /// and January, the January one wins.
        /// </summary>
        private int getEmploymentId(SalaryTransaction transaction)
        {
            var empls = _commonEntities.GetEntityList<Employment>().Where(x => x.EmployeeID == transaction.EmployeeID).ToList();
            if (!empls.Any())
            {
                return 0;
            }
            else if (empls.Count == 1)
            {
                return empls.First().ID;
            }

            // Find subentity of employee
            Employee empl = _commonEntities.GetEntityList<Employee>().First(x => x.ID == transaction.EmployeeID);
            var subEntityId = empl.SubEntityID;

            // Find standard for subentity of employee;
            var defaultEmpls = empls.Where(x => x.SubEntityID == subEntityId && x.Standard);
            if (defaultEmpls.Any())
            {
                return defaultEmpls.First().ID;
            }

            // Find first for subentity of employee
            var firstEmpls = empls.Where(x => x.SubEntityID == subEntityId).OrderBy(x => x.StartDate);
            if (firstEmpls.Any())
            {
                return firstEmpls.First().ID;
            }

            // Else find standard
            var defStdEmpls = empls.Where(x => x.Standard);
            if (defStdEmpls.Any())
            {
                return defStdEmpls.First().ID;
            }

            return 0;
        }

        /// <summary>
        /// The start defaults to 1 January of the context year when FromDate is MinValue. Without
        /// an end date, car benefits end on 31 December of that year and other types stay
        /// open-ended (null). With an end date, only car benefits are capped at 31 December. A car
        /// benefit ending in June of the following year is cut to the context year's end, while
        /// another type keeps its June end.
        /// </summary>
        private void setRecurringDates(SalaryTransaction transaction)
        {
            transaction.recurringPostValidFrom =  transaction.FromDate == DateTime.MinValue 
                ? new DateTime(PelbenorContextSingleton.Get().Year, 1, 1) 
                : transaction.FromDate;
            if (transaction.ToDate == DateTime.MinValue)
            {
                if (isCarBenefit(transaction.V3TransType))
                {
                    transaction.recurringPostValidTo = new DateTime(PelbenorContextSingleton.Get().Year, 12, 31);
                    
                }
                else
                {
                    transaction.recurringPostValidTo = null;
                }
            }
            else
            {
                transaction.recurringPostValidTo = transaction.ToDate;
                if (isCarBenefit(transaction.V3TransType) 
                    && transaction.recurringPostValidTo > new DateTime(PelbenorContextSingleton.Get().Year, 12, 31)) 
                {

                    transaction.recurringPostValidTo = new DateTime(PelbenorContextSingleton.Get().Year, 12, 31);
                }
            }
        }

        /// <summary>
        /// Copies Dim1 through Dim10 into V3Dims[0] through V3Dims[9]. V3Dims must already have at
        /// least ten slots.
        /// </summary>
        private static void setDimensions(DataRow row, SalaryTransaction transaction)
        {
            for (int i = 0; i < 10; i++)
            {
                transaction.V3Dims[i] = DataRowParser.GetInt(row, "Dim" + (i + 1).ToString());
            }
        }

        /// <summary>
        /// Throws with the database error if the query fails. Rows whose directive name matches no
        /// supplement of the wage type are skipped. The value column that is read depends on the
        /// supplement's ValueType. Returns null, not an empty list, when nothing matched.
        /// </summary>
        private List<SalaryTransactionSupplement> getSupplements(int v3Id)
        {
            DataTable table;
            if (!PelbenorContextSingleton.Get().RunSqlQuery(getV3SupplementsSql(v3Id), out table))
            {
                throw new Exception($"Feil ved henting av tilleggsopplysninger for fast lønnspost {v3Id} i V3: {PelbenorContextSingleton.Get().GetLastErrorFromDBCon()}.");
            }

            List<SalaryTransactionSupplement> supplements = new List<SalaryTransactionSupplement>();
            foreach (DataRow row in table.AsEnumerable())
            {
                SalaryTransactionSupplement supplement = new SalaryTransactionSupplement
                {
                    V3DirectiveValueName = DataRowParser.GetString(row, "DirectiveValueName"),
                    WageTypeSupplement = 
                        getWageTypeSupplement(DataRowParser.GetInt(row, "WageTypeId"), DataRowParser.GetString(row, "DirectiveValueName"))
                };
                if (supplement.WageTypeSupplement == null)
                {
                    continue;
                }
                switch (supplement.WageTypeSupplement.ValueType)
                {
                    case WageTypeSupplement.Valuetype.IsString:
                        supplement.ValueString = 
                            string.IsNullOrEmpty(DataRowParser.GetString(row, "ValueText")) ? null : DataRowParser.GetString(row, "ValueText");
                        break;
                    case WageTypeSupplement.Valuetype.IsDate:
                        supplement.ValueDate = DataRowParser.GetDateTime(row, "ValueDate");
                        break;
                    case WageTypeSupplement.Valuetype.IsBool:
                        // Any non-zero ValueInt counts as true.
                        supplement.ValueBool = DataRowParser.GetInt(row, "ValueInt") == 0 ? false : true;
                        break;
                    case WageTypeSupplement.Valuetype.IsMoney:
                        // A non-zero ValueInt wins over ValueMoney. ValueInt 500 gives 500 even if
                        // ValueMoney is 499.50, and ValueInt 0 falls back to ValueMoney.
                        supplement.ValueMoney = DataRowParser.GetInt(row, "ValueInt") == 0 
                            ? DataRowParser.GetDecimal(row, "ValueMoney") : DataRowParser.GetInt(row, "ValueInt");
                        break;
                }

                supplement.WageTypeSupplementID = supplement.WageTypeSupplement?.ID;

                supplements.Add(supplement);
            }

            return supplements.Count == 0 ? null : supplements;
        }

        /// <summary>
        /// Returns null when the wage type is not cached or has no supplement with that name. Names
        /// are compared ignoring case.
        /// </summary>
        private WageTypeSupplement getWageTypeSupplement(int WageTypeId, string supplementName)
        {
            WageType wageType = _commonEntities.GetEntityList<WageType>().FirstOrDefault(x => x.ID.Equals(WageTypeId));
            if (wageType == null)
            {
                return null;
            }

            return wageType.SupplementaryInformations.FirstOrDefault(x => x.Name.Equals(supplementName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Joins the stored values of template id to their directive definitions. The platform wage
        /// type id comes from the PlatformEntityLink rows for LN_TransType. Both sides of the
        /// TransType match use the same collation so SQL Server can compare the strings.
        /// </summary>
        private string getV3SupplementsSql(int id)
        {
            return $@"
                select tt.Id, tt.TransType, pel.WebId WageTypeId, gfd.EmpNo, gfd.DirectiveValueName
                    , gfd.ValueInt, gfd.ValueText, gfd.ValueDate, gfd.ValueMoney
                    , gfd.DirectiveValueRef, gfdv.EDAGSpesification, gfdv.Label
                from y..LN_GFData gfd
                inner join y..LN_TransTemplate tt on gfd.TemplateRef = tt.Id
                inner join y..LN_GFDirectiveValue gfdv on gfd.DirectiveValueRef = gfdv.Id
                left join c..PlatformEntityLink pel on tt.TransType collate Danish_Norwegian_CI_AS = pel.LocalStringId collate Danish_Norwegian_CI_AS 
                    and pel.TableName = 'LN_TransType'
                where tt.id = {id}";
        }

        /// <summary>
        /// Find the wagetype with corresponding ID in the CommonEntity wagetype list, or a new empty wagetype if none is found.
        /// </summary>
        private WageType getWageType(int? id)
        {
            return _commonEntities.GetEntityList<WageType>().FirstOrDefault(x => x.ID == id) ?? new WageType();
        }

        /// <summary>
        /// Callers read properties of the result without null checks, which the empty fallback
        /// Employee allows.
        /// </summary>
        private Employee getEmployeeByEmployeeNumber(int employeeNumber)
        {
            return _commonEntities.GetEntityList<Employee>().FirstOrDefault(x => x.EmployeeNumber == employeeNumber) ?? new Employee();
        }

        /// <summary>
        /// Selects templates that are not deductions and have no BalanceRef, and are either
        /// open-ended or end in or after the client start year. Rate is resolved in SQL. RateType 1
        /// uses the type's own rate. RateType 3 uses the employment's hour, month or user-defined
        /// rate, chosen by rateTypeColumn. A zero or missing source falls back to the template's
        /// rate. Each result is multiplied by RateFactor, which defaults to 1. For example,
        /// RateType 3, column 2, MonthRate 40000 and RateFactor null give 40000.
        /// </summary>
        private string getV3TemplateTransactions()
        {
            return $@"
                select tt.ID V3Id, pel3.WebId ID, tt.EmpNo, tt.TransType, t.TypeName TransTypeName, pel2.WebId WageTypeID
                    , tt.EmploymentID v3EmploymentID, pel.WebId EmploymentID
                    , tt.FromDate, tt.Todate, tt.Description, tt.Amount, tt.Total
                    , case 
                        when t.RateType=1 and isnull(t.Rate,0)<>0 then t.Rate * isnull(t.RateFactor,1)
                        when t.RateType=3 and t.rateTypeColumn=1 and isnull(em.HourRate,0)<>0 then em.HourRate * isnull(t.RateFactor,1)
                        when t.RateType=3 and t.rateTypeColumn=2 and isnull(em.MonthRate,0)<>0 then em.MonthRate * isnull(t.RateFactor,1)
                        when t.RateType=3 and t.rateTypeColumn=3 and isnull(em.UserdefinedRate,0)<>0 then em.UserdefinedRate * isnull(t.RateFactor,1)
                        else tt.Rate * isnull(t.RateFactor,1)
                    end Rate    
                    , tt.LR_Account, tt.LR_Supplier, tt.LR_Customer
                    , tt.Dim1, tt.Dim2, tt.Dim3, tt.Dim4, tt.Dim5, tt.Dim6, tt.Dim7, tt.Dim8, tt.Dim9, tt.Dim10
                    , tt.WageScaleRef, tt.OrgNo, tt.DeductionTemplate
                from y..LN_TransTemplate tt
                inner join y..LN_TransType t on tt.TransType collate Danish_Norwegian_CI_AS = t.ID collate Danish_Norwegian_CI_AS
                left join c..LN_Employment em on tt.EmploymentId=em.Id 
                left join c..PlatformEntityLink pel on tt.EmploymentID = pel.LocalId and pel.TableName = 'LN_Employment'
                left join c..PlatformEntityLink pel2 on tt.TransType collate Danish_Norwegian_CI_AS = pel2.LocalStringId collate Danish_Norwegian_CI_AS
                    and pel2.TableName = 'LN_TransType' 
                left join c..PlatformEntityLink pel3 on tt.Id = pel3.LocalId and pel3.TableName = 'LN_TransTemplate'
                where isnull(tt.DeductionTemplate,0)= 0 and tt.BalanceRef is null
                    and (tt.Todate is null or Year(tt.ToDate)>={getClientStartYear()})";
        }

        /// <summary>
        /// Returns null for a null summary; otherwise returns the summary's labelled fields plus
        /// one entry for each mapped dimension.
        /// </summary>
        internal Dictionary<string, string> GetTransactionDetails(SalaryTransactionSummary summary)
        {
            return summary?.ToDictionary(_dimensionMapper);
        }

        /// <summary>
        /// Posts the cached transactions whose V3Id is listed, in _transactions order, and stops at
        /// cancellation or the first failed response. Progress is a percentage of the requested ids
        /// using integer division, so 3 of 8 reports 37. Ids with no cached transaction are never
        /// reached, so progress can end below 100. An empty id list sends nothing and never
        /// divides.
        /// </summary>
        internal async Task<APIResponse> TransferTransactionsAsync(List<int> transactionsIds, IProgress<int> progress, CancellationToken cancelFlag)
        {
            int totalCount = transactionsIds.Count;
            int count = 0;
            foreach (SalaryTransaction transaction in _transactions.Where(x => transactionsIds.Contains(x.V3Id)))
            {
                // Checked before each post, so the count in the abort message equals the number of
                // transactions already sent.
                if (cancelFlag.IsCancellationRequested)
                {
                    return APIResponse.Abort($"Overføring avbrutt etter overføring av {count} faste poster.");
                }

                count++;
                progress.Report(count * 100 / totalCount);

                // Dimensions
                DimensionMappingResult dimState = await _dimensionMapper.BuildLinkedDimensions(_configuration.GetSession(), transaction.V3Dims);
                // An existing dimension combination is referenced by its id; otherwise the new
                // dimension set is sent inline with the transaction.
                if (dimState.CombinationExists)
                {
                    transaction.DimensionsID = dimState.DimensionsID;
                }
                else
                {
                    transaction.Dimensions = dimState.Dimensions;
                }

                APIResponse apiResponse = await _configuration.GetSession().SendIgnoreNulls(transaction, "api/biz/salarytrans", "post");

                // A failed post returns its response at once; transactions posted before it stay
                // posted and linked.
                if (!apiResponse.IsSuccess)
                {
                    return apiResponse;
                }

                JsonSerializerSettings setting = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                // The saved entity is read back for the platform ID that the link row needs.
                SalaryTransaction savedTransaction = JsonConvert.DeserializeObject<SalaryTransaction>(
                    apiResponse.ResponseRaw,
                    setting
                );

                // Store link between V3 and V4 entities
                PelbenorContextSingleton.Get().ExecuteNonQueries($"delete from c..PlatformEntityLink where LocalId={transaction.V3Id} and TableName ='LN_TransTemplate'");
                // The preceding delete removes any earlier link for this template. Each template
                // therefore keeps a single link row pointing at its latest platform ID, and a
                // rerun repoints that link instead of adding a second one.
                PelbenorContextSingleton.Get().ExecuteNonQueries(
                    "insert into c..PlatformEntityLink(TableName, LocalID, LocalStringID, WebID, CreatedDate) "
                    + $"values ('LN_TransTemplate', {transaction.V3Id}, '', {savedTransaction.ID}, GetDate())");
            }

            return APIResponse.Ok();
        }

        /// <summary>
        /// Check if the V3 transtype is a car benefit, i.e. its EDAGGF_Code in LN_TransType is "EDAG701".
        /// </summary>
        private bool isCarBenefit(string v3TransType)
        {
            // Single quotes in the id are doubled inside the literal. An id with no match yields
            // the empty default, which compares false.
            return PelbenorContextSingleton.Get().RunSingleResultSqlQuery<string>($"select EDAGGF_Code from y..LN_TransType where Id='{v3TransType?.Replace("'", "''")}'", "")
                .Equals("EDAG701", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Get year of V3 client's start date, i.e. earliest year with data about the client in the client's V3 system.
        /// </summary>
        private int getClientStartYear()
        {
            // Returns Arstall when Startmaned is 1, otherwise Arstall - 1, so Arstall N with
            // Startmaned 7 gives N - 1. The current year is the default result passed to the query
            // helper.
            return PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>(@"
                select top 1 
                    case 
                        when (select top 1 Startmaned from y..System)=1 then Arstall 
                        else Arstall-1 
                    end CalenderYear
                from y..Bedrift", DateTime.Now.Year);
        }
    }
}
