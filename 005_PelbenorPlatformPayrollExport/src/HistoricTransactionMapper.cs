/*
 * Reads salary transactions from the V3 database with raw SQL and turns them into
 * SalaryTransaction objects, resolving employees, wage types, employments and accounts from the
 * entity lists cached in CommonEntities. It also builds display summaries with dimension labels
 * and validation results. Selected transactions can then be posted one by one to the API under a
 * single payroll run, with a link row written back for each. GetSummaryListAsync must run before
 * TransferTransactionsAsync, because only it fills the transaction list.
 * ExistsTransferPayrollRunId or MakePayrollRun should run before the transfer so that a payroll
 * run id is set; otherwise it stays 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.Platform.Accounting;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.Payroll;
using Pelbenor.BizFactory;
using System.Data;
using Newtonsoft.Json;

namespace Pelbenor.Platform.PayrollExport
{
    /// <summary>
    /// Keeps the transactions loaded in the summary step so the transfer step can send them without
    /// reading the database again.
    /// </summary>
    public class HistoricTransactionMapper
    {
        private readonly PlatformConfiguration _configuration;
        private readonly CommonEntities _commonEntities;
        private readonly HistoricTransactionValidator _validator;
        private readonly DimensionMapper _dimensionMapper;
        /// <summary>
        /// Null until GetSummaryListAsync runs, and replaced completely on each call to it.
        /// </summary>
        private List<SalaryTransaction> _transactions;
        /// <summary>
        /// Set by ExistsTransferPayrollRunId or MakePayrollRun and stamped on every transaction
        /// sent by TransferTransactionsAsync; it is 0 when no run was found.
        /// </summary>
        private int _lastPayrollRunId;

        public string CompanyName => _configuration.GetCompanyName();

        public HistoricTransactionMapper(PlatformConfiguration configuration, CommonEntities commonEntities,
            HistoricTransactionValidator validator, DimensionMapper dimensionMapper)
        {
            _configuration = configuration;
            _commonEntities = commonEntities;
            _validator = validator;
            _dimensionMapper = dimensionMapper;
        }

        /// <summary>
        /// The dimension mapping and the cached entities are loaded first because the row mapping
        /// and composeSummary look up employees, wage types, employments, accounts and dimension
        /// values in them.
        /// </summary>
        public async Task<List<SalaryTransactionSummary>> GetSummaryListAsync()
        {
            _dimensionMapper.LoadMapping();

            await _commonEntities.LoadAllAsync();

            _transactions = getV3HistoricTransactions();
            return _transactions.Select(x => composeSummary(x)).ToList();
        }

        private SalaryTransactionSummary composeSummary(SalaryTransaction transaction)
        {
            // Unknown employees and wage types resolve to empty default instances, so the name
            // fields come from a blank object instead of throwing.
            var summary = new SalaryTransactionSummary
            {
                V3Id = transaction.V3Id,
                PayrollRunId = transaction.PayrollRunID,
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

            // V3TypeID is 1-based and must lie in 1..10 to index the ten dimension values read per
            // row. For example, with V3TypeID 2, V3Dims[1] = 400 and a value named "Sales", the
            // label is "400 Sales"; with no matching value it is just "400".
            foreach (var dimensionMapping in _dimensionMapper.Mappings)
            {
                var dim = _commonEntities.V3DimValues.FirstOrDefault(x => x.DimType == dimensionMapping.V3TypeID &&
                                                                          x.Number == transaction.V3Dims[
                                                                              dimensionMapping.V3TypeID - 1]);
                summary.V3DimLabel[dimensionMapping.V3TypeID - 1] =
                    transaction.V3Dims[dimensionMapping.V3TypeID - 1] + (dim == null ? "" : " " + dim.Name);
            }

            // Validation results are attached per transaction, so each summary row carries its own
            // findings.
            summary.Validations = _validator.Validate(transaction);

            return summary;
        }

        /// <summary>
        /// Gives "" for no account, "Ikke funnet: " plus the number when the account is not in the
        /// cached list, and otherwise the number and name, such as "5000 Wages".
        /// </summary>
        private string getLedgerAccountLabel(int? ledgerAccount)
        {
            if (ledgerAccount == null)
            {
                return "";
            }

            var accounts = _commonEntities.GetEntityList<Models.Account>();
            var foundAccount = accounts.FirstOrDefault(x => x.AccountNumber == ledgerAccount);
            if (foundAccount == null)
            {
                return "Ikke funnet: " + ledgerAccount;
            }
            return foundAccount.AccountNumber.ToString() + " " + foundAccount.AccountName;
        }

        private List<SalaryTransaction> getV3HistoricTransactions()
        {
            // A failed query throws, carrying the connection's last error text or the given
            // default text.
            if (!PelbenorContextSingleton.Get().RunSqlQuery(getV3HistoricTransactionsSql(), out var dt))
            {
                throw new Exception("Feil ved henting av faste lønnsposter i V3: " +
                                    PelbenorContextSingleton.Get().GetLastErrorFromDBCon(
                                        "Feilmelding er ikke spesifisert i databaseforbindelse") + ".");
            }

            var transactions = new List<SalaryTransaction>();
            // Each row also triggers getSupplements, which runs one more query per transaction.
            foreach (var row in dt.AsEnumerable())
            {
                // Column names must match the aliases in getV3HistoricTransactionsSql. EmployeeID
                // and WageTypeNumber come from the fallback lookups, so unknown values give the
                // defaults of an empty Employee or WageType.
                var item = new SalaryTransaction
                {
                    ID = DataRowParser.GetInt(row, "ID"),
                    Deleted = false,
                    PayrollRunID = DataRowParser.GetInt(row, "BatchId"),
                    V3Id = DataRowParser.GetInt(row, "V3ID"),
                    EmployeeNumber = DataRowParser.GetInt(row, "EmpNo"),
                    EmployeeID = getEmployeeByEmployeeNumber(DataRowParser.GetInt(row, "EmpNo")).ID,
                    FromDate = DataRowParser.GetDateTime(row, "StartDate"),
                    ToDate = DataRowParser.GetDateTime(row, "EndDate"),
                    V3TransType = DataRowParser.GetString(row, "TransType"),
                    V3TransTypeName = DataRowParser.GetString(row, "TransTypeName"),
                    WageTypeID = DataRowParser.GetInt(row, "WageTypeID"),
                    WageTypeNumber = getWageType(DataRowParser.GetInt(row, "WageTypeID")).WageTypeNumber,
                    Text = DataRowParser.GetString(row, "Description"),
                    Amount = Convert.ToDecimal(DataRowParser.GetDouble(row, "Amount")),
                    Rate = DataRowParser.GetDecimal(row, "Rate"),
                    Sum = DataRowParser.GetDecimal(row, "Total"),
                    Account = DataRowParser.GetInt(row, "LR_Account"),
                    V3EmploymentId = DataRowParser.GetInt(row, "v3EmploymentID"),
                    EmploymentID = DataRowParser.GetInt(row, "EmploymentID"),
                    Supplements = getSupplements(DataRowParser.GetInt(row, "V3ID")),
                };

                // A date equal to DateTime.MinValue is carried as null in the recurring-post
                // validity fields, while FromDate and ToDate keep the raw value.
                item.recurringPostValidFrom = item.FromDate != DateTime.MinValue ? item.FromDate : (DateTime?)null;
                item.recurringPostValidTo = item.ToDate != DateTime.MinValue ? item.ToDate : (DateTime?)null;

                // Dim1..Dim10 go to slots 0..9, which matches the V3TypeID - 1 indexing in
                // composeSummary.
                for (var i = 0; i < 10; i++)
                {
                    item.V3Dims[i] = DataRowParser.GetInt(row, "Dim" + (i + 1));
                }

                // A 0 from the row means no mapped employment id, so one is chosen from the
                // employee's employments instead.
                if (item.EmploymentID == 0)
                {
                    item.EmploymentID = getEmploymentId(item);
                }

                transactions.Add(item);
            }

            return transactions;
        }

        /// <summary>
        /// Gives 0 when the employee has no employment and that employment's ID when there is
        /// exactly one. Otherwise it falls through three priorities, in order: the standard
        /// employment in the employee's sub-entity, then the earliest-starting employment in that
        /// sub-entity, then any standard employment. Example: A (same sub-entity, later start), B
        /// (same sub-entity, earlier start) and C (other sub-entity, standard) give B at priority
        /// 2. Priority 3 is only reached when no employment shares the employee's sub-entity.
        /// </summary>
        private int getEmploymentId(SalaryTransaction transaction)
        {
            var employments = _commonEntities.GetEntityList<Employment>().Where(x => x.EmployeeID == transaction.EmployeeID).ToList();
            if (!employments.Any())
            {
                return 0;
            }
            if (employments.Count == 1)
            {
                return employments.First().ID;
            }

            // Velg arbeidsforhold i virksomhet til den ansatte jobber (pri 1)
            var subEntityId = _commonEntities.GetEntityList<Employee>().First(x => x.ID == transaction.EmployeeID).SubEntityID;
            var filteredEmployments = employments.Where(x => x.SubEntityID == subEntityId && x.Standard);
            if (filteredEmployments.Any())
            {
                return filteredEmployments.First().ID;
            }

            // Velg arbeidsforholdet med tidligste startdato (pri 2)
            filteredEmployments = employments.Where(x => x.SubEntityID == subEntityId).OrderBy(x => x.StartDate);
            if (filteredEmployments.Any())
            {
                return filteredEmployments.First().ID;
            }

            // Til slutt, gjør samme soek som over (pri 1), men uten å krv til virksomhet (pri 3)
            filteredEmployments = employments.Where(x => x.Standard);
            if (filteredEmployments.Any())
            {
                return filteredEmployments.First().ID;
            }

            return 0;  // Etter det er det bare å gi opp
        }

        /// <summary>
        /// Only batches with Status &gt; 0 are read. Both sides of the trans-type joins are given
        /// the same collation so the string comparisons match. The left joins to PlatformEntityLink
        /// give the web ids of the employment, the wage type (keyed by the trans-type string) and
        /// the transaction itself, and give null where no link exists.
        /// </summary>
        private string getV3HistoricTransactionsSql()
        {
            var sql = @"
                select b.Id BatchId, tt.ID V3Id, pel3.WebId ID, tt.EmpNo, tt.TransType, t.TypeName TransTypeName, pel2.WebId WageTypeID, tt.EmploymentID v3EmploymentID, pel.WebId EmploymentID
                    , tt.Startdate, tt.EndDate, tt.Description, tt.Amount, tt.Rate, tt.Total
                    , tt.LR_Account, tt.LR_Supplier, tt.LR_Customer
                    , tt.Dim1, tt.Dim2, tt.Dim3, tt.Dim4, tt.Dim5, tt.Dim6, tt.Dim7, tt.Dim8, tt.Dim9, tt.Dim10
                    , tt.WageScaleRef, tt.OrgNo
                from y..LN_Trans tt
                inner join y..LN_TransType t on tt.TransType collate Danish_Norwegian_CI_AS = t.ID collate Danish_Norwegian_CI_AS
                inner join y..LN_TransBatch b on tt.BatchId = b.ID
                left join c..PlatformEntityLink pel on tt.EmploymentID = pel.LocalId and pel.TableName = 'LN_Employment'
                left join c..PlatformEntityLink pel2 on tt.TransType collate Danish_Norwegian_CI_AS = pel2.LocalStringId collate Danish_Norwegian_CI_AS 
                    and pel2.TableName = 'LN_TransType'
                left join c..PlatformEntityLink pel3 on tt.ID = pel3.LocalId and pel3.TableName = 'LN_Trans'
                where b.Status>0";

            return sql;
        }

        /// <summary>
        /// Rows are kept only when the wage type has a supplement definition with the same
        /// directive name. When nothing is kept, the method returns null rather than an empty list.
        /// </summary>
        private List<SalaryTransactionSupplement> getSupplements(int id)
        {
            if(!PelbenorContextSingleton.Get().RunSqlQuery(getV3SupplementsSql(id), out DataTable dt))
            {
                throw new Exception(string.Format("Feil ved henting av tilleggsopplysninger for fast lønnspost {0} i V3: {1}.", id,
                                    PelbenorContextSingleton.Get().GetLastErrorFromDBCon(
                                        "Feilmelding er ikke spesifisert i databaseforbindelse")));
            }

            List<SalaryTransactionSupplement> supplements = new List<SalaryTransactionSupplement>();
            foreach (var row in dt.AsEnumerable())
            {
                SalaryTransactionSupplement sts = new SalaryTransactionSupplement();
                sts.V3DirectiveValueName = DataRowParser.GetString(row, "DirectiveValueName"); ;
                sts.WageTypeSupplement = getWageTypeSupplement(DataRowParser.GetInt(row, "WageTypeId"), DataRowParser.GetString(row, "DirectiveValueName"));
                if (sts.WageTypeSupplement != null) { 
                    // The supplement's ValueType decides which of the row's value columns is read.
                    switch (sts.WageTypeSupplement.ValueType)
                    {
                        case WageTypeSupplement.Valuetype.IsString:
                            // Empty text is stored as null.
                            sts.ValueString = string.IsNullOrEmpty(DataRowParser.GetString(row, "ValueText")) ? null : DataRowParser.GetString(row, "ValueText");
                            break;
                        case WageTypeSupplement.Valuetype.IsDate:
                            sts.ValueDate = DataRowParser.GetDateTime(row, "ValueDate"); ;
                            break;
                        case WageTypeSupplement.Valuetype.IsBool:
                            // Any nonzero ValueInt means true.
                            sts.ValueBool = (DataRowParser.GetInt(row, "ValueInt")) == 0 ? false : true;
                            break;
                        case WageTypeSupplement.Valuetype.IsMoney:
                            // A nonzero ValueInt takes precedence and is cast to decimal;
                            // otherwise ValueMoney is used. For example, ValueInt 300 gives 300,
                            // and ValueInt 0 with ValueMoney 1250.50 gives 1250.50.
                            sts.ValueMoney = (DataRowParser.GetInt(row, "ValueInt")) == 0 ? DataRowParser.GetDecimal(row, "ValueMoney") : (decimal)DataRowParser.GetInt(row, "ValueInt");
                            break;
                        // A Period supplement gets no value here but is still added with its
                        // definition.
                        case WageTypeSupplement.Valuetype.Period:
                            break;
                    }
                    // The null-conditional here only ever sees a non-null supplement, since the
                    // enclosing check filters nulls.
                    sts.WageTypeSupplementID = sts.WageTypeSupplement?.ID;
                    supplements.Add(sts);
                }

            }

            return supplements.Count == 0 ? null : supplements ;
        }

        /// <summary>
        /// Names match case-insensitively. The result is null when the wage type is not cached or
        /// has no supplement with that name.
        /// </summary>
        private WageTypeSupplement getWageTypeSupplement(int WageTypeId, String supplementName)
        {
            WageType wageType = _commonEntities.GetEntityList<WageType>().FirstOrDefault(x => x.ID.Equals(WageTypeId));
            if (wageType == null)
            {
                return null;
            }
            return wageType.SupplementaryInformations.FirstOrDefault(x => x.Name.Equals(supplementName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Filters to a single V3 transaction id and resolves the wage type id through the same
        /// trans-type link as the main query.
        /// </summary>
        private string getV3SupplementsSql(int id)
        {
            var sql = @"
                select tt.Id, tt.TransType, pel.WebId WageTypeId, gfd.EmpNo, gfd.DirectiveValueName
                    , gfd.ValueInt, gfd.ValueText, gfd.ValueDate, gfd.ValueMoney
                    , gfd.DirectiveValueRef, gfdv.EDAGSpesification, gfdv.Label
                from y..LN_GFData gfd
                inner join y..LN_Trans tt on gfd.TransRef = tt.Id
                inner join y..LN_GFDirectiveValue gfdv on gfd.DirectiveValueRef = gfdv.Id
                left join c..PlatformEntityLink pel on tt.TransType collate Danish_Norwegian_CI_AS = pel.LocalStringId collate Danish_Norwegian_CI_AS 
                    and pel.TableName = 'LN_TransType'
                where tt.id = " + id;
            return sql;
        }

        /// <summary>
        /// Gives a new empty WageType for an unknown or null id, so callers can read properties
        /// without null checks. That instance is not added to the cached list.
        /// </summary>
        private WageType getWageType(int? id)
        {
            var wageType = _commonEntities.GetEntityList<WageType>().FirstOrDefault(x => x.ID == id);
            if (wageType != null)
            {
                return wageType;
            }
            return new WageType();
        }

        /// <summary>
        /// Gives a new empty Employee for an unknown number, so callers can read properties without
        /// null checks.
        /// </summary>
        private Employee getEmployeeByEmployeeNumber(int employeeNumber)
        {
            var employee = _commonEntities.GetEntityList<Employee>()
                .FirstOrDefault(x => x.EmployeeNumber == employeeNumber);
            if (employee != null)
            {
                return employee;
            }
            return new Employee();
        }

        /// <summary>
        /// A null summary gives null instead of a dictionary.
        /// </summary>
        internal Dictionary<string, string> GetTransactionDetails(SalaryTransactionSummary summary)
        {
            return summary?.ToDictionary(_dimensionMapper);
        }

        /// <summary>
        /// Sends only the loaded transactions whose V3Id is in transactionsIds. Ids that match
        /// nothing still count in totalCount, so the reported percentage then ends below 100. An
        /// empty list sends nothing and never divides.
        /// </summary>
        internal async Task<APIResponse> TransferTransactionsAsync(List<int> transactionsIds, IProgress<int> progress, CancellationToken cancelFlag)
        {
            var totalCount = transactionsIds.Count;
            var count = 0;
            foreach (var transaction in _transactions.Where(x => transactionsIds.Contains(x.V3Id)))
            {
                // Cancellation is checked before each send. Transactions already sent stay sent,
                // and the abort message reports how many there were.
                if (cancelFlag.IsCancellationRequested)
                {
                    return APIResponse.Abort(string.Format("Overføring ble avbrutt etter overføring av {0} poster.", count));
                }

                count++;
                // Integer percentage: the 3rd of 8 reports 3 * 100 / 8 = 37.
                progress.Report(count * 100 / totalCount);

                // When the dimension combination already exists, only its id is sent. Otherwise
                // the dimension values are sent on the transaction itself.
                var mappingResult = await _dimensionMapper.BuildLinkedDimensions(_configuration.GetSession(), transaction.V3Dims);
                if (mappingResult.CombinationExists)
                {
                    transaction.DimensionsID = mappingResult.DimensionsID;
                }
                else
                {
                    transaction.Dimensions = mappingResult.Dimensions;
                }

                transaction.PayrollRunID = _lastPayrollRunId;
                var response = await _configuration.GetSession().SendIgnoreNulls(transaction, "api/biz/salarytrans", "post");
                
                // The first failed post stops the loop and returns that response. Transactions
                // posted earlier keep their link rows.
                if (!response.IsSuccess)
                {
                    return response;
                }

                // spesialtilfelle for å ivareta overføring av kodelst.
                var settings = new JsonSerializerSettings
                { 
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                // The response body is read back to get the id assigned by the API.
                var st = JsonConvert.DeserializeObject<SalaryTransaction>(response.ResponseRaw, settings);
                // The link row is deleted before the insert so each V3 transaction maps to one web
                // id, which the LN_Trans join in getV3HistoricTransactionsSql then returns as ID.
                PelbenorContextSingleton.Get().ExecuteNonQueries(string.Format("delete from c..PlatformEntityLink where LocalId={0} and TableName ='LN_Trans'", transaction.V3Id));
                PelbenorContextSingleton.Get().ExecuteNonQueries("insert into c..PlatformEntityLink(TableName, LocalID, LocalStringID, WebID, CreatedDate) " + string.Format("values ('LN_Trans', {0}, '', {1}, GetDate())", transaction.V3Id, st.ID));
            }

            return APIResponse.Ok();
        }

        internal bool ExistsTransferPayrollRunId()
        {
            try
            {
                // Matches by the exact description text that MakePayrollRun writes, and caches the
                // found id for the next transfer.
                var batch = _commonEntities.GetEntityList<PayrollRun>().FirstOrDefault(x => x.Description == "Overført fra Pelbenor V3");
                if (batch == null)
                {
                    _lastPayrollRunId = 0;
                    return false;
                }

                _lastPayrollRunId = batch.ID;
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates a run spanning 1 January to 31 December of the context's Year, paid on 1
        /// January, with recurring posts excluded. Only on success does it store the returned id
        /// for later transfers; on failure it returns the response and leaves _lastPayrollRunId as
        /// it was.
        /// </summary>
        internal async Task<APIResponse> MakePayrollRun()
        {
            var payrollRun = new PayrollRun
            {
                ID = 0,
                Description = "Overført fra Pelbenor V3",
                FromDate = new DateTime(PelbenorContextSingleton.Get().Year, 1, 1),
                ToDate = new DateTime(PelbenorContextSingleton.Get().Year, 12, 31),
                PayDate = new DateTime(PelbenorContextSingleton.Get().Year, 1, 1),
                ExcludeRecurringPosts = true,
                taxdrawfactor = PayrollRun.TaxDrawFactor.None,
                HolidayPayDeduction = false
            };

            var response = await _configuration.GetSession().SendIgnoreNulls(payrollRun, "api/biz/payrollrun", "post");
            
            if (!response.IsSuccess)
            {
                return response;
            }

            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            var run = JsonConvert.DeserializeObject<PayrollRun>(response.ResponseRaw, settings);
            _lastPayrollRunId = run.ID;

            return APIResponse.Ok();
        }
    }
}
