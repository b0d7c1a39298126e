/*
 * Reads wage types from the V3 payroll database, matches each one to a platform wage type, turns
 * them into display summaries, and sends names and account numbers back to the platform API.
 * GetSummaryListAsync first loads the platform list through CommonEntities. getV3WageTypes then
 * runs one SQL query, converts each row column by column, and fills number, name and system type
 * from the matched platform entry. The result is kept in _wageTypes, which SetWageTypeID and
 * GetSummary search, so GetSummaryListAsync has to run before them. Each V3 ID is linked to a
 * platform ID by a row in the PlatformEntityLink table, rewritten as a delete followed by an
 * insert. WageTypeLabels turns enum values into Norwegian display text for the summaries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Linq;
using Pelbenor.BizFactory;
using System.Threading.Tasks;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    internal static class WageTypeLabels
    {
        /// <summary>
        /// Returns the label for keyValue, or the key's own ToString text when the dictionary has
        /// no entry for it, so an enum value without a label still shows its member name instead of
        /// failing.
        /// </summary>
        public static string GetLabel<T>(Dictionary<T, string> dictionary, T keyValue)
        {
            if (dictionary.ContainsKey(keyValue))
                return dictionary[keyValue];
            else
                return keyValue.ToString();
        }

        /// <summary>
        /// Display labels per enum value; composeSummary looks up each summary field in one of
        /// these tables through GetLabel.
        /// </summary>
        public static readonly Dictionary<WageType.RateTypeColumn, string> rateTypeColumnLabels = new Dictionary<WageType.RateTypeColumn, string>
        {
            { WageType.RateTypeColumn.none, "Lønnsart" },
            { WageType.RateTypeColumn.Employment, "Ansettelsesforhold" },
            { WageType.RateTypeColumn.Employee, "Ansatt" },
            { WageType.RateTypeColumn.Salary_scale, "Regulativ" },
        };
        public static readonly Dictionary<WageType.TaxType, string> taxTypeLabels = new Dictionary<WageType.TaxType, string>
        {
            { WageType.TaxType.Tax_None, "Intet skattetrekk" },
            { WageType.TaxType.Tax_Table, "Tabelltrekk" },
            { WageType.TaxType.Tax_Percent, "Prosenttrekk" },
            { WageType.TaxType.Tax_0, "Intet skattetrekk (Tax_0)" },
        };
        public static readonly Dictionary<SpecialAgaRule, string> specialAgeRuleLabels = new Dictionary<SpecialAgaRule, string>
        {
            { SpecialAgaRule.Regular, "Vanlig/standard" },
            { SpecialAgaRule.AgaRefund, "Refusjon AGA" },
            { SpecialAgaRule.AgaPension, "Arbeidsgivers andel av pensjon" },
            { SpecialAgaRule.AgaRefund5Percent, "Refusjon ekstra AGA" },
        };
        public static readonly Dictionary<GetRateFrom, string> getRateFromLabels = new Dictionary<GetRateFrom, string>
        {
            { GetRateFrom.WageType, "Sats på lønnsart" },
            { GetRateFrom.MonthlyPayEmployee, "Månedssats ansatt" },
            { GetRateFrom.HourlyPayEmployee, "Timesats ansatt" },
            { GetRateFrom.FreeRateEmployee, "Frisats ansatt" },
        };
        public static readonly Dictionary<SpecialTaxAndContributionsRule, string> specialTaxAndContributionsRuleLabels = new Dictionary<SpecialTaxAndContributionsRule, string>
        {
            { SpecialTaxAndContributionsRule.Standard, "Standard/ingen" },
            { SpecialTaxAndContributionsRule.NettoPayment, "Nettolønn" },
            { SpecialTaxAndContributionsRule.SpesialDeductionForMaritim, "Særskilt fradrag for sjøfolk" },
            { SpecialTaxAndContributionsRule.Svalbard, "Svalbard" },
            { SpecialTaxAndContributionsRule.PayAsYouEarnTaxOnPensions, "Kildeskatt på pensjoner" },
            { SpecialTaxAndContributionsRule.JanMayenAndBiCountries, "Jan Mayen og bilandene" },
            { SpecialTaxAndContributionsRule.NettoPaymentForMaritim, "Nettolønn for sjøfolk" },
            { SpecialTaxAndContributionsRule.TaxFreeOrganization, "Skattefri organisasjon" },
        };
        public static readonly Dictionary<WageType.LimitType, string> limitTypeLabels = new Dictionary<WageType.LimitType, string>
        {
            { WageType.LimitType.None, "Ingen" },
            { WageType.LimitType.Amount, "Antall" },
            { WageType.LimitType.Sum, "Beløp" },
        };
        public static readonly Dictionary<WageType.StdWageType, string> stdWageTypeLabels = new Dictionary<WageType.StdWageType, string>
        {
            { WageType.StdWageType.None, "Ingen" },
            { WageType.StdWageType.AdvancePayment, "Forskudd lønn" },
            { WageType.StdWageType.AdvanceTaxChildPension, "Forskuddstrekk barnepensjon" },
            { WageType.StdWageType.Contribution, "Bidragstrekk" },
            { WageType.StdWageType.EmployeeLedger, "Ansattreskontro" },
            { WageType.StdWageType.Garnishment, "Utleggstrekk skatt" },
            { WageType.StdWageType.HolidayPayEarlierYears, "Feriepenger tidligere år" },
            { WageType.StdWageType.HolidayPayLastYear, "Fjorårets feriepenger" },
            { WageType.StdWageType.HolidayPayThisYear, "Årets feriepenger" },
            { WageType.StdWageType.HolidayPayWithTaxDeduction, "Feriepenger med skattetrekk" },
            { WageType.StdWageType.Outlay, "Utleggstrekk" },
            { WageType.StdWageType.SourceTaxPension, "Forskuddstrekk kildeskatt pensjon" },
            { WageType.StdWageType.TaxDrawPercent, "Prosenttrekk" },
            { WageType.StdWageType.TaxDrawTable, "Tabelltrekk" },
        };
    }


    public class WageTypeMapper
    {
        /// <summary>
        /// Rows from the most recent GetSummaryListAsync call; null until that call, and both
        /// SetWageTypeID and GetSummary search it.
        /// </summary>
        private List<WageType> _wageTypes;
        private readonly PlatformConfiguration _configuration;
        private readonly CommonEntities _commonEntities;
        /// <summary>
        /// Produces the Validations list that composeSummary attaches to each summary.
        /// </summary>
        private readonly WageTypeValidator _validator;

        /// <summary>
        /// Chooses whether getWageTypeSql appends whereClause's usage filter (ExcludeUnused) or
        /// reads every V3 wage type (IncludeUnused).
        /// </summary>
        public enum Filter
        {
            IncludeUnused,
            ExcludeUnused
        }

        /// <summary>
        /// Maps a V3 wage type ID to the standard role the V3 system table assigns it; filled
        /// lazily by loadSystemWageTypes when getStandardWageTypeFor finds it empty.
        /// </summary>
        private Dictionary<string, WageType.StdWageType> systemWageTypes = new Dictionary<string, WageType.StdWageType>();

        public WageTypeMapper(PlatformConfiguration configuration, CommonEntities commonEntities, WageTypeValidator validator)
        {
            _configuration = configuration;
            _commonEntities = commonEntities;
            _validator = validator;
        }

        public bool ExcludeUnused { private get; set; } = false;
        /// <summary>
        /// Read from the configuration on every access; nothing is cached here.
        /// </summary>
        public string CompanyName { get { return _configuration.GetCompanyName(); } }

        /// <summary>
        /// Adds a placeholder with ID 0 and number 0 ahead of the platform wage types; OrderBy is
        /// stable, so the placeholder stays ahead of any platform entry that also has number 0 and
        /// comes first unless some numbers are negative.
        /// </summary>
        public List<WageTypeNumberAndName> GetPlatformWageTypeList()
        {
            var wageTypes = new List<WageType>() { new WageType() { WageTypeNumber = 0, WageTypeName = "ikke valgt" } };

            wageTypes
                .AddRange(_commonEntities.GetEntityList<WageType>());

            return wageTypes
                .OrderBy(x => x.WageTypeNumber)
                .Select(x => new WageTypeNumberAndName(x.ID, x.WageTypeNumber, x.WageTypeName))
                .ToList();
        }

        /// <summary>
        /// Platform wage types are loaded before V3 is read so that getV3WageTypes matches IDs
        /// against a filled entity list; _wageTypes is then replaced and one summary is returned
        /// per V3 row.
        /// </summary>
        public async Task<List<WageTypeSummary>> GetSummaryListAsync(Filter filter)
        {
            await _commonEntities.LoadAsync<WageType>();
            _wageTypes = getV3WageTypes(filter);

            return _wageTypes.Select(x => composeSummary(x)).ToList();
        }

        /// <summary>
        /// Links the V3 wage type to a platform ID, both in the link table and in the cached row;
        /// an unknown v3Id does nothing, including no database write.
        /// </summary>
        public void SetWageTypeID(string v3Id, int platformId)
        {
            var wageType = _wageTypes.FirstOrDefault(x => x.V3Id == v3Id);
            if (wageType != null)
            {
                updatePlatformEntityLink(v3Id, platformId);
                wageType.ID = platformId;
            }
        }

        /// <summary>
        /// Replaces any LN_TransType link for this V3 ID with one pointing at platformId; deleting
        /// first leaves one link row per V3 ID from this method.
        /// </summary>
        private static void updatePlatformEntityLink(string v3Id, int platformId)
        {
            var rawsql = "delete from c..PlatformEntityLink where LocalStringID='" + escapeSql(v3Id) + "' and TableName='LN_TransType'";
            PelbenorContextSingleton.Get().ExecuteNonQueries(rawsql);

            // The V3 key is a string, so it goes in LocalStringID with LocalID as 0, and
            // LocalStringId is the column the join in getWageTypeSql matches on.
            rawsql = "insert into c..PlatformEntityLink(TableName, LocalID, LocalStringID, WebID, CreatedDate) "
                + $"values ('LN_TransType', 0,'{escapeSql(v3Id)}', {platformId}, GetDate())";
            PelbenorContextSingleton.Get().ExecuteNonQueries(rawsql);
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a quoted SQL literal, e.g. ab'c becomes
        /// ab''c; null becomes an empty string.
        /// </summary>
        private static string escapeSql(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Returns a summary with every field at its default when the V3 ID is not in the cached
        /// list.
        /// </summary>
        public WageTypeSummary GetSummary(string v3Id)
        {
            var wageType = _wageTypes.FirstOrDefault(x => x.V3Id == v3Id);
            if (wageType != null)
                return composeSummary(wageType);
            else
                return new WageTypeSummary();
        }

        /// <summary>
        /// Number and name are looked up again in the platform list by ID, so a link changed
        /// through SetWageTypeID shows the new platform type. Flags become Ja or Nei, enum values
        /// become labels through WageTypeLabels, and the validator's results are attached.
        /// </summary>
        private WageTypeSummary composeSummary(WageType wageType)
        {
            return new WageTypeSummary
            {
                V3Id = wageType.V3Id,
                V3TypeName = wageType.V3TypeName,
                ID = wageType.ID,
                WageTypeNumber = getWageTypeNumber(wageType.ID),
                WageTypeName = getWageTypeName(wageType.ID),
                Base_EmploymentTax = wageType.Base_EmploymentTax ? "Ja" : "Nei",
                Base_Vacation = wageType.Base_Vacation ? "Ja" : "Nei",
                Base_Payment = wageType.Base_Payment ? "Ja" : "Nei",
                RatetypeColumn = WageTypeLabels.GetLabel<WageType.RateTypeColumn>(WageTypeLabels.rateTypeColumnLabels, wageType.RatetypeColumn),
                taxtype = WageTypeLabels.GetLabel<WageType.TaxType>(WageTypeLabels.taxTypeLabels, wageType.taxtype),
                HideFromPaycheck = wageType.HideFromPaycheck,
                SpecialAgaRule = WageTypeLabels.GetLabel<SpecialAgaRule>(WageTypeLabels.specialAgeRuleLabels, wageType.SpecialAgaRule),
                GetRateFrom = WageTypeLabels.GetLabel<GetRateFrom>(WageTypeLabels.getRateFromLabels, wageType.GetRateFrom),
                SpecialTaxAndContributionsRule = WageTypeLabels.GetLabel<SpecialTaxAndContributionsRule>(WageTypeLabels.specialTaxAndContributionsRuleLabels, wageType.SpecialTaxAndContributionsRule),
                Limit_type = WageTypeLabels.GetLabel<WageType.LimitType>(WageTypeLabels.limitTypeLabels, wageType.Limit_type),
                Limit_value = wageType.Limit_value,
                Limit_WageTypeNumber = wageType.Limit_WageTypeNumber,
                Limit_newRate = wageType.Limit_newRate,
                StandardWageTypeFor = WageTypeLabels.GetLabel<WageType.StdWageType>(WageTypeLabels.stdWageTypeLabels, wageType.StandardWageTypeFor),
                Rate = wageType.Rate,
                RateFactor = wageType.RateFactor,
                Increment = wageType.Increment,
                AccountNumber = wageType.AccountNumber,
                AccountNumber_balance = wageType.AccountNumber_balance,
                IncomeType = wageType.IncomeType,
                Benefit = wageType.Benefit,
                Description = wageType.Description,
                Systemtype = wageType.Systemtype,
                Validations = _validator.Validate(wageType),
            };
        }

        /// <summary>
        /// ID 0 and an unknown ID both give an empty WageType, so callers can read its fields
        /// without a null check.
        /// </summary>
        private WageType findPlatformWageType(int id)
        {
            if (id == 0)
                return new WageType();

            return _commonEntities.GetEntityList<WageType>().FirstOrDefault(x => x.ID == id) ?? new WageType();
        }

        /// <summary>
        /// Matches on the system type code by replacing the first three characters of the V3 code
        /// with UEWT, so ult123 looks for UEWT123. Codes of three characters or fewer, and the
        /// three listed codes in any letter case, get an empty WageType instead.
        /// </summary>
        private WageType findPlatformWageTypeByV3SystemType(string v3SystemType)
        {
            if (string.IsNullOrEmpty(v3SystemType) || v3SystemType.Length <= 3)
                return new WageType();

            if (v3SystemType.ToLower() == "ult308" || v3SystemType.ToLower() == "ult603" || v3SystemType.ToLower() == "ult880")
                return new WageType();

            return _commonEntities.GetEntityList<WageType>().FirstOrDefault(
                x => x.Systemtype == "UEWT" + v3SystemType.Substring(3)
                )
                ?? new WageType();
        }

        /// <summary>
        /// Empty string when no platform wage type has this ID.
        /// </summary>
        private string getWageTypeName(int id)
        {
            var wageType = _commonEntities.GetEntityList<WageType>().FirstOrDefault(x => x.ID == id);
            return wageType != null ? wageType.WageTypeName : "";
        }

        /// <summary>
        /// Number 0 when no platform wage type has this ID.
        /// </summary>
        private int getWageTypeNumber(int id)
        {
            var wageType = _commonEntities.GetEntityList<WageType>().FirstOrDefault(x => x.ID == id);
            return wageType != null ? wageType.WageTypeNumber : 0;
        }

        /// <summary>
        /// Throws with the database's last error text when the query fails. Each row becomes a
        /// WageType carrying the V3 fields and the linked platform ID from WebId, and integer flags
        /// count as true when nonzero.
        /// </summary>
        private List<WageType> getV3WageTypes(Filter filter)
        {
            if (!PelbenorContextSingleton.Get().RunSqlQuery(getWageTypeSql(filter), out var res))
                throw new Exception("Feil ved henting av lønnsarter i V3: " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse") + ".");

            var wageTypes = new List<WageType>();

            foreach (var row in res.AsEnumerable())
            {
                // RateFactor is stored as a percentage: a V3 factor of 1.5 becomes 150, and 0
                // becomes 100 rather than 0. The special tax rule and the limit type are cast
                // straight from their integer columns.
                var wageType = new WageType
                {
                    V3Id = DataRowParser.GetString(row, "ID"),
                    V3TypeName = DataRowParser.GetString(row, "TypeName"),
                    ID = DataRowParser.GetInt(row, "WebId"),
                    AccountNumber = DataRowParser.GetInt(row, "LR_Account"),
                    Base_Vacation = DataRowParser.GetInt(row, "Grl_Vacation") != 0,
                    Base_EmploymentTax = DataRowParser.GetInt(row, "Grl_AGA") != 0,
                    Base_Payment = DataRowParser.GetInt(row, "Grl_Payment") != 0,
                    taxtype = getTaxType(row),
                    HideFromPaycheck = DataRowParser.GetInt(row, "HideFromReport") != 0,
                    RatetypeColumn = getRateTypeColumn(row),
                    GetRateFrom = getGetRateFrom(row),
                    SpecialAgaRule = getSpecialAgaRule(row),
                    SpecialTaxAndContributionsRule = (SpecialTaxAndContributionsRule)DataRowParser.GetInt(row, "skavgregel"),
                    Limit_type = (WageType.LimitType)DataRowParser.GetInt(row, "LimitType"),
                    Limit_value = Convert.ToDecimal(DataRowParser.GetDouble(row, "LimitAmount")),
                    Limit_WageTypeNumber = DataRowParser.GetIntString(row, "LimitNewType"),
                    Limit_newRate = DataRowParser.GetDecimal(row, "LimitNewRate"),
                    StandardWageTypeFor = getStandardWageTypeFor(row),
                    Rate = DataRowParser.GetDecimal(row, "Rate"),
                    RateFactor = DataRowParser.GetDouble(row, "RateFactor") == 0 ? 100 : (decimal)DataRowParser.GetDouble(row, "RateFactor") * 100,
                    AccountNumber_balance = DataRowParser.GetInt(row, "SubAccount1_Minus"),
                    IncomeType = DataRowParser.GetString(row, "EDAGType"),
                    Benefit = DataRowParser.GetString(row, "EDAGBenefit"),
                    Description = DataRowParser.GetString(row, "EDAGDescription"),
                    V3Systemtype = DataRowParser.GetString(row, "PelbenorSystemType"),
                };

                // edge case: tying transaction typ in v3 without corresponding in the new system
                // e.g. lønn utbetalt utland ult880 in v3, pensjon utland in platform
                if (wageType.ID == 0)
                {
                    // Without a stored link, a match by system type is tried; if one is found, the
                    // link is saved so that the next load finds it through the join.
                    var autoID = findPlatformWageTypeByV3SystemType(wageType.V3Systemtype).ID;
                    if (autoID != 0)
                    {
                        updatePlatformEntityLink(wageType.V3Id, autoID);
                        wageType.ID = autoID;
                    }
                }

                // Fills the platform number, name and system type from the linked entry, or from
                // an empty WageType when there is no link or match.
                wageType.WageTypeNumber = findPlatformWageType(wageType.ID).WageTypeNumber;
                wageType.WageTypeName = findPlatformWageType(wageType.ID).WageTypeName;
                wageType.Systemtype = findPlatformWageType(wageType.ID).Systemtype;

                wageTypes.Add(wageType);
            }

            return wageTypes;
        }

        /// <summary>
        /// DeductionCategory 5 and 6 take precedence; otherwise the row's ID is looked up among the
        /// system-table IDs, and an ID not found there gives None.
        /// </summary>
        private WageType.StdWageType getStandardWageTypeFor(DataRow row)
        {
            // An empty map triggers a load, so if the system query returns no rows it runs again
            // for every row.
            if (systemWageTypes.Count == 0)
                loadSystemWageTypes();

            var deductionCategory = DataRowParser.GetInt(row, "DeductionCategory");
            switch (deductionCategory)
            {
                case 5: return WageType.StdWageType.Garnishment;
                case 6: return WageType.StdWageType.Contribution;
                default:
                    {
                        var key = DataRowParser.GetString(row, "ID");
                        if (!systemWageTypes.ContainsKey(key))
                            return WageType.StdWageType.None;
                        return systemWageTypes[key];
                    }
            }
        }

        /// <summary>
        /// Reads the single system row (top 1) and maps each of its six wage type ID columns to a
        /// role, so the map holds at most six entries. Dictionary.Add throws if two of these
        /// columns hold the same ID.
        /// </summary>
        private void loadSystemWageTypes()
        {
            if (!PelbenorContextSingleton.Get().RunSqlQuery(getSystemWageTypeSql(), out var res))
                throw new Exception("Feil ved henting av system lønnsarter i V3: " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse") + ".");

            systemWageTypes = new Dictionary<string, WageType.StdWageType>();
            foreach (var row in res.AsEnumerable())
            {
                systemWageTypes.Add(DataRowParser.GetString(row, "transtype_tax_prc"), WageType.StdWageType.TaxDrawPercent);
                systemWageTypes.Add(DataRowParser.GetString(row, "transtype_tax_table"), WageType.StdWageType.TaxDrawTable);
                systemWageTypes.Add(DataRowParser.GetString(row, "transtype_vacation"), WageType.StdWageType.HolidayPayThisYear);
                systemWageTypes.Add(DataRowParser.GetString(row, "transtype_vacation_lastyear"), WageType.StdWageType.HolidayPayLastYear);
                systemWageTypes.Add(DataRowParser.GetString(row, "transtype_vacation_tax"), WageType.StdWageType.HolidayPayWithTaxDeduction);
                systemWageTypes.Add(DataRowParser.GetString(row, "transtype_advancepayment"), WageType.StdWageType.AdvancePayment);
            }
        }

        private string getSystemWageTypeSql()
        {
            return @"select top 1 transtype_tax_prc, transtype_tax_table, transtype_vacation, transtype_vacation_lastyear
                        , transtype_vacation_tax, transtype_advancepayment
                from y..LN_System";
        }

        /// <summary>
        /// The flags are checked in a fixed order, so a row with both IsAGARef and IsPensionPart
        /// set counts as AgaRefund.
        /// </summary>
        private SpecialAgaRule getSpecialAgaRule(DataRow row)
        {
            if (DataRowParser.GetInt(row, "IsAGARef") != 0)
                return SpecialAgaRule.AgaRefund;

            if (DataRowParser.GetInt(row, "IsPensionPart") != 0)
                return SpecialAgaRule.AgaPension;

            if (DataRowParser.GetInt(row, "IsAgaRefExtra") != 0)
                return SpecialAgaRule.AgaRefund5Percent;

            return SpecialAgaRule.Regular;
        }

        /// <summary>
        /// V3 RateTypeColumn 1, 2 and 3 map to hourly, monthly and free rate on the employee; any
        /// other value, including 0, takes the rate from the wage type.
        /// </summary>
        private GetRateFrom getGetRateFrom(DataRow row)
        {
            var rateTypeColumn = DataRowParser.GetInt(row, "RateTypeColumn");
            switch (rateTypeColumn)
            {
                case 1: return GetRateFrom.HourlyPayEmployee;
                case 2: return GetRateFrom.MonthlyPayEmployee;
                case 3: return GetRateFrom.FreeRateEmployee;

                default: return GetRateFrom.WageType;
            }
        }

        /// <summary>
        /// V3 RateType 2 maps to salary scale and 3 to employee; 1 and every other value map to
        /// none.
        /// </summary>
        private WageType.RateTypeColumn getRateTypeColumn(DataRow row)
        {
            var rateType = DataRowParser.GetInt(row, "RateType");
            switch (rateType)
            {
                case 1: return WageType.RateTypeColumn.none;
                case 2: return WageType.RateTypeColumn.Salary_scale;
                case 3: return WageType.RateTypeColumn.Employee;

                default: return WageType.RateTypeColumn.none;
            }
        }

        /// <summary>
        /// The left joins keep wage types that have no EDAG directive or no link row, leaving their
        /// WebId and EDAG fields empty. Both sides of each join use the same collation so the
        /// string comparisons line up.
        /// </summary>
        private string getWageTypeSql(Filter filter)
        {
            return @"select tt.ID, tt.TypeName, tt.LR_Account, tt.Grl_Pension, tt.Grl_Vacation, tt.Grl_AGA, tt.Grl_Payment
                    , tt.Grl_SickPay, tt.Grl_Union, tt.Grl_Tax, tt.UseTaxPercent
                    , tt.Rounding, tt.IsHours, tt.IsAGARef, tt.IsPensionPart, tt.IsMonthly, tt.NoPostPayment
                    , tt.RateType, tt.RateFactor, tt.RateTypeColumn, tt.Rate, tt.SubAccount1_Minus
                    , tt.[Limit] LimitAmount,  tt.LimitType, tt.LimitNewRate, tt.LimitNewType, tt.Nettolonn
                    , tt.DeductionCategory, tt.HideFromReport, tt.PelbenorSystemType, tt.EDAGGF_Code
                    , tt.sailordays, tt.skavgregel, tt.ProUtlignet, tt.IsAgaRefExtra
                    , edag.EDAGType, edag.EDAGBenefit, edag.EDAGDescription, edag.EDAGPullDuty
                    , link.WebId
                from y..LN_TransType tt
                left join y..LN_GFDirective edag on tt.EDAGGF_Code collate Danish_Norwegian_CI_AS = edag.GFCode collate Danish_Norwegian_CI_AS
                left join c..PlatformEntityLink link on tt.Id collate Danish_Norwegian_CI_AS =link.LocalStringId collate Danish_Norwegian_CI_AS 
                    and link.TableName='LN_TransType'" + whereClause(filter);
        }

        /// <summary>
        /// ExcludeUnused keeps wage types that appear on a template of an employment which has a
        /// start date and either no end date or one no earlier than the year before the client
        /// start year. It also keeps wage types that appear in any transaction, and those with one
        /// of the three listed system types. getClientStartYear queries the database each time this
        /// text is built.
        /// </summary>
        private string whereClause(Filter filter)
        {
            if (filter.Equals(Filter.IncludeUnused))
                return "";

            return $@" where tt.Id in 
                (
                    select distinct TransType from y..LN_TransTemplate
                    where EmpNo in (select distinct EmpNo from c..LN_Employment where not StartDate is null and (EndDate is null or Year(EndDate)>=({getClientStartYear()}-1)))
                    union 
                    select distinct TransType from y..LN_trans
                    union
                    select id TransType from y..LN_TransType 
                    where PelbenorSystemType in ('ult50', 'ult51', 'ult52')
                )";
        }

        /// <summary>
        /// A nonzero Grl_Tax means table tax whatever UseTaxPercent says; UseTaxPercent chooses
        /// percent over none only when Grl_Tax is 0.
        /// </summary>
        private WageType.TaxType getTaxType(DataRow row)
        {
            if (DataRowParser.GetInt(row, "Grl_Tax") == 0 && DataRowParser.GetInt(row, "UseTaxPercent") == 0)
                return WageType.TaxType.Tax_None;

            else if (DataRowParser.GetInt(row, "Grl_Tax") != 0)
                return WageType.TaxType.Tax_Table;

            else
                return WageType.TaxType.Tax_Percent;
        }

        /// <summary>
        /// For each summary, the current platform wage type is fetched so that fields this program
        /// does not manage keep their values; ID, name and the two account numbers are overwritten
        /// and the result is sent back with PUT. The loop stops at the first failed GET or PUT and
        /// returns that response, leaving earlier updates in place. An empty list returns Ok at
        /// once.
        /// </summary>
        internal async Task<APIResponse> UpdateWageTypes(List<WageTypeSummary> list, IProgress<int> progress, CancellationToken cancelFlag)
        {
            int totalCount = list.Count;
            int count = 0;
            foreach (var summary in list)
            {
                // Checked before the counter moves, so the abort message counts only completed
                // updates.
                if (cancelFlag.IsCancellationRequested)
                    return APIResponse.Abort($"Oppdatering avbrutt etter oppdatering av {count} lønnsarter.");

                count++;
                // Integer percent: item 3 of 8 reports 37.
                progress.Report(count * 100 / totalCount);

                // Get existing WageType first to keep columns that can not be managed in this program
                var getResponse = await _configuration.GetSession().SafeGetIgnoreNulls<WageType>(string.Format("api/biz/wagetypes/{0}", summary.ID));
                if (!getResponse.IsSuccess)
                    return getResponse;

                var wageType = getResponse.Result;
                wageType.ID = summary.ID;
                // The platform name is set to the V3 type name, not to the summary's WageTypeName.
                wageType.WageTypeName = summary.V3TypeName;

                wageType.AccountNumber = summary.AccountNumber;
                wageType.AccountNumber_balance = summary.AccountNumber_balance;

                //Update name and account numbers on existing wage type
                var updateResponse = await _configuration.GetSession().Send(wageType,
                   string.Format("api/biz/wagetypes/{0}", summary.ID),
                   "put");

                if (!updateResponse.IsSuccess)
                {
                    return updateResponse;
                }
            }

            return APIResponse.Ok();
        }

        /// <summary>
        /// Returns the year from y..Bedrift, minus one unless the start month in y..System is 1;
        /// Arstall N with Startmaned 3 gives N-1. The current year is passed as the second argument
        /// to the query helper.
        /// </summary>
        private int getClientStartYear()
        {
            const string calendarYearSql =
                @"
                select top 1 
                    case 
                        when (select top 1 Startmaned from y..System)=1 then Arstall 
                        else Arstall-1 
                    end CalenderYear
                from y..Bedrift";
            return PelbenorContextSingleton.Get().RunSingleResultSqlQuery(calendarYearSql, DateTime.Now.Year);
        }
    }
}
