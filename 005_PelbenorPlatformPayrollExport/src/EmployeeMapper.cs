/*
 * Reads employees from the V3 database with SQL and maps each row into a platform Employee with
 * its address, phone, email, bank account and sub-entity. It then turns the results into
 * EmployeeSummary rows that carry validation results, and posts the selected employees one by one
 * to the employees API. GetSummaryListAsync must run first. It loads sub-entities and platform
 * employees into the shared CommonEntities, fills _locations and caches _employees, and both
 * TransferEmployeesAsync and the sub-entity lookups read all of these later. Each employee's
 * sub-entity comes from its organisation number, with a fallback to the only V3 location or to the
 * employee's top-ranked employment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.BizFactory;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    /// <summary>
    /// Keeps state between GetSummaryListAsync and TransferEmployeesAsync, so both must be called
    /// on the same instance.
    /// </summary>
    public class EmployeeMapper
    {
        private readonly PlatformConfiguration _configuration;
        private readonly CommonEntities _commonEntities;
        private readonly BankAccountValidator _bankAccountValidator;
        private readonly EmployeeValidator _employeeValidator;

        /// <summary>
        /// Organisation numbers of all V3 locations. It starts empty and is refilled by each
        /// GetSummaryListAsync before employees are mapped, because getAlternativeEntity branches
        /// on its count.
        /// </summary>
        private List<string> _locations = new List<string>();
        /// <summary>
        /// Null until GetSummaryListAsync completes, so calling TransferEmployeesAsync first throws
        /// NullReferenceException.
        /// </summary>
        private List<Employee> _employees;
        public string CompanyName => _configuration.GetCompanyName();

        /// <summary>
        /// Turns the code from SocialSecurityNumberValidator.GetSexCode into a Norwegian label.
        /// composeEmployeeSummary indexes it directly, so a code other than these three keys throws
        /// KeyNotFoundException.
        /// </summary>
        readonly Dictionary<string, string> _sexLabel = new Dictionary<string, string>
        {
            { "0", "Ikke valgt" },
            { "1", "Kvinne" },
            { "2", "Mann" }
        };

        public EmployeeMapper(
            PlatformConfiguration configuration,
            CommonEntities commonEntities,
            BankAccountValidator bankAccountValidator,
            EmployeeValidator employeeValidator)
        {
            _configuration = configuration;
            _commonEntities = commonEntities;
            _bankAccountValidator = bankAccountValidator;
            _employeeValidator = employeeValidator;
        }

        /// <summary>
        /// Loads and maps every V3 employee selected by getSql, caches the mapped employees for
        /// transfer, and returns one validated summary per employee.
        /// </summary>
        public async Task<List<EmployeeSummary>> GetSummaryListAsync()
        {
            // Both entity lists must be loaded before mapping: the sub-entity lookups read the
            // SubEntity list, and the validator compares against the loaded Employee list.
            await _commonEntities.LoadAsync<SubEntity>();
            await _commonEntities.LoadAsync<Employee>();
            // Locations are read before employees because getAlternativeEntity, which runs during
            // mapping, decides by their count.
            _locations = getV3Locations();

            _employees = await getV3EmployeesAsync();

            // Each summary runs every validator rule against the platform employees loaded above.
            return _employees.Select(x => composeEmployeeSummary(x)).ToList();
        }

        private List<string> getV3Locations()
        {
            DataTable dataTable;
            var success = PelbenorContextSingleton.Get().RunSqlQuery(
                "select Id, OrgNo from c..LN_Localization",
                out dataTable);

            // A failed query aborts the whole load, and the exception message carries the
            // connection's last error.
            if (!success)
            {
                throw new Exception("Feil ved henting av virksomheter i V3: " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse") + ".");
            }

            var locations = new List<string>();
            // Every row adds one entry, duplicates and blanks included, so a single blank row
            // still counts as exactly one location.
            foreach (DataRow row in dataTable.AsEnumerable())
            {
                locations.Add(DataRowParser.GetString(row,"OrgNo"));
            }
            return locations;
        }

        /// <summary>
        /// Posts only the cached employees whose number appears in employeeNumbers; a requested
        /// number that is not in the cache is skipped without notice.
        /// </summary>
        public async Task<APIResponse> TransferEmployeesAsync(List<int> employeeNumbers, IProgress<int> progress, CancellationToken cancelFlag)
        {
            // Progress is measured against the requested count. If some numbers are not cached or
            // appear twice, the percentage never reaches 100. An empty list skips the loop and
            // never divides.
            int totalCount = employeeNumbers.Count;
            int count = 0;
            foreach (var employee in _employees.Where(x => employeeNumbers.Contains(x.EmployeeNumber)))
            {
                // Cancellation is checked before each post, so employees already posted stay
                // posted, and the message reports how many there were.
                if (cancelFlag.IsCancellationRequested)
                {
                    return APIResponse.Abort($"Overføring avbrutt etter overføring av {count} ansatte.");
                }
                count++;
                // Integer percentage: 3 of 4 gives 300/4 = 75. It is reported before the post, so
                // 100 appears while the last employee is still being sent.
                progress.Report(count*100/totalCount);
                var response = await _configuration.GetSession().SendIgnoreNulls(employee, "api/biz/employees", "post");
                // Stops at the first failed post and returns that response; the employees posted
                // before it remain transferred.
                if (!response.IsSuccess)
                {
                    return response;
                }
            }
            return APIResponse.Ok();
        }

        /// <summary>
        /// Builds one Employee per row of getSql. Each bank-account lookup is awaited in turn, so
        /// rows are mapped one after another.
        /// </summary>
        private async Task<List<Employee>> getV3EmployeesAsync()
        {
            DataTable dataTable;
            var success = PelbenorContextSingleton.Get().RunSqlQuery(
                getSql(),
                out dataTable);

            if (!success)
            {
                throw new Exception("Feil ved henting av ansatte i V3: " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse") + ".");
            }

            var employees = new List<Employee>();
            
            foreach (DataRow row in dataTable.AsEnumerable())
            {
                // Sex is derived from the social security number, not read from a column. The
                // sub-entity lookup returns an empty SubEntity when nothing matches, so reading
                // .ID never meets null; the validator then checks SubEntityID against 0. The SQL
                // coalesces international_type to 0, so its string form is always a number.
                var employee = new Employee
                {
                    Deleted = false,
                    EmployeeNumber = DataRowParser.GetInt(row, "EmployeeNumber"),
                    SocialSecurityNumber = DataRowParser.GetString(row, "SosialSecurityNumber"),
                    Sex = SocialSecurityNumberValidator.GetSexCode(DataRowParser.GetString(row, "SosialSecurityNumber")),
                    SubEntityID = getSubEntity(DataRowParser.GetInt(row, "EmployeeNumber"), DataRowParser.GetString(row, "OrgNo")).ID,
                    InternationalID = DataRowParser.GetString(row, "international_ident"),
                    InternasjonalIDType = DataRowParser.GetInt(row, "international_type").ToString(),
                    InternasjonalIDCountry = DataRowParser.GetString(row, "international_land"),
                    PaymentInterval = (PaymentInterval)DataRowParser.GetInt(row, "PaymentInterval"),
                    FreeText = DataRowParser.GetString(row, "Kommentar"),
                    BusinessRelationInfo = new BusinessRelation
                    {
                        Name = DataRowParser.GetString(row, "Name"),
                        InvoiceAddress = composeAddress(row),
                        DefaultPhone = composePhoneNumber(row),
                        DefaultEmail = composeEmailAddress(row),
                        DefaultBankAccount = await composeBankAccountAsync(row),
                    },
                    Employments = new List<Employment>()
                };

                // BirthDate stays unset when neither the column nor the social security number
                // gives a year from 1900 to the current year. getBirthDate is evaluated twice with
                // the same arguments.
                if (getBirthDate(DataRowParser.GetDateTime(row, "BirthDate"), DataRowParser.GetString(row, "SosialSecurityNumber")) != DateTime.MinValue)
                {
                    employee.BirthDate = getBirthDate(DataRowParser.GetDateTime(row, "BirthDate"),
                        DataRowParser.GetString(row, "SosialSecurityNumber"));
                }

                employees.Add(employee);
            }
            return employees;
        }

        /// <summary>
        /// AddressCount of zero means the employee has no c_address row, so InvoiceAddress stays
        /// null. Field&lt;int&gt; needs a non-null value, and count(*) always supplies one.
        /// </summary>
        private static Address composeAddress(DataRow row)
        {
            if (row.Field<int>("AddressCount") <= 0)
            {
                return null;
            }

            return new Address
            {
                AddressLine1 = DataRowParser.GetString(row, "Address"),
                AddressLine2 = DataRowParser.GetString(row, "Address2"),
                AddressLine3 = "",
                PostalCode = DataRowParser.GetString(row, "Postal_code"),
                City = DataRowParser.GetString(row, "City"),
                CountryCode = DataRowParser.GetString(row, "Country_Code"),
                Country = DataRowParser.GetString(row, "Country")
            };
        }

        /// <summary>
        /// PhoneCount counts only the two phone types the SQL selects. PhonePrefix comes from
        /// joining the address country code with the country-code table, which is why it is used
        /// only when an address exists.
        /// </summary>
        private static Phone composePhoneNumber(DataRow row)
        {
            if (row.Field<int>("PhoneCount") <= 0)
            {
                return null;
            }

            return new Phone
            {
                Number = DataRowParser.GetString(row, "PhoneNumber"),
                CountryCode = DataRowParser.GetInt(row, "AddressCount") > 0 ? DataRowParser.GetString(row, "PhonePrefix") : ""
            };
        }

        private static Email composeEmailAddress(DataRow row)
        {
            // No email row means DefaultEmail stays null; the email validation rule treats that as
            // passing.
            if (DataRowParser.GetInt(row, "EmailAddressCount") <= 0)
            {
                return null;
            }

            return new Email
            {
                EmailAddress = DataRowParser.GetString(row, "EmailAddress")
            };
        }

        /// <summary>
        /// Prefers the domestic account number and falls back to the IBAN when the number does not
        /// reduce to 11 digits. It returns null when neither form passes; otherwise it returns
        /// whatever FindBankAccountAsync gives, null included.
        /// </summary>
        private async Task<BankAccount> composeBankAccountAsync(DataRow row)
        {
            string accountNumber = trimBankAccountNumber(DataRowParser.GetString(row, "BancAccount"));

            if (string.IsNullOrWhiteSpace(accountNumber))
            {
                accountNumber = trimIban(DataRowParser.GetString(row, "IbanNr"));
            }

            if (string.IsNullOrWhiteSpace(accountNumber))
            {
                return null;
            }

            var bankAccount = await _bankAccountValidator.FindBankAccountAsync(accountNumber);
            // Only a found account is tagged as an employee account.
            if (bankAccount != null)
            {
                bankAccount.BankAccountType = "employee";
            }

            return bankAccount;
        }

        private string trimBankAccountNumber(string bankAccountNumber)
        {
            // Removes every non-digit and keeps the result only when exactly 11 digits remain,
            // e.g. "1234.56.78903" becomes "12345678903". Any other length returns null, so the
            // IBAN is tried instead.
            var bankAccount = new Regex(@"[^\d]").Replace(bankAccountNumber, "");
            if (bankAccount.Length != 11)
            {
                return null;
            }

            return bankAccount;
        }

        private string trimIban(string iban)
        {
            if (string.IsNullOrWhiteSpace(iban))
            {
                return null;
            }
            // Whitespace is removed first, so the spaces allowed by the next pattern never remain.
            string newIban = Regex.Replace(iban, @"\s+", "");

            // Keeps letters, digits, spaces and hyphens. Hyphens are therefore the only separators
            // left, and they count toward the length check.
            newIban = new Regex(@"[^a-zA-Z0-9 -]").Replace(newIban, "");

            // Drops a leading "IBAN" in any case, e.g. "iban XX12 3456" becomes "XX123456".
            if (newIban.Length >= 4 && newIban.Substring(0, 4).ToUpper() == "IBAN")
            {
                newIban = newIban.Substring(4);
            }

            // At least two characters are needed to read a country code; shorter input returns
            // null.
            if (newIban.Length < 2)
            {
                return null;
            }

            // The length must equal what GetIbanLength gives for the first two characters, taken
            // as the country code; "XX123456" passes only if that value is 8.
            if (newIban.Length != _bankAccountValidator.GetIbanLength(newIban.Substring(0, 2)))
            {
                return null;
            }

            // Upper-cased so the country code and letters come out in one case regardless of the
            // input.
            return newIban.ToUpper();
        }

        private EmployeeSummary composeEmployeeSummary (Employee employee)
        {
            // Address joins five parts with single spaces, and null parts become empty, so an
            // employee without an address gets four spaces. The sub-entity name is looked up in
            // the loaded SubEntity list; an unknown ID yields an empty SubEntity and so a null
            // name.
            return new EmployeeSummary
            {
                IsSelected = false,
                Number = employee.EmployeeNumber,
                Name = employee.BusinessRelationInfo?.Name,
                SocialSecurityNumber = employee.SocialSecurityNumber,
                InternationalId = employee.InternationalID,
                SubEntityName = getSubEntity(employee.SubEntityID).BusinessRelationInfo?.Name,
                Address = employee.BusinessRelationInfo?.InvoiceAddress?.AddressLine1 + " " +
                          employee.BusinessRelationInfo?.InvoiceAddress?.AddressLine2 + " " +
                          employee.BusinessRelationInfo?.InvoiceAddress?.PostalCode + " " +
                          employee.BusinessRelationInfo?.InvoiceAddress?.City + " " +
                          employee.BusinessRelationInfo?.InvoiceAddress?.Country,
                EmailAddress = employee.BusinessRelationInfo?.DefaultEmail?.EmailAddress,
                BankAccountNumber = employee.BusinessRelationInfo?.DefaultBankAccount?.AccountNumber,
                PaymentInterval = employee.PaymentInterval,
                FreeText = employee.FreeText,
                Sex = _sexLabel[employee.Sex],
                Validations = _employeeValidator.Validate(employee)
            };
        }

        /// <summary>
        /// Prefers the stored date, then the date from the social security number. Each is accepted
        /// only with a year from 1900 to the current year, so a year of 1899 or the default year 1
        /// is rejected. MinValue signals that neither passed.
        /// </summary>
        private DateTime getBirthDate(DateTime birthDate, string socialSecurityNumber)
        {
            if (1900 <= birthDate.Year && birthDate.Year <= DateTime.Today.Year)
            {
                return birthDate;
            }

            var date = SocialSecurityNumberValidator.GetBirthDate(socialSecurityNumber);

            if (1900 <= date.Year && date.Year <= DateTime.Today.Year)
            {
                return date;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// ID lookup used for summaries; it returns an empty SubEntity instead of null when the ID
        /// is not found.
        /// </summary>
        private SubEntity getSubEntity(int? id)
        {
            var subEntity = _commonEntities.GetEntityList<SubEntity>().FirstOrDefault(x => x.ID == id);
            if (subEntity == null)
            {
                return new SubEntity();
            }

            return subEntity;
        }

        /// <summary>
        /// Matches the V3 organisation number against platform sub-entities whose
        /// SuperiorOrganizationID is not 0. A blank or unmatched number falls back to
        /// getAlternativeEntity.
        /// </summary>
        private SubEntity getSubEntity(int employeeId, string organizationNumber)
        {
            if (string.IsNullOrWhiteSpace(organizationNumber))
            {
                return getAlternativeEntity(employeeId);
            }

            // Normalises before matching, e.g. "NO 123 456 789 MVA" becomes "no123456789mva", then
            // "no123456789", then "123456789". Every "no" substring is removed, not only a leading
            // one.
            string entityNumber = organizationNumber.ToLower().Replace(" ", "").Replace("mva", "").Replace("no","").Trim();

            var subEntity = _commonEntities.GetEntityList<SubEntity>().FirstOrDefault(x => x.OrgNumber == entityNumber && x.SuperiorOrganizationID != 0);

            if (subEntity == null)
            {
                return getAlternativeEntity(employeeId);
            }

            return subEntity;
        }

        /// <summary>
        /// With exactly one V3 location every employee is assigned to it; otherwise the OrgNo of
        /// the employee's top-ranked employment is used. The value is matched without
        /// normalisation, and an empty SubEntity is returned when nothing matches.
        /// </summary>
        private SubEntity getAlternativeEntity(int employeeId)
        {
            string organizationNumber = "";

            if (_locations.Count == 1)
            {
                organizationNumber = _locations[0];
            }
            else
            {
                // Ranks the employee's employments by the standard flag, then by end date with
                // open-ended ones treated as ending at a fixed far date, then by work percentage.
                string sql = @"select top 1 Orgno
                    from c..LN_Employment
                    where EmpNo=@EmpNo
                    order by Abs(standard) desc, isnull(Enddate, '31.12.2039') desc, Work_Percent desc";

                // The employee number is an int, so the text substitution inserts only digits.
                organizationNumber = PelbenorContextSingleton.Get()
                    .RunSingleResultSqlQuery<string>(sql.Replace("@EmpNo", employeeId.ToString()), "");
            }

            var subEntity = _commonEntities.GetEntityList<SubEntity>().FirstOrDefault(x => x.OrgNumber == organizationNumber && x.SuperiorOrganizationID != 0);

            if (subEntity == null)
            {
                return new SubEntity();
            }

            return subEntity;
        }

        private string getSql()
        {
            // Each address field is its own top-1 subquery ordered by Abs(mail) descending, and
            // the count columns drive the null checks in the compose methods. An employee is
            // included when any one of three conditions holds. The first is an employment with a
            // start date that is open or ends no earlier than the year before the client start
            // year. The second is a transaction of type '50' or one in a batch with Status above
            // 0. The third is a non-deduction template without BalanceRef that is open or runs to
            // at least the client start year. OrgNo is coalesced to an empty string, which sends
            // getSubEntity to its fallback.
            return $@"select e.EmployeeNumber, e.SosialSecurityNumber, e.BirthDate, e.StartDate, e.EndDate
                    , e.international_ident, isnull(e.international_type,0) international_type, e.international_land
                    , e.BancAccount, e.IbanNr, e.PaymentInterval, e.Kommentar
                    , isnull(ed.OrgNo,'') OrgNo, ed.MunicipalNo
                    , n.Id NameId, n.Name
                    , (select count(*) from c..c_address where NameLink = e.NameId) AddressCount
                    , (select top 1 Address from c..c_address where NameLink = e.NameId order by Abs(mail) Desc) Address
                    , (select top 1 Address2 from c..c_address where NameLink = e.NameId order by Abs(mail) Desc) Address2
                    , (select top 1 Postal_code from c..c_address where NameLink = e.NameId order by Abs(mail) Desc) Postal_code
                    , (select top 1 City from c..c_address where NameLink = e.NameId order by Abs(mail) Desc) City
                    , (select top 1 Country_Code from c..c_address where NameLink = e.NameId order by Abs(mail) Desc) Country_Code
                    , (select top 1 Country from c..c_address where NameLink = e.NameId order by Abs(mail) Desc) Country
                    , (select top 1 Prefix from c..c_address a 
                        inner join utool..Landkoder lk on a.Country_code collate Danish_Norwegian_CI_AS = lk.Landkode collate Danish_Norwegian_CI_AS 
                        where e.NameId = a.NameLink order by Abs(mail) desc) PhonePrefix
                    , (select count(*) from c..c_phone where NameLink = e.NameId and PhoneType in (150101,150102)) PhoneCount
                    , (select top 1 Phone from c..c_phone where NameLink = e.NameId and PhoneType in (150101, 150102) 
                        order by phoneType desc, abs(standard) desc) PhoneNumber
                    , (select count(*) from c..c_email where NameLink = e.NameId) EmailAddressCount
                    , (select top 1 mailadr from c..c_email where NameLink = e.NameId order by Abs(standard) desc) EmailAddress    
                from c..tl_Employee e
                left join y..LN_EmployeeDetails ed on e.EmployeeNumber = ed.EmpNo
                inner join c..c_name n on e.NameId=n.Id
                where e.EmployeeNumber in (select distinct EmpNo from c..LN_Employment where StartDate is not null and (EndDate is null or Year(EndDate)>=({getClientStartYear()}-1)))
                    or e.EmployeeNumber in (select distinct EmpNo from y..LN_Trans t left join y..LN_TransBatch b on t.Batchid=b.Id where t.TransType='50' or b.Status>0)
                    or e.EmployeeNumber in (select distinct EmpNo from y..LN_TransTemplate where isnull(DeductionTemplate,0)= 0 and BalanceRef is null
                        and (Todate is null or Year(ToDate)>={getClientStartYear()}))";
        }

        private int getClientStartYear()
        {
            // Returns Arstall from y..Bedrift when Startmaned in y..System is 1, and Arstall minus
            // one otherwise. getSql calls this twice, so each build runs two queries.
            return PelbenorContextSingleton.Get()
                .RunSingleResultSqlQuery<int>(
                    @"
                select top 1 
                    case 
                        when (select top 1 Startmaned from y..System)=1 then Arstall 
                        else Arstall-1 
                    end CalenderYear
                from y..Bedrift", DateTime.Now.Year);
        }
    }

    /// <summary>
    /// Display row for one mapped employee, filled by composeEmployeeSummary and carrying that
    /// employee's validation results.
    /// </summary>
    public class EmployeeSummary : IValidatedEntity
    {
        public bool IsSelected { get; set; }
        public bool IsSelectable { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string InternationalId { get; set; }
        public string SubEntityName { get; set; }
        public string Address { get; set; }
        public string EmailAddress { get; set; }
        public string BankAccountNumber { get; set; }
        public PaymentInterval PaymentInterval { get; set; }
        /// <summary>
        /// Throws KeyNotFoundException for any PaymentInterval outside the four mapped values.
        /// </summary>
        public string PaymentIntervalLabel => _paymentIntervalLabels[PaymentInterval];
        public string FreeText { get; set; }
        public string Sex { get; set; }
        public List<ValidationResult> Validations { get; set; }
        
        /// <summary>
        /// True when the validator's already-transferred rule reported an error. It matches that
        /// rule's title text, so the two strings must stay the same. Validations must be set before
        /// this is read.
        /// </summary>
        public bool AlreadyTransferred => 
            Validations.Any(v => v.Type == ValidationResultType.Error && v.Description == "Allerede overført");

        private Dictionary<PaymentInterval, string> _paymentIntervalLabels = new Dictionary<PaymentInterval, string>
        {
            { PaymentInterval.Standard , "Standard" },
            { PaymentInterval.Monthly , "Månedlig" },
            { PaymentInterval.Biweekly , "Hver 14. dag" },
            { PaymentInterval.Weekly , "Ukentlig" }
        };

        /// <summary>
        /// Maps column labels to values for the main display fields, in a fixed order; IsSelected,
        /// IsSelectable, InternationalId and Validations are left out.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string>
            {
                { "Ansattnr", Number.ToString()},
                { "Navn", Name },
                { "Fødselsnr", SocialSecurityNumber },
                { "Kjønn", Sex },
                { "Virksomhet", SubEntityName },
                { "Adresse", Address },
                { "Epost", EmailAddress },
                { "Bankkonto", BankAccountNumber },
                { "Utbet.periode", PaymentIntervalLabel },
                { "Kommentar", FreeText }
            };
        }
    }
}
