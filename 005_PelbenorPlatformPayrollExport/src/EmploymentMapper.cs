/*
 * Reads employment rows from a local SQL database and turns each one into an Employment object,
 * resolving employee and sub-entity IDs against lists preloaded in CommonEntities.
 * EmploymentMapper keeps the resulting list in _employments. It also builds an EmploymentSummary
 * per row, with readable labels, dimension texts and validation results, for display.
 * TransferEmploymentsAsync posts the chosen employments from that cached list to
 * "api/biz/employments". For each success it records the local ID and the returned web ID in
 * PlatformEntityLink. GetSummaryListAsync must run before TransferEmploymentsAsync, because only
 * it fills _employments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pelbenor.BizFactory;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    /// <summary>
    /// Holds the employments loaded by the last GetSummaryListAsync call, so a later transfer sends
    /// the same objects the user saw and selected.
    /// </summary>
    public class EmploymentMapper
    {
        readonly PlatformConfiguration _configuration;
        readonly CommonEntities _commonEntities;
        readonly EmploymentValidator _validator;
        readonly DimensionMapper _dimensionMapper;
        /// <summary>
        /// Stays null until GetSummaryListAsync runs, and each later call replaces it.
        /// TransferEmploymentsAsync reads it without a null check.
        /// </summary>
        List<Employment> _employments;

        public string CompanyName => _configuration.GetCompanyName();

        /// <summary>
        /// Enum-to-label tables like this one are read only through getDictionaryLabel. An enum
        /// value missing from a table, such as one cast from an unexpected database integer, shows
        /// as "Ugyldig: " plus the value.
        /// </summary>
        Dictionary<TypeOfEmployment, string> _typeOfEmployment = new Dictionary<TypeOfEmployment, string>
        {
            { TypeOfEmployment.Undefined, "Udefinert" },
            { TypeOfEmployment.Customary, "1 - Ordinært arbeidsforhold" },
            { TypeOfEmployment.Maritime, "2 - Maritimt arbeidsforhold" },
            { TypeOfEmployment.Consultant, "3 - Frilanser, oppdragstager" },
            { TypeOfEmployment.OutOfAgreement, "4 - Pensjon og annet uten arb.forhold" }
        };

        Dictionary<RemunerationType, string> _remunerationType = new Dictionary<RemunerationType, string>
        {
            { RemunerationType.Undefined, "Udefinert" },
            { RemunerationType.FixedRate, "1 - Fast lønner" },
            { RemunerationType.HourlyRate, "2 - Timelønnet" },
            { RemunerationType.PercentOfIncome, "3 - Provisjonslønnet" },
            { RemunerationType.Fee, "4 - Honorar" },
            { RemunerationType.PaidJob, "5 - Akkord" }
        };

        Dictionary<WorkingHoursScheme, string> _workingHoursScheme = new Dictionary<WorkingHoursScheme, string>
        {
            { WorkingHoursScheme.Undefined, "Udefinert" },
            { WorkingHoursScheme.Unshifted, "1 - Ikke skift" },
            { WorkingHoursScheme.OffShore, "2 - Arbeid offshore" },
            { WorkingHoursScheme.MaritimeContinuous, "3 - Helkontinuerlig skift" },
            { WorkingHoursScheme.MaritimeNonContinuous, "4 - Døgnkontinuerlig skift" },
            { WorkingHoursScheme.Shifted, "5 - Skiftarbeid (36,5 t/uke)" },
            { WorkingHoursScheme.ExceptionalShift, "6 - Andre skift" }
        };

        Dictionary<EmploymentType, string> _employmentType = new Dictionary<EmploymentType, string>
        {
            { EmploymentType.Undefined, "Udefinert" },
            { EmploymentType.Permanent, "1 - Fast ansatt" },
            { EmploymentType.Temporary, "2 - Midlertidig ansatt" }
        };

        Dictionary<EndDateReason, string> _endDateReason = new Dictionary<EndDateReason, string>
        {
            { EndDateReason.Undefined, "Udefinert" },
            { EndDateReason.ShouldNotBe, "1 - Skulle aldri vært rapportert" },
            { EndDateReason.ByFirmsDemand, "2 - Arb.giver har sagt opp arb.taker" },
            { EndDateReason.ByEmployeeNotice, "3 - Arb.taker har sagt opp" },
            { EndDateReason.WagerteriOrMain, "4 - Skiftet lønnssystem/regnskapsfører" },
            { EndDateReason.EmployeeCh, "5 - Endring org.struktur/internt jobbytte" },
            { EndDateReason.Expired, "6 - Kontrakt, engasjement utløpt" }
        };

        Dictionary<ShipTypeOfShip, string> _shipType = new Dictionary<ShipTypeOfShip, string>
        {
            { ShipTypeOfShip.Undefined, "Udefinert" },
            { ShipTypeOfShip.Other, "1 - Annet" },
            { ShipTypeOfShip.DrillingPlatform, "2 - Boreplattform" },
            { ShipTypeOfShip.Tourist, "3 - Turist" }
        };

        Dictionary<ShipRegistry, string> _shipReg = new Dictionary<ShipRegistry, string>
        {
            { ShipRegistry.UnDecided, "Udefinert" },
            { ShipRegistry.InternationalNorwegian, "1 - Norsk internasjonalt skipsregister" },
            { ShipRegistry.Norwegian, "2 - Norsk ordinært skipsregister" },
            { ShipRegistry.Foreign, "3 - Utenlands skipsregister" }
        };

        Dictionary<ShipTradeArea, string> _shipTradeArea = new Dictionary<ShipTradeArea, string>
        {
            { ShipTradeArea.Undefined, "Udefinert" },
            { ShipTradeArea.Domestic, "1 - Innenriks" },
            { ShipTradeArea.Foreign, "2 - Utenriks" }
        };

        /// <summary>
        /// Only stores the dependencies. Nothing is loaded until GetSummaryListAsync is called.
        /// </summary>
        public EmploymentMapper(PlatformConfiguration configuration, CommonEntities commonEntities, EmploymentValidator validator, DimensionMapper dimensionMapper)
        {
            _configuration = configuration;
            _commonEntities = commonEntities;
            _validator = validator;
            _dimensionMapper = dimensionMapper;
        }

        /// <summary>
        /// Loads the dimension mapping and common entities, queries the employments, caches them in
        /// _employments and returns one summary per employment in query order.
        /// </summary>
        public async Task<List<EmploymentSummary>> GetSummaryListAsync()
        {
            _dimensionMapper.LoadMapping();
            // Must finish before getV3Employments, which looks up employees and sub-entities in
            // the lists this loads. composeSummary also reads its dimension values.
            await _commonEntities.LoadAllAsync();
            _employments = getV3Employments();
            return _employments.Select(x => composeSummary(x)).ToList();
        }

        /// <summary>
        /// Progress is reported as an integer percentage of employmentsIds.Count. For example, with
        /// 4 IDs, the second employment reports 2 * 100 / 4 = 50. The method returns the first
        /// failing response and stops. Employments posted before that stay posted and linked.
        /// </summary>
        public async Task<APIResponse> TransferEmploymentsAsync(List<int> employmentsIds, IProgress<int> progress, CancellationToken cancelFlag)
        {
            int totalCount = employmentsIds.Count;
            int count = 0;
            // Only employments cached by GetSummaryListAsync are candidates. IDs in the list with
            // no cached match are skipped but still count in totalCount.
            foreach (Employment employment in _employments.Where(x => employmentsIds.Contains(x.V3Id)))
            {
                // Cancellation is checked before each employment, so an employment whose post has
                // started is always finished and linked first. The abort message carries the
                // number handled so far.
                if (cancelFlag.IsCancellationRequested)
                {
                    return APIResponse.Abort($"Overfrøing avbrutt etter overføring av {count} ansettelsesforhold.");
                }

                count++;
                progress.Report(count * 100 / totalCount);

                DimensionMappingResult map = await _dimensionMapper.BuildLinkedDimensions(_configuration.GetSession(), employment.V3Dims);
                // An existing dimension combination is referenced by its ID. Otherwise the
                // dimension values themselves are attached so they are sent with the employment.
                if (map.CombinationExists)
                {
                    employment.DimensionsID = map.DimensionsID;
                }
                else
                {
                    employment.Dimensions = map.Dimensions;
                }

                APIResponse result = await _configuration.GetSession().SendIgnoreNulls(employment, "api/biz/employments", "post");
                if (!result.IsSuccess)
                {
                    return result;
                }

                // Unknown members in the response are ignored, so only the new record's ID needs
                // to deserialize for the link insert below.
                var setting = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
                Employment res = JsonConvert.DeserializeObject<Employment>(result.ResponseRaw, setting);
                // Deleting any earlier link for this local ID before inserting keeps one
                // PlatformEntityLink row per employment. The WebId selected in getSql comes from
                // that row.
                PelbenorContextSingleton.Get().ExecuteNonQueries($"delete from c..PlatformEntityLink where LocalId={employment.V3Id} and TableName ='LN_Employment'");
                PelbenorContextSingleton.Get().ExecuteNonQueries(
                "insert into c..PlatformEntityLink(TableName, LocalID, LocalStringID, WebID, CreatedDate) " +
                $"values ('LN_Employment', {employment.V3Id}, '', {res.ID}, GetDate())");
            }

            return APIResponse.Ok();
        }

        /// <summary>
        /// Returns null when summary is null. Otherwise it returns the labelled field pairs built
        /// by EmploymentSummary.ToDictionary.
        /// </summary>
        public Dictionary<string, string> GetEmploymentDetails(EmploymentSummary summary)
        {
            return summary?.ToDictionary(_dimensionMapper);
        }

        /// <summary>
        /// Throws when the query fails, with the connection's last error text, or a fixed message
        /// if it has none. An empty result gives an empty list.
        /// </summary>
        List<Employment> getV3Employments()
        {
            bool result = PelbenorContextSingleton.Get().RunSqlQuery(getSql(), out DataTable table);
            if (!result)
            {
                throw new Exception($"Feil ved henting av ansattelsesforhold i V3: {PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse")}.");
            }

            List<Employment> employments = new List<Employment>();
            foreach (DataRow row in table.AsEnumerable())
            {
                // ID comes from the link table's WebId, so it is set only for employments linked
                // by an earlier transfer. Enum fields are plain casts from database integers, with
                // no range check.
                Employment employment = new Employment
                {
                    V3Id = DataRowParser.GetInt(row, "Id"),
                    ID = DataRowParser.GetInt(row, "WebId"),
                    Deleted = false,
                    EmployeeNumber = DataRowParser.GetInt(row, "empNo"),
                    EmployeeName = DataRowParser.GetString(row, "EmployeeName"),
                    EmployeeID = getEmployeeId(DataRowParser.GetInt(row, "empNo")),
                    DimensionsID = getDimensionId(row),
                    SubEntityID = getSubEntity(DataRowParser.GetString(row, "OrgNo")).ID,
                    JobCode = DataRowParser.GetString(row, "JobCode"),
                    JobName = DataRowParser.GetString(row, "JobTitle"),
                    Standard = DataRowParser.GetInt(row, "standard") != 0,
                    StartDate = DataRowParser.GetDateTime(row, "StartDate"),
                    EndDate = optionalDate(DataRowParser.GetDateTime(row, "EndDate")),
                    SeniorityDate = optionalDate(DataRowParser.GetDateTime(row, "Stat_ServiceStart")),
                    LastSalaryChangeDate = optionalDate(DataRowParser.GetDateTime(row, "loennsendring")),
                    LastWorkPercentChangeDate = optionalDate(DataRowParser.GetDateTime(row, "work_percent_changed")),
                    HourRate = DataRowParser.GetDecimal(row, "HourRate"),
                    MonthRate = DataRowParser.GetDecimal(row, "MonthRate"),
                    UserDefinedRate = DataRowParser.GetDecimal(row, "UserDefinedRate"),
                    TypeOfEmployment = (TypeOfEmployment)DataRowParser.GetInt(row, "arbeidsforhold"),
                    RemunerationType = (RemunerationType)DataRowParser.GetInt(row, "Stat_Paymentform"),
                    WorkingHoursScheme = (WorkingHoursScheme)DataRowParser.GetInt(row, "Stat_ShiftWork"),
                    EmploymentType = (EmploymentType)DataRowParser.GetInt(row, "ansettelsesform"),
                    EndDateReason = (EndDateReason)DataRowParser.GetInt(row, "sluttaarsak"),
                    WorkPercent = DataRowParser.GetInt(row, "Work_Percent"),
                    HoursPerWeek = toDecimal(DataRowParser.GetDouble(row, "HoursPerWeek")),
                    LedgerAccount = DataRowParser.GetInt(row, "LR_account") <= 0 ? "" : DataRowParser.GetInt(row, "LR_account").ToString(),
                    ShipType = (ShipTypeOfShip)DataRowParser.GetInt(row, "shiptype"),
                    ShipReg = (ShipRegistry)DataRowParser.GetInt(row, "shipreg"),
                    TradeArea = (ShipTradeArea)DataRowParser.GetInt(row, "shiparea")
                };

                // Copies columns Dim1 to Dim10 into V3Dims[0] to V3Dims[9]. Index n holds column
                // Dim(n + 1), and the summary code relies on that offset.
                for (int n = 0; n < 10; n++)
                {
                    employment.V3Dims[n] = DataRowParser.GetInt(row, "Dim" + (n + 1));
                }

                employments.Add(employment);
            }

            return employments;
        }

        /// <summary>
        /// Builds the display row for one employment. Dates are formatted as dd.MM.yyyy, and null
        /// dates stay null. Validation runs here once per summary.
        /// </summary>
        private EmploymentSummary composeSummary(Employment employment)
        {
            EmploymentSummary summary = new EmploymentSummary
            {
                IsSelected = false,
                V3Id = employment.V3Id,
                Id = employment.ID,
                EmployeeNumber = employment.EmployeeNumber,
                EmployeeName = employment.EmployeeName,
                SubEntityName = getSubEntity(employment.SubEntityID).BusinessRelationInfo?.Name,
                JobCode = employment.JobCode,
                JobName = employment.JobName,
                Standard = employment.Standard,
                StartDate = employment.StartDate?.ToString("dd.MM.yyyy"),
                EndDate = employment.EndDate?.ToString("dd.MM.yyyy"),
                SeniorityDate = employment.SeniorityDate?.ToString("dd.MM.yyyy"),
                LastSalaryChangeDate = employment.LastSalaryChangeDate?.ToString("dd.MM.yyyy"),
                LastWorkPercentChangeDate = employment.LastWorkPercentChangeDate?.ToString("dd.MM.yyyy"),
                HourRate = employment.HourRate,
                MonthRate = employment.MonthRate,
                UserDefinedRate = employment.UserDefinedRate,
                TypeOfEmploymentLabel = getDictionaryLabel(_typeOfEmployment, employment.TypeOfEmployment),
                RemunerationLabel = getDictionaryLabel(_remunerationType, employment.RemunerationType),
                WorkingHoursSchemeLabel = getDictionaryLabel(_workingHoursScheme, employment.WorkingHoursScheme),
                EmploymentTypeLabel = getDictionaryLabel(_employmentType, employment.EmploymentType),
                EndDateReasonLabel = getDictionaryLabel(_endDateReason, employment.EndDateReason),
                WorkPercent = employment.WorkPercent,
                HoursPerWeek = employment.HoursPerWeek,
                LedgerAccount = getLedgerAccountLabel(employment.LedgerAccount),
                ShipTypeLabel = getDictionaryLabel(_shipType, employment.ShipType),
                ShipRegLabel = getDictionaryLabel(_shipReg, employment.ShipReg),
                ShipTradeAreaLabel = getDictionaryLabel(_shipTradeArea, employment.TradeArea),
                Validations = _validator.Validate(employment),
            };

            // Only dimension types present in the mapping get a label. Slots of V3DimLabel for
            // unmapped types stay null.
            foreach (DimensionTypeMapping dimType in _dimensionMapper.Mappings)
            {
                // V3TypeID is 1-based, so type 3 reads V3Dims[2]. The name is looked up by both
                // type and number.
                V3DimValue dimValue = _commonEntities.V3DimValues.FirstOrDefault(x => x.DimType == dimType.V3TypeID && x.Number == employment.V3Dims[dimType.V3TypeID - 1]);
                // Gives the number alone, or the number, a space and the name. For example, value
                // 120 with a name "Salg" gives "120 Salg", and an unknown value gives "120".
                summary.V3DimLabel[dimType.V3TypeID - 1] = $@"{employment.V3Dims[dimType.V3TypeID - 1]}{(dimValue == null ? "" : " " + dimValue.Name)}";
            }

            return summary;
        }

        /// <summary>
        /// Blank or "0" gives an empty label. A number not found among the accounts gives "Ikke
        /// funnet: " plus the number. A match joins number and name with no separator, so 5000 and
        /// "Lønn" give "5000Lønn".
        /// </summary>
        string getLedgerAccountLabel(string ledgerAccount)
        {
            if (string.IsNullOrWhiteSpace(ledgerAccount) || ledgerAccount == "0")
            {
                return "";
            }

            Account result = _commonEntities.GetEntityList<Account>().FirstOrDefault(x => x.AccountNumber.ToString() == ledgerAccount);

            return result == null ? "Ikke funnet: " + ledgerAccount : result.AccountNumber + result.AccountName;
        }

        /// <summary>
        /// Returns a new empty SubEntity instead of null when no ID matches. Callers can then read
        /// its members directly, though BusinessRelationInfo can still be null.
        /// </summary>
        SubEntity getSubEntity(int id)
        {
            return _commonEntities.GetEntityList<SubEntity>().FirstOrDefault(x => x.ID == id) ?? new SubEntity();
        }

        int getDimensionId(DataRow row)
        {
            return 0;
        }

        /// <summary>
        /// Selects employments that have a start date and either no end date or an end year at
        /// least one below the client start year. Rows also qualify with a start date alone when
        /// the employment appears in a transaction of type '50' or in a batch with status above
        /// zero. If the client start year is Y, employments ending in Y - 1 or later are kept.
        /// OrgNo falls back to the employee details value when the employment's own is null or
        /// empty.
        /// </summary>
        string getSql()
        {
            return $@"select pel.WebId, em.Id, em.EmpNo, n.Name EmployeeName, em.StartDate, em.EndDate, em.sluttaarsak
                    , em.JobCode, em.JobTitle, em.Standard, em.LR_account, em.Work_Percent, em.HoursPerWeek
                    , em.HourRate, em.MonthRate, em.UserdefinedRate
                    , em.Dim1, em.Dim2, em.Dim3, em.Dim4, em.Dim5, em.Dim6, em.Dim7, em.Dim8, em.Dim9, em.Dim10
                    , case when isnull(em.OrgNo, '') = '' then ed.OrgNo else em.OrgNo end OrgNo
                    , em.Stat_Paymentform, em.Stat_ServiceStart, em.Stat_ShiftWork
                    , em.shipreg, em.shiptype, em.shiparea
                    , em.arbeidsforhold, em.standard, em.ansettelsesform, em.work_percent_changed, em.loennsendring
                from c..LN_Employment em
                left join y..LN_EmployeeDetails ed on em.EmpNo = ed.EmpNo
                left join c..tl_Employee e on em.EmpNo=e.EmployeeNumber
                left join c..c_name n on e.NameId=n.Id
                left join c..PlatformEntityLink pel on em.Id=pel.LocalId and pel.TableName='LN_Employment'
                where em.StartDate is not null and (em.EndDate is null or Year(em.EndDate)>=({getClientStartYear()}-1))
                    or (em.StartDate is not null and em.Id in (select distinct t.employmentid from y..LN_Trans t left join y..LN_TransBatch b on t.Batchid=b.Id where t.TransType='50' or b.Status>0))";
        }

        /// <summary>
        /// Returns 0 when the employee number is 0 or no loaded employee has that number. An
        /// employee number is never resolved to a missing entity.
        /// </summary>
        int getEmployeeId(int employeeNumber)
        {
            if (employeeNumber == 0)
            {
                return 0;
            }

            Employee result = _commonEntities.GetEntityList<Employee>().FirstOrDefault(x => x.EmployeeNumber == employeeNumber);
            return result == null ? 0 : result.ID;
        }

        /// <summary>
        /// Normalises an organisation number before matching. For example, "NO 123 456 789 MVA"
        /// becomes "no123456789mva" and then "123456789". Anything not exactly 9 characters after
        /// cleaning gives an empty SubEntity.
        /// </summary>
        SubEntity getSubEntity(string organizationNumber)
        {
            if (string.IsNullOrWhiteSpace(organizationNumber))
            {
                return new SubEntity();
            }

            // Replace("no", "") removes every occurrence of "no", not only a leading country
            // prefix. Digits are unaffected.
            string entityNumber = organizationNumber.ToLower().Replace(" ", "").Replace("mva", "").Replace("no", "").Trim();
            if (entityNumber.Length != 9)
            {
                return new SubEntity();
            }

            // Only sub-entities with a nonzero SuperiorOrganizationID can match. When none does,
            // an empty SubEntity with its default ID is returned.
            return _commonEntities.GetEntityList<SubEntity>().FirstOrDefault(x => x.OrgNumber == entityNumber && x.SuperiorOrganizationID != 0) ?? new SubEntity();
        }

        /// <summary>
        /// Convert.ToDecimal(double) throws OverflowException for NaN, infinities and values beyond
        /// the decimal range. Those cases become 0 here.
        /// </summary>
        decimal toDecimal(double value)
        {
            try
            {
                return Convert.ToDecimal(value);
            }
            catch (Exception)
            {
                return 0m;
            }
        }

        /// <summary>
        /// DateTime.MinValue is the sentinel for "no date" and becomes null. Every other value is
        /// kept as it is.
        /// </summary>
        DateTime? optionalDate(DateTime date)
        {
            return date == DateTime.MinValue ? default(DateTime?) : date;
        }

        /// <summary>
        /// Throws ArgumentNullException only for a null table. A key with no entry gives "Ugyldig:
        /// " plus the key's text. For an enum cast from 9 with no named member, that is "Ugyldig:
        /// 9".
        /// </summary>
        string getDictionaryLabel<T>(Dictionary<T, string> dictionary, T key)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (dictionary.TryGetValue(key, out string label))
            {
                return label;
            }

            return "Ugyldig: " + key;
        }

        /// <summary>
        /// Reads Arstall from the first Bedrift row. It returns that year when the first Startmaned
        /// in System is 1, and the year before otherwise. The current year is passed as the call's
        /// second argument.
        /// </summary>
        int getClientStartYear()
        {
            return PelbenorContextSingleton.Get().RunSingleResultSqlQuery($@"
                select top 1 
                    case 
                        when (select top 1 Startmaned from y..System)=1 then Arstall 
                        else Arstall-1 
                    end CalenderYear
                from y..Bedrift", DateTime.Now.Year);
        }
    }

    /// <summary>
    /// Flat, display-ready copy of one employment. Enum values are already turned into labels and
    /// dates into strings, so the UI needs no lookups.
    /// </summary>
    public class EmploymentSummary : IValidatedEntity
    {
        public bool IsSelected { get; set; }
        public int V3Id { get; set; }
        public int Id { get; set; }
        public int EmployeeNumber { get; set; }
        public string EmployeeName { get; set; }
        public int DimensionsID { get; set; }
        public string SubEntityName { get; set; }
        public string JobCode { get; set; }
        public string JobName { get; set; }
        public bool Standard { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string SeniorityDate { get; set; }
        public string LastSalaryChangeDate { get; set; }
        public string LastWorkPercentChangeDate { get; set; }
        public decimal HourRate { get; set; }
        public decimal MonthRate { get; set; }
        public decimal UserDefinedRate { get; set; }
        public string TypeOfEmploymentLabel { get; set; }
        public string RemunerationLabel { get; set; }
        public string WorkingHoursSchemeLabel { get; set; }
        public string EmploymentTypeLabel { get; set; }
        public string EndDateReasonLabel { get; set; }
        public decimal WorkPercent { get; set; }
        public decimal HoursPerWeek { get; set; }
        public string LedgerAccount { get; set; }
        public int RegulativeGroupID { get; set; }
        public int RegulativeStepNr { get; set; }
        public string ShipTypeLabel { get; set; }
        public string ShipRegLabel { get; set; }
        public string ShipTradeAreaLabel { get; set; }
        /// <summary>
        /// Derived from Standard on each read. Nothing stores it separately.
        /// </summary>
        public string StandardLabel { get { return Standard ? "Ja" : "Nei"; } }
        /// <summary>
        /// Ten slots, matching the ten dimension columns. The slot for dimension type t is index t
        /// - 1.
        /// </summary>
        public string[] V3DimLabel { get; set; } = new string[10];
        public List<ValidationResult> Validations { get; set; }
        /// <summary>
        /// True when any validation result is an Error with exactly the description "Allerede
        /// overført". Validations must be set first, as composeSummary does.
        /// </summary>
        public bool AlreadyTransferred { get { return Validations.Any(x => x.Type == ValidationResultType.Error && x.Description == "Allerede overført"); } }

        /// <summary>
        /// Returns fixed-label pairs in a set order, followed by one entry per mapped dimension.
        /// Decimals use the "0.00" format under the current culture, so a work percent of 80
        /// becomes "80.00" or "80,00".
        /// </summary>
        public Dictionary<string, string> ToDictionary(DimensionMapper dimensionMapper)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>
            {
                { "Stillings id", Id.ToString() },
                { "Ansattnr", EmployeeNumber.ToString() },
                { "Ansattnavn", EmployeeName },
                { "Virksomhet", SubEntityName },
                { "Stillingskode", JobCode },
                { "Stillingsnavn", JobName },
                { "Standard stilling?", StandardLabel },
                { "Hovedbokskonto lønn", LedgerAccount },
                { "Startdato", StartDate },
                { "Ev. sluttdato", EndDate },
                { "Annsientietsdato", SeniorityDate },
                { "Stillingsbrøk", WorkPercent.ToString("0.00") },
                { "Timer pr. uke", HoursPerWeek.ToString("0.00") },
                { "Siste endring stillingsbrøk", LastWorkPercentChangeDate },
                { "Månedssats", MonthRate.ToString("0.00") },
                { "Timesats", HourRate.ToString("0.00") },
                { "Frisats", UserDefinedRate.ToString("0.00") },
                { "Type arbeidsforhold", TypeOfEmploymentLabel },
                { "Avlønningtype", RemunerationLabel },
                { "Skiftarbeid", WorkingHoursSchemeLabel },
                { "Ansettelsesform", EmploymentTypeLabel },
                { "Sluttårsak", EndDateReasonLabel },
                { "Siste lønnsendring", LastSalaryChangeDate },
                { "Skipstype", ShipTypeLabel },
                { "Skipsregister", ShipRegLabel },
                { "Fartsområde skip", ShipTradeAreaLabel },
            };

            foreach (DimensionTypeMapping dim in dimensionMapper.Mappings)
            {
                // Dictionary.Add throws ArgumentException if a mapping's V3Name equals a fixed
                // label or another mapping's name.
                dictionary.Add(dim.V3Name, V3DimLabel[dim.V3TypeID - 1]);
            }

            return dictionary;
        }
    }
}
