/*
 * Runs the payroll export mappers end to end. Each test seeds V3 payroll tables and a local
 * platform server, and a mapper builds its summary list with validations. The valid items go out
 * through TransferValid, then the test checks what the platform holds and which PlatformEntityLink
 * rows were written. Later steps refer to earlier ones: employments need their employees sent
 * first, and salary entries need employees, employments and the wage type match. The last test
 * runs the real wizard, pressing its buttons from a timer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NUnit.Framework;
using Pelbenor.BizFactory;
using Pelbenor.Platform;
using Pelbenor.Platform.ExtensionsPayRoll;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.Payroll;
using Pelbenor.Platform.PayrollExport;
using Pelbenor.WizardHelper;
using Tests.Platform;
using Timer = System.Windows.Forms.Timer;
using ValidationResultType = Pelbenor.Platform.PayrollExport.ValidationResultType;

namespace Tests.PayrollExport
{
    /// <summary>The payroll export's pages, through their mappers, against V3 payroll rows and the platform stand-in.</summary>
    [TestFixture, NonParallelizable]
    public class PayrollExportTests
    {
        /// <summary>
        /// Local platform server, started in Start for each test and disposed in Stop.
        /// </summary>
        private PlatformServerProcess _server;
        private PlatformConfiguration _config;
        private PlatformSession _session;
        private PelbenorContextSingleton Ctx => PelbenorContextSingleton.Get();

        [SetUp]
        public void Start()
        {
            TestHost.Connect(client: 5, year: 2024);
            PlatformEntityLink.CheckDBTable();
            PlatformAPILogRepository.CheckDBTable();
            _server = new PlatformServerProcess();
            _config = PlatformConfiguration.Initialize();
            // The configuration takes the server's own settings, so the session talks to that
            // server.
            _config.UpdateSettings(_server.WriteSettings());
            _session = _config.GetSession();
            _session.makeSureDimTypeMatchingColumnExists();
            SeedV3();
            // Platform seeding is async, and Wait holds SetUp until it is done.
            SeedPlatform().Wait();
        }

        [TearDown]
        public void Stop() => _server.Dispose();

        /// <summary>
        /// On failure the message carries both the database error and the statement.
        /// </summary>
        private void Sql(string sql) => Assert.IsTrue(Ctx.ExecuteNonQueries(sql), Ctx.GetLastErrorFromDBCon() + "\n" + sql);

        /// <summary>
        /// Runs a query and returns its rows, failing the test if the query fails.
        /// </summary>
        private DataTable Rows(string sql)
        {
            Assert.IsTrue(Ctx.RunSqlQuery(sql, out DataTable dt), Ctx.GetLastErrorFromDBCon());
            return dt;
        }

        /// <summary>Three employees (no. 2 with a wrong social security number), their employments, wage types, fixed and paid salary entries.</summary>
        private void SeedV3()
        {
            Sql("INSERT INTO y..Bedrift (Navn, Arstall) VALUES ('Testklient', 2024); INSERT INTO y..System (Startmaned) VALUES (1)");
            Sql("INSERT INTO y..Dimensjonstype (ID, Navn) VALUES (1, 'Prosjekt'), (2, 'Avdeling')");
            Sql("INSERT INTO c..LN_Localization (ID, OrgNo) VALUES (1, '911222333')");
            Sql("INSERT INTO c..c_name (Id, Name) VALUES (1, 'Kari Nordmann'), (2, 'Ola Feil'), (3, 'Per Hansen')");
            // Employee 2's number 12345678901 is the invalid one. Only employee 1 has a bank
            // account.
            Sql("INSERT INTO c..tl_Employee (EmployeeNumber, NameId, SosialSecurityNumber, BancAccount, PaymentInterval) VALUES " +
                "(1, 1, '22016447920', '1503.12.34562', 1), (2, 2, '12345678901', NULL, 0), (3, 3, '31129956715', NULL, 0)");
            Sql("INSERT INTO c..c_address (NameLink, Address, Postal_code, City, Country_Code, Country, mail) VALUES (1, 'Storgata 1', '0155', 'Oslo', 'NO', 'Norge', 1)");
            Sql("INSERT INTO y..LN_EmployeeDetails (ID, EmpNo, OrgNo) VALUES (1, 1, '911222333'), (2, 2, '911222333'), (3, 3, '911222333')");
            // Employment 3 belongs to employee 2, who is never sent, and has an empty job code.
            // Only employments 1 and 2 reach the platform.
            Sql("INSERT INTO c..LN_Employment (ID, EmpNo, OrgNo, StartDate, JobCode, JobTitle, Standard, LR_account, Work_Percent, HoursPerWeek, HourRate, MonthRate, " +
                "Stat_Paymentform, Stat_ShiftWork, arbeidsforhold, ansettelsesform) VALUES (1, 1, '911222333', '2020-01-01', '2310101', 'Lektor', 1, 5000, 100, 37.5, 0, 50000, 1, 1, 1, 1), " +
                "(2, 3, '911222333', '2021-03-01', '3121101', 'Tekniker', 1, 5000, 80, 37.5, 250, 0, 2, 1, 1, 2), (3, 2, '911222333', '2022-05-01', '', 'Vikar', 1, 0, 50, 37.5, 200, 0, 2, 1, 1, 2)");
            Sql("INSERT INTO y..LN_System (transtype_tax_prc, transtype_tax_table, transtype_vacation, transtype_vacation_lastyear, transtype_vacation_tax, transtype_advancepayment) " +
                "VALUES ('951', '950', '900', '901', '902', '800')");
            // Type 950 has system type ult50, which the load matches to platform wage type 9500
            // with UEWT50. Type 100 stays unmatched until a match is chosen.
            Sql("INSERT INTO y..LN_TransType (ID, TypeName, LR_Account, Grl_Vacation, Grl_Aga, Grl_Payment, Grl_Tax, RateType, RateFactor, RateTypeColumn, PelbenorSystemType) VALUES " +
                "('100', 'Fastlønn', 5000, 1, 1, 1, 1, 1, 1.0, 0, ''), ('120', 'Timelønn', 5000, 1, 1, 1, 1, 3, 1.0, 1, ''), ('950', 'Forskuddstrekk', 2600, 0, 0, 1, 0, 1, 1.0, 0, 'ult50')");
            // Template 1 is 1.0 × 50000 from 2024-01-01. Template 2 has amount 0 and no from date,
            // and is flagged below.
            Sql("INSERT INTO y..LN_TransTemplate (ID, EmpNo, EmploymentID, TransType, FromDate, Description, Amount, Rate, LR_Account, DeductionTemplate) VALUES " +
                "(1, 1, 1, '100', '2024-01-01', 'Fastlønn', 1.0, 50000.0, 5000, 0), (2, 3, 2, '120', NULL, 'Timelønn', 0.0, 250.0, 5000, 0)");
            Sql("INSERT INTO y..LN_TransBatch (ID, DatePay, Status) VALUES (1, '2024-01-25', 2), (2, '2024-02-25', 2)");
            // Paid entries: employee 1 gets 50000 in each batch, and employee 3 gets 120 hours ×
            // 250 = 30000 in January on type 120.
            Sql("INSERT INTO y..LN_Trans (ID, BatchID, EmpNo, EmploymentID, TransType, Description, Amount, Rate, Total, LR_Account) VALUES " +
                "(1, 1, 1, 1, '100', 'Fastlønn januar', 1.0, 50000, 50000, 5000), (2, 1, 3, 2, '120', 'Timer januar', 120.0, 250, 30000, 5000), " +
                "(3, 2, 1, 1, '100', 'Fastlønn februar', 1.0, 50000, 50000, 5000)");
        }

        private async Task SeedPlatform()
        {
            // The top organization is posted first, then 911222333 under it. Employees of local
            // org 911222333 are expected to land in sub-entity 2.
            await _session.Post(new { OrgNumber = "999888777", SuperiorOrganizationID = 0, BusinessRelationInfo = new { Name = "Testfirma AS" } }, "api/biz/subentities");
            await _session.Post(new { OrgNumber = "911222333", SuperiorOrganizationID = 1, BusinessRelationInfo = new { Name = "Testfirma Oslo" } }, "api/biz/subentities");
            // Account 5000 is posted before the wage type that refers to it.
            await _session.Post(new { AccountNumber = 5000, AccountName = "Lønn", Deleted = false }, "api/biz/accounts");
            await _session.Post(new WageType { WageTypeNumber = 1000, WageTypeName = "Fastlønn", Base_EmploymentTax = true, Base_Vacation = true, Base_Payment = true, AccountNumber = 5000 }, "api/biz/wagetypes");
            await _session.Post(new WageType { WageTypeNumber = 9500, WageTypeName = "Forskuddstrekk", Systemtype = "UEWT50" }, "api/biz/wagetypes");
        }

        /// <summary>
        /// Each call builds a new CommonEntities over the session, for one mapper.
        /// </summary>
        private CommonEntities Entities() => new CommonEntities(_session);

        /// <summary>Ticks the valid items, as "Velg alle gyldige i listen" does, and sends them.</summary>
        private static async Task<List<T>> TransferValid<T>(List<T> list, Func<List<T>, Task<APIResponse>> send) where T : IValidatedEntity
        {
            // Ticks only the items without errors and sends the ticked ones. The whole list comes
            // back, so tests can read the validations of refused items.
            ValidationFilter.SelectValidItems(list);
            var response = await send(list.Where(x => x.IsSelected).ToList());
            Assert.IsTrue(response.IsSuccess, response.ErrorMessage);
            return list;
        }

        private async Task<List<EmployeeSummary>> TransferEmployees()
        {
            var entities = Entities();
            var mapper = new EmployeeMapper(_config, entities, new BankAccountValidator(_session), new EmployeeValidator(entities));
            // Employees are sent by employee number.
            return await TransferValid(await mapper.GetSummaryListAsync(), l => mapper.TransferEmployeesAsync(l.Select(x => x.Number).ToList(), new Progress<int>(), CancellationToken.None));
        }

        private async Task TransferEmployments()
        {
            var entities = Entities();
            var mapper = new EmploymentMapper(_config, entities, new EmploymentValidator(entities), new DimensionMapper());
            // Employments are sent by their V3 id.
            await TransferValid(await mapper.GetSummaryListAsync(), l => mapper.TransferEmploymentsAsync(l.Select(x => x.V3Id).ToList(), new Progress<int>(), CancellationToken.None));
        }

        private WageTypeMapper WageTypes()
        {
            var entities = Entities();
            return new WageTypeMapper(_config, entities, new WageTypeValidator(entities));
        }

        [Test]
        public async Task Employees_WrongSocialSecurityNumberIsFlagged_AndOnlyValidOnesArePosted()
        {
            var list = await TransferEmployees();

            // Employee 2 is refused with an error and is not sent.
            Assert.IsTrue(list.Single(e => e.Number == 2).Validations.Any(v => v.Type == ValidationResultType.Error && v.Description == "Ugyldig fødselsnummer"));
            var web = await _session.Get<List<Employee>>("api/biz/employees");
            CollectionAssert.AreEquivalent(new[] { 1, 3 }, web.Select(e => e.EmployeeNumber));
            var kari = web.Single(e => e.EmployeeNumber == 1);
            Assert.AreEqual("Kari Nordmann", kari.BusinessRelationInfo.Name);
            // The V3 account 1503.12.34562 arrives as IBAN NO72 1503 1234562.
            Assert.AreEqual("NO7215031234562", kari.BusinessRelationInfo.DefaultBankAccount.IBAN);
            // The employee's org 911222333 is the platform sub-entity with id 2.
            Assert.AreEqual(2, kari.SubEntityID);
        }

        [Test]
        public async Task Employments_ValidOnesArePostedAndLinked_AndShowAsTransferred()
        {
            await TransferEmployees();
            // Employments can only go after their employees are on the platform.
            await TransferEmployments();

            var web = await _session.Get<List<Employment>>("api/biz/employments");
            CollectionAssert.AreEquivalent(new[] { "2310101", "3121101" }, web.Select(e => e.JobCode));
            var links = Rows("SELECT LocalID, WebID FROM c..PlatformEntityLink WHERE TableName = 'LN_Employment' ORDER BY LocalID");
            CollectionAssert.AreEqual(new[] { "1", "2" }, links.AsEnumerable().Select(r => r["LocalID"].ToString()));
            // The link row for local employment 1 points to the platform employment with job code
            // 2310101.
            Assert.AreEqual(web.Single(e => e.JobCode == "2310101").ID, Convert.ToInt32(links.Rows[0]["WebID"]));

            var entities = Entities();
            // A fresh mapper reads the links and marks both employments as already transferred.
            var again = await new EmploymentMapper(_config, entities, new EmploymentValidator(entities), new DimensionMapper()).GetSummaryListAsync();
            CollectionAssert.AreEquivalent(new[] { 1, 2 }, again.Where(e => e.AlreadyTransferred).Select(e => e.V3Id));
        }

        [Test]
        public async Task WageTypes_SystemTypeIsLinkedOnLoad_AndAChosenMatchIsSaved()
        {
            var mapper = WageTypes();
            // Loading the list links 950 to 9500 by system type without any choice being made.
            var list = await mapper.GetSummaryListAsync(WageTypeMapper.Filter.ExcludeUnused);

            Assert.AreEqual(9500, list.Single(w => w.V3Id == "950").WageTypeNumber);
            Assert.IsTrue(list.Single(w => w.V3Id == "100").Validations.Any(v => v.Description == "Lønnsart ikke matchet"));
            int fastlonn = mapper.GetPlatformWageTypeList().Single(w => w.Number == 1000).ID;
            // Choosing platform wage type 1000 for 100 saves the match at once, as the link rows
            // below show.
            mapper.SetWageTypeID("100", fastlonn);

            Assert.AreEqual(1000, mapper.GetSummary("100").WageTypeNumber);
            var links = Rows("SELECT LocalStringID, WebID FROM c..PlatformEntityLink WHERE TableName = 'LN_TransType' ORDER BY LocalStringID");
            // Wage type links are keyed by LocalStringID, since V3 type ids are strings. The link
            // for 950 was written during the load.
            CollectionAssert.AreEqual(new[] { "100", "950" }, links.AsEnumerable().Select(r => r["LocalStringID"].ToString()));
            Assert.AreEqual(fastlonn, Convert.ToInt32(links.Rows[0]["WebID"]));
        }

        [Test]
        public async Task FixedSalaryEntries_ValidOnesArePostedAsRecurringAndLinked()
        {
            await TransferEmployees();
            await TransferEmployments();
            var wageTypes = WageTypes();
            await wageTypes.GetSummaryListAsync(WageTypeMapper.Filter.ExcludeUnused);
            // Salary entries need wage type 100 matched to 1000 first.
            wageTypes.SetWageTypeID("100", wageTypes.GetPlatformWageTypeList().Single(w => w.Number == 1000).ID);

            var entities = Entities();
            var mapper = new SalaryTransactionMapper(_config, entities, new SalaryTransactionValidator(entities), new DimensionMapper());
            var list = await TransferValid(await mapper.GetSummaryListAsync(), l => mapper.TransferTransactionsAsync(l.Select(x => x.V3Id).ToList(), new Progress<int>(), CancellationToken.None));

            // Template 2 is refused with "Antall mangler", so only template 1 is posted.
            Assert.IsTrue(list.Single(t => t.V3Id == 2).Validations.Any(v => v.Type == ValidationResultType.Error && v.Description == "Antall mangler"));
            var posted = (await _session.Get<List<SalaryTransaction>>("api/biz/salarytrans")).Single();
            Assert.IsTrue(posted.IsRecurringPost);
            // The sum 50000 is amount 1.0 × rate 50000, posted as a recurring entry valid from the
            // template's from date.
            Assert.AreEqual(50000m, posted.Sum);
            Assert.AreEqual(new DateTime(2024, 1, 1), posted.recurringPostValidFrom);
            // The entry refers to the platform id of employment 1, found by its job code.
            Assert.AreEqual((await _session.Get<List<Employment>>("api/biz/employments")).Single(e => e.JobCode == "2310101").ID, posted.EmploymentID);
            Assert.AreEqual(posted.ID, Convert.ToInt32(Rows("SELECT WebID FROM c..PlatformEntityLink WHERE TableName = 'LN_TransTemplate' AND LocalID = 1").Rows[0][0]));
        }

        [Test]
        public async Task HistoricSalaryEntries_GoIntoOneTransferRun_AndAreLinked()
        {
            await TransferEmployees();
            await TransferEmployments();
            var wageTypes = WageTypes();
            await wageTypes.GetSummaryListAsync(WageTypeMapper.Filter.ExcludeUnused);
            wageTypes.SetWageTypeID("100", wageTypes.GetPlatformWageTypeList().Single(w => w.Number == 1000).ID);

            var entities = Entities();
            var mapper = new HistoricTransactionMapper(_config, entities, new HistoricTransactionValidator(entities), new DimensionMapper());
            var list = await mapper.GetSummaryListAsync();
            // No transfer payroll run exists until MakePayrollRun creates one, and the entries are
            // posted into it.
            Assert.IsFalse(mapper.ExistsTransferPayrollRunId());
            Assert.IsTrue((await mapper.MakePayrollRun()).IsSuccess);
            await TransferValid(list, l => mapper.TransferTransactionsAsync(l.Select(x => x.V3Id).ToList(), new Progress<int>(), CancellationToken.None));

            var run = (await _session.Get<List<PayrollRun>>("api/biz/payrollrun")).Single();
            Assert.AreEqual("Overført fra Pelbenor V3", run.Description);
            var posted = await _session.Get<List<SalaryTransaction>>("api/biz/salarytrans");
            // Entry 2, on wage type 120, which was never matched, is not posted. Entries 1 and 3
            // are posted, both into the one run.
            CollectionAssert.AreEquivalent(new[] { "Fastlønn januar", "Fastlønn februar" }, posted.Select(t => t.Text));
            Assert.IsTrue(posted.All(t => t.PayrollRunID == run.ID));
            CollectionAssert.AreEquivalent(new[] { "1", "3" }, Rows("SELECT LocalID FROM c..PlatformEntityLink WHERE TableName = 'LN_Trans'").AsEnumerable().Select(r => r[0].ToString()));
        }

        [Test]
        public async Task VacationPayBases_AreSummedPerEmployee_AndPostedOnce()
        {
            await TransferEmployees();
            var entities = Entities();
            var mapper = new VacationPayMapper(Ctx.GetV3Context(), _config, entities, new VacationPayValidator(entities));
            // Vacation pay lines are sent as the selected summary items themselves, not by id.
            var list = await TransferValid(await mapper.GetSummaryListAsync(), l => mapper.TransferVacationPayLinesAsync(l, new Progress<int>(), CancellationToken.None));

            // Bases are summed per employee over both batches: 50000 + 50000 = 100000 for employee
            // 1, and 30000 for employee 3.
            CollectionAssert.AreEqual(new[] { "1 100000 2024", "3 30000 2024" }, list.Select(l => $"{l.EmployeeNumber} {l.ManualVacationPayBase:0} {l.Year}"));
            var web = await _session.Get<List<VacationPayLine>>("api/biz/vacationPayLines");
            Assert.AreEqual(2, web.Count);
            entities = Entities();
            // A second mapper with its own CommonEntities is expected to mark every line as
            // already transferred.
            var again = await new VacationPayMapper(Ctx.GetV3Context(), _config, entities, new VacationPayValidator(entities)).GetSummaryListAsync();
            Assert.IsTrue(again.All(l => l.AlreadyTransferred));
        }

        /// <summary>
        /// WinForms controls need a single-threaded apartment thread.
        /// </summary>
        [Test, Apartment(ApartmentState.STA)]
        public void Wizard_NextAndBackWalkTheSixPagesInOrder_WithTheirButtonsInside_AndTheWizardClosesAtTheEnd()
        {
            var seen = new List<string>();
            var outside = new List<string>();
            bool wentBack = false;
            // A WinForms timer ticks on the UI thread, so its handler drives the wizard while
            // Start is running.
            var timer = new Timer { Interval = 300 };
            // Two-minute limit for the whole walk.
            var deadline = DateTime.Now.AddMinutes(2);
            timer.Tick += (s, e) =>
            {
                // The last visible wizard form, or null if none is open yet.
                var wizard = Application.OpenForms.OfType<DefaultWizardForm>().LastOrDefault(f => f.Visible);
                if (wizard != null && DateTime.Now > deadline) { timer.Stop(); wizard.Close(); return; } // fails below instead of hanging
                var next = wizard?.Controls.Find("NextButton", true).Single();
                var close = wizard?.Controls.Find("CloseButton", true).Single();
                if (wizard == null || !close.Enabled) return; // a page is loading
                string page = wizard.Controls.Find("PageDescriptionLabel", true).Single().Text;
                if (seen.LastOrDefault() != page) { seen.Add(page); return; } // acts on the next tick, once the page is settled
                var panel = wizard.Controls.Find("ContentPanel", true).Single();
                var area = panel.RectangleToScreen(panel.ClientRectangle); // where a user can click
                // Records every visible button under the content panel whose screen rectangle is
                // not wholly inside the panel's client area.
                outside.AddRange(Descendants(panel).OfType<Button>().Where(b => b.Visible && !area.Contains(b.RectangleToScreen(b.ClientRectangle)))
                                                   .Select(b => $"{page}: {b.Text} {b.RectangleToScreen(b.ClientRectangle)} outside {area}"));
                // On the fifth page seen it goes back once. After that it presses Next while Next
                // is enabled, and presses Close when Next is disabled.
                if (seen.Count == 5 && !wentBack) { wentBack = true; ((Button)wizard.Controls.Find("PreviousButton", true).Single()).PerformClick(); }
                else if (next.Enabled) ((Button)next).PerformClick();
                else { timer.Stop(); ((Button)close).PerformClick(); }
            };
            timer.Start();

            new Startup().Start(0);

            // Five pages forward, then Back from historiske to faste, then forward through
            // historiske to feriepengegrunnlag. That makes eight sightings of six pages.
            var pages = new[] { "ansatteopplysninger", "stillingsdata", "Matching av lønnsarter", "faste lønnsposter", "historiske lønnsposter", "faste lønnsposter", "historiske lønnsposter", "feriepengegrunnlag" };
            Assert.AreEqual(pages.Length, seen.Count, string.Join("\n", seen));
            for (int i = 0; i < pages.Length; i++)
                StringAssert.Contains(pages[i], seen[i]);
            // Pressing Close on the last page leaves no wizard form open.
            Assert.IsFalse(Application.OpenForms.OfType<DefaultWizardForm>().Any());
            CollectionAssert.IsEmpty(outside);
        }

        /// <summary>
        /// Every control under c, depth first, each control listed before its own children.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => Descendants(x).Prepend(x));
    }
}
