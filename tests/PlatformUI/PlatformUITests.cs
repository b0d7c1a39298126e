/*
 * Runs the platform jobs end to end against a local server, started either through their static
 * Run entry points or from buttons on frmTest, while a Windows Forms timer plays the user. Each
 * test seeds the client database with SQL and the web side with REST posts, queues steps with
 * Play, and then calls a Run whose forms pump messages so the timer can fire. A step returns false
 * until its window is in the expected state, and true once it has acted. Private controls are
 * reached by reflection through Field. Every message box is answered Yes and its caption is
 * appended to _captions, which SetUp clears and TearDown prints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using Pelbenor.BizFactory;
using Pelbenor.Platform;
using Pelbenor.Platform.Accounting;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.UI;
using Pelbenor.Platform.UI.Accounting;
using Pelbenor.WizardHelper;
using Tests.Platform;
using V3Host.Starts;

namespace Tests.PlatformUI
{
    /// <summary>The jobs of 003 started as the host starts them (the host example's words) or from frmTest, the user played by a timer.</summary>
    [TestFixture, NonParallelizable, Apartment(ApartmentState.STA)]
    public class PlatformUITests
    {
        /// <summary>
        /// Local platform server for this test; SetUp writes its settings and TearDown disposes it.
        /// </summary>
        private PlatformServerProcess _server;
        /// <summary>
        /// Session opened in SetUp under the settings name "payroll_transfer"; Post and Web both go
        /// through it.
        /// </summary>
        private PlatformSession _session;
        /// <summary>
        /// Timer created by Play; Play disposes any earlier one, so only the latest player ticks,
        /// and TearDown disposes the last.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Captions of the answered message boxes, in the order they were answered; tests compare
        /// this list exactly, so SetUp must clear it for each test.
        /// </summary>
        private readonly List<string> _captions = new List<string>();
        /// <summary>
        /// Looked up again on every access rather than cached.
        /// </summary>
        private PelbenorContextSingleton Ctx => PelbenorContextSingleton.Get();

        [SetUp]
        public void Start()
        {
            // The connection comes first, because the table checks and the session below work on
            // this client's database.
            TestHost.Connect(client: 3, year: 2024);
            PlatformEntityLink.CheckDBTable();
            PlatformAPILogRepository.CheckDBTable();
            // This CheckDBTable is non-public and static, so it is invoked by reflection; if the
            // method is not found, GetMethod returns null and Invoke throws.
            typeof(AccountMapping).GetMethod("CheckDBTable", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            _server = new PlatformServerProcess();
            _server.WriteSettings();
            // Manager signs in with its own settings name.
            File.WriteAllText(PlatformSettings.FilePath, File.ReadAllText(PlatformSettings.FilePath).Replace("\"SettingName\":null", "\"SettingName\":\"payroll_transfer\""));
            // RunSync blocks the STA thread until the session has started; the name passed to Load
            // must be the one written into the settings file just above.
            _session = AsyncHelpers.RunSync(() => PlatformSession.StartNew(PlatformSettings.Load("payroll_transfer")));
            // The fixture instance is reused across tests, so captions from a previous test would
            // otherwise leak into the exact list comparisons.
            _captions.Clear();
        }

        [TearDown]
        public void Stop()
        {
            // Printed even when the test fails, to show which dialogs were answered.
            TestContext.WriteLine("Dialogs: " + string.Join(" | ", _captions));
            _timer?.Dispose();
            _server.Dispose();
        }

        /// <summary>
        /// Fails the test on a false result, and the message carries both the database's last error
        /// and the statement.
        /// </summary>
        private void Sql(string sql) => Assert.IsTrue(Ctx.ExecuteNonQueries(sql), Ctx.GetLastErrorFromDBCon() + "\n" + sql);

        /// <summary>
        /// Returns the first value of the query, with "" as the fallback.
        /// </summary>
        private string Value(string sql) => Ctx.RunSingleResultSqlQuery(sql, "");

        /// <summary>
        /// Asserts IsSuccess and uses the route as the failure message.
        /// </summary>
        private void Post(object entity, string route) => Assert.IsTrue(AsyncHelpers.RunSync(() => _session.Post(entity, route)).IsSuccess, route);

        private List<JObject> Web(string route) => AsyncHelpers.RunSync(() => _session.Get<List<JObject>>(route));

        /// <summary>
        /// Reads a non-public instance field by name; a wrong name makes GetField return null and
        /// the call throw, and the cast must match the field's type.
        /// </summary>
        private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Returns the first visible open form of type T, or null, so steps can poll until their
        /// window appears.
        /// </summary>
        private static T Open<T>() where T : Form => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);

        /// <summary>Runs a click after the timer's tick, so a dialog it opens does not hold the tick up.</summary>
        private static void Later(Action click) => SynchronizationContext.Current.Post(_ => click(), null);

        /// <summary>
        /// Depth-first walk that yields each control before its children; the parent itself is left
        /// out.
        /// </summary>
        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Plays the user: every tick answers the message boxes (Yes/OK, their captions kept) and runs the next step
        /// until it reports done. After a minute every window is closed so the test ends.
        /// </summary>
        private void Play(params Func<bool>[] steps)
        {
            // Steps run strictly in order, and the head step is called again on each tick until it
            // returns true.
            var queue = new Queue<Func<bool>>(steps);
            // The 60-second limit counts from this call, not from the start of the Run that
            // follows.
            var clock = Stopwatch.StartNew();
            // A test that calls Play twice, such as the import test, would otherwise have two
            // timers driving two queues.
            _timer?.Dispose();
            // At 250 ms a waiting step is retried four times a second, which gives roughly 240
            // ticks before the cutoff.
            _timer = new System.Windows.Forms.Timer { Interval = 250 };
            _timer.Tick += (s, e) =>
            {
                // Boxes are recognised by their type's simple name only.
                var boxes = Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList();
                foreach (var box in boxes)
                {
                    _captions.Add(box.Text);
                    // The null-conditional read logs an empty text if the form has no msgbox_text
                    // field.
                    TestContext.WriteLine(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box));
                    // Setting DialogResult on a modal form ends its ShowDialog with that result.
                    box.DialogResult = DialogResult.Yes;
                }
                // A step acts only once the answered boxes have closed, never from inside their modal loops.
                if (boxes.Count == 0 && queue.Count > 0 && queue.Peek()())
                    queue.Dequeue();
                // After a minute this runs on every tick, so windows that keep reopening are
                // closed again.
                if (clock.Elapsed.TotalSeconds > 60)
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).Reverse().ToList())
                    {
                        // Logs the labels of each stuck window, to show where the run stalled.
                        TestContext.WriteLine("Timed out at: " + form.GetType().Name + " " + string.Join(" | ", All(form).OfType<Label>().Select(l => l.Text)));
                        // Modal forms end through DialogResult, and the others are closed. Reverse
                        // goes from the most recently opened form back to the first.
                        if (form.Modal) form.DialogResult = DialogResult.Cancel; else form.Close();
                    }
            };
            // Ticks are handled only while a message loop runs, which means inside the Run calls
            // that follow Play.
            _timer.Start();
        }

        /// <summary>
        /// Returns false until the visible wizard shows a page whose description contains the given
        /// text; then it runs act on that page and queues the Next click.
        /// </summary>
        private static bool WizardPage(string description, Action act)
        {
            var wizard = Open<DefaultWizardForm>();
            // Find(...)[0] throws if the wizard has no PageDescriptionLabel.
            if (wizard == null || !wizard.Controls.Find("PageDescriptionLabel", true)[0].Text.Contains(description))
                return false;
            act?.Invoke();
            Later(() => ((Button)wizard.Controls.Find("NextButton", true)[0]).PerformClick());
            return true;
        }

        /// <summary>
        /// Waits until the wizard's current-work label starts with one of the endings, records that
        /// text if a list is given, and queues the Close click.
        /// </summary>
        private static bool WizardDone(List<string> texts, params string[] endings)
        {
            var wizard = Open<DefaultWizardForm>();
            var label = wizard?.Controls.Find("lblCurrentWork", true).FirstOrDefault();
            // Each ending is tried as a prefix. For example, "Fullført. Ingen ansatte importert.."
            // matches the ending "Fullført".
            if (label == null || !endings.Any(label.Text.StartsWith))
                return false;
            texts?.Add(label.Text);
            Later(() => ((Button)wizard.Controls.Find("CloseButton", true)[0]).PerformClick());
            return true;
        }

        [Test]
        public void PlatformSend_SendsTheCustomers_AndShowsTheOneWithoutNumberSeriesAsFailed()
        {
            // Two names for the two customers below, linked through NameID.
            Sql("INSERT INTO c..c_name (Id, Name) VALUES (1, 'Kunde AS'), (2, 'Kunde To AS')");
            Sql("INSERT INTO c..DEBITOR (Kontonr, NameID, KredittDg) VALUES (10000, 1, 14), (20000, 2, 14)");
            // The series spans 10000–19999, so 10000 fits and 20000 has no series to fall in.
            Post(new { Name = "Kunder", NumberSeriesTypeID = 6, FromNumber = 10000, ToNumber = 19999 }, "api/biz/number-series");
            BindingList<PlatformAPILogElement> log = null;
            // The first step waits until the info label reads exactly "Klar for sending", then
            // clicks send. The second step waits for the "Ferdig" box, captures the log and closes
            // the form.
            Play(() =>
                {
                    var form = Open<frmUpload>();
                    if (form == null || Field<Label>(form, "txtInfo").Text != "Klar for sending") return false;
                    Later(() => Field<ToolStripButton>(form, "btnSend").PerformClick());
                    return true;
                },
                () =>
                {
                    if (!_captions.Contains("Ferdig")) return false;
                    // The log is read before the form closes, because Open finds only visible
                    // forms.
                    log = Field<BindingList<PlatformAPILogElement>>(Open<frmUpload>(), "_log");
                    Later(() => Open<frmUpload>().Close());
                    return true;
                });

            // Arguments are the entity kind and a comma-separated list of account numbers; 0 is
            // expected on success.
            Assert.AreEqual(0, PlatformSend.Run(new[] { "Kunde", "10000,20000" }));

            // Exactly two boxes are expected, the confirmation first and the completion second.
            CollectionAssert.AreEqual(new[] { "Bekreft sending", "Ferdig" }, _captions);
            Assert.AreEqual("10000", Web("api/biz/customers").Single()["CustomerNumber"].ToString());
            // Only the account outside the number series is expected to fail, and its local ID
            // prefixes the message.
            var failed = log.Single(l => l.IsError);
            Assert.AreEqual("20000 Fant ikke passende nummerserie for kontonr 20000", $"{failed.LocalID} {failed.Message}");
        }

        [Test]
        public void PlatformUpload_SendsAccountsCustomersProductsAndDimensions()
        {
            // The account uses ledger VAT code 3, which is the Momskode of the VAT row below and
            // the VatCode posted to the web.
            Sql("INSERT INTO y..Konto (Kontonr, Navn, Momskode) VALUES (3000, 'Salgsinntekt', 3)");
            Sql("INSERT INTO y..MvaKode (ID, Navn, InklMva, Prosent, Momskode, Kontotype, Salg) VALUES (1, 'Salg 25', 0, 25, 3, 0, 1)");
            Sql("INSERT INTO y..Dimensjonstype (ID, Navn) VALUES (1, 'Prosjekt')");
            Sql("INSERT INTO y..Dimensjon (DimType, DimTall, Navn) VALUES (1, 100, 'Prosjekt A')");
            Sql("INSERT INTO c..c_name (Id, Name) VALUES (1, 'Kunde AS')");
            Sql("INSERT INTO c..DEBITOR (Kontonr, NameID, KredittDg) VALUES (10000, 1, 14)");
            Sql("INSERT INTO c..VARER (Varenr, Varenavn1, Pris1, Kontonr_avgpliktig, Enhet, Momsind, Status) VALUES ('V1', 'Vare en', 100, 3000, 'stk', 1, 0)");
            // The order line that uses product V1.
            Sql("INSERT INTO c..VARELNORDRE (ID, Ordrenr, Varenr) VALUES (1, 5, 'V1')");
            Post(new { VatCode = "3", VatPercent = 25m, OutputVat = true }, "api/biz/vattypes");
            Post(new { Name = "Kunder", NumberSeriesTypeID = 6, FromNumber = 10000, ToNumber = 19999 }, "api/biz/number-series");
            // The wizard pages are expected in this order, and on the register page every checkbox
            // is ticked.
            Play(() => WizardPage("Koble dimensjonene", null),
                 () => WizardPage("Velg hvilke register", () => Open<DefaultWizardForm>().Controls.Find("flowPanel", true)[0].Controls.OfType<CheckBox>().ToList().ForEach(c => c.Checked = true)),
                 () => WizardPage("Velg modus", null),
                 () => WizardDone(null, "Opplasting fullført"));

            // With no arguments, the job runs the upload wizard.
            Assert.AreEqual(0, PlatformUpload.Run(new string[0]));

            // Each route must hold exactly one entity, otherwise Single throws; the four values
            // are joined into one string for a single comparison.
            Assert.AreEqual("100 3000 10000 V1", string.Join(" ", Web("api/biz/projects").Single()["ProjectNumber"], Web("api/biz/accounts").Single()["AccountNumber"],
                Web("api/biz/customers").Single()["CustomerNumber"], Web("api/biz/products").Single()["PartName"]));
            // After the upload, dimension type 1 holds PlatformTypeNumber 1.
            Assert.AreEqual("1", Value("SELECT PlatformTypeNumber FROM y..Dimensjonstype WHERE ID = 1"));
        }

        [Test]
        public void PlatformImport_ImportsTheEmployees_AndWithOnlyNewASecondRunAddsNothing()
        {
            // Two web employees; only the first has an email address.
            Post(new { EmployeeNumber = 1, SocialSecurityNumber = "01017012345", BusinessRelationInfo = new { Name = "Ola Nordmann", DefaultEmail = new { EmailAddress = "ola@example.com" } } }, "api/biz/employees");
            Post(new { EmployeeNumber = 2, SocialSecurityNumber = "02028012345", BusinessRelationInfo = new { Name = "Kari Nordmann" } }, "api/biz/employees");
            var finished = new List<string>();
            // The same step functions serve both runs; finished collects the final label text of
            // each run.
            Func<bool>[] run = { () => WizardPage("Velg modus ved import", null), () => WizardDone(finished, "Import fullført", "Fullført") };

            // The second Play replaces the first timer, so each Run has its own queue and its own
            // one-minute limit.
            Play(run);
            PlatformImport.Run(new string[0]);
            Play(run);
            PlatformImport.Run(new string[0]);

            // The first run imports both employees, and the second finds nobody new.
            CollectionAssert.AreEqual(new[] { "Import fullført", "Fullført. Ingen ansatte importert.." }, finished);
            // Rows are joined with '|' in SQL, then split and rejoined with ", ". The second
            // employee has no mail row, so IfNull gives '' and that entry ends in a space.
            Assert.AreEqual("1 Ola Nordmann 01017012345 ola@example.com, 2 Kari Nordmann 02028012345 ", string.Join(", ", Value(
                "SELECT group_concat(e.EmployeeNumber || ' ' || n.Name || ' ' || e.SosialSecurityNumber || ' ' || IfNull(m.mailadr, ''), '|') FROM c..tl_Employee e " +
                "JOIN c..c_name n ON n.Id = e.NameId LEFT JOIN c..c_email m ON m.NameLink = n.Id").Split('|')));
        }

        [Test]
        public void JournalImport_ListsTheWebVouchers_AndPostsTheChosenOneToTheLedger()
        {
            Sql("INSERT INTO y..Konto (Kontonr, Navn) VALUES (1920, 'Bank'), (3000, 'Salgsinntekt')");
            // Neste 500 is the voucher number expected on the posted entry.
            Sql("INSERT INTO y..NrSerie (ID, Navn, Beskrivelse, Neste) VALUES (1, 'Bilag', 'Bilag fra web', 500)");
            // Two balanced lines of journal entry 1: -1000 on 3000 and +1000 on 1920.
            foreach (var (amount, account) in new[] { (-1000m, 3000), (1000m, 1920) })
                Post(new { JournalEntryID = 1, JournalEntryNumber = "1-2024", JournalEntryNumberNumeric = 1, FinancialDate = "2024-03-01", PeriodID = 3, Description = "Salg",
                           Amount = amount, Account = new { AccountNumber = account } }, "api/biz/journalentrylines");
            int listed = 0;
            string info = null;
            // The first step waits until the grid has rows, records the row count and clicks
            // btnGetEntryAndSave. The second answers the info dialog with OK, and the third closes
            // the form.
            Play(() =>
                {
                    var form = Open<frmJournalEntries>();
                    var grid = form == null ? null : Field<Telerik.WinControls.UI.RadGridView>(Field<ucJournalEntries>(form, "ucEntries"), "grid");
                    if (grid == null || grid.Rows.Count == 0) return false;
                    listed = grid.Rows.Count;
                    // The grid and the button both belong to the ucEntries user control, not to
                    // the form.
                    Later(() => Field<ToolStripButton>(Field<ucJournalEntries>(form, "ucEntries"), "btnGetEntryAndSave").PerformClick());
                    return true;
                },
                () =>
                {
                    var dialog = Open<frmInfoDialog>();
                    if (dialog == null) return false;
                    info = dialog.InfoText;
                    dialog.DialogResult = DialogResult.OK;
                    return true;
                },
                () => { Open<frmJournalEntries>().Close(); return true; });

            PlatformJournalImport();

            // One grid row per posted journal line.
            Assert.AreEqual(2, listed);
            Assert.AreEqual("Bilag importert og bokført med bilagsnr 500", info);
            // CAST drops the decimals, so an amount stored as -1000.00 reads as -1000.
            Assert.AreEqual("500 1-2024 3000 -1000, 500 1-2024 1920 1000", string.Join(", ", Value(
                "SELECT group_concat(Bilagsnr || ' ' || PlatformBilagsnr || ' ' || Kontonr || ' ' || CAST(Belop AS INT), '|') FROM y..Trans").Split('|')));
        }

        /// <summary>
        /// Shared by both journal tests; the job is expected to return 0.
        /// </summary>
        private static void PlatformJournalImport() => Assert.AreEqual(0, JournalImport.Run(new string[0]));

        [Test]
        public void JournalImport_KobleKontoer_SavesAnAccountPair()
        {
            Play(() =>
                {
                    var form = Open<frmJournalEntries>();
                    // Waits until the loading panel is hidden before opening the mapping dialog.
                    if (form == null || Field<Panel>(Field<ucJournalEntries>(form, "ucEntries"), "pnlLoading").Visible) return false;
                    Later(() => Field<ToolStripButton>(Field<ucJournalEntries>(form, "ucEntries"), "btnAccountMapping").PerformClick());
                    return true;
                },
                () =>
                {
                    var mapping = Open<frmAccountMapping>();
                    if (mapping == null) return false;
                    // The row is added straight to the dialog's bound list, as if typed into the
                    // grid.
                    Field<BindingList<AccountMapping>>(mapping, "_mappingList").Add(new AccountMapping { PlatformAccountNumber = 3001, PlatformAccountName = "Salg web", LocalAccountNumber = 3000 });
                    Later(() => Field<ToolStripButton>(mapping, "btnSave").PerformClick());
                    return true;
                },
                () =>
                {
                    var mapping = Open<frmAccountMapping>();
                    // Rows saved to the database get a non-zero Id, so this step waits until at
                    // least one row has been saved.
                    if (Field<BindingList<AccountMapping>>(mapping, "_mappingList").All(m => m.Id == 0)) return false;
                    mapping.DialogResult = DialogResult.OK;
                    return true;
                },
                () => { Open<frmJournalEntries>().Close(); return true; });

            PlatformJournalImport();

            // The table holds one row, which pairs web account 3001 with local account 3000.
            Assert.AreEqual("3001 Salg web 3000", Value("SELECT MapAccount || ' ' || MapAccountName || ' ' || OrgAccount FROM c..TransImportAccoutMap"));
        }

        [Test]
        public void PlatformSettings_RefusesAnEmptyClientID_AndSavesTheEditedSettings()
        {
            // Sets the ClientID text and then presses the form's AcceptButton after the tick.
            Func<string, bool> okWith = clientID =>
            {
                var form = Open<frmSettings>();
                if (form == null) return false;
                Field<TextBox>(form, "txtClientID").Text = clientID;
                Later(() => ((Button)form.AcceptButton).PerformClick());
                return true;
            };
            // The first try uses an empty ID. The second waits until a box has been answered
            // before retrying with "ny-klient".
            Play(() => okWith(""), () => _captions.Count > 0 && okWith("ny-klient"));

            Assert.AreEqual(0, PlatformSettingsStart.Run(new string[0]));

            // Only one box is shown, the one raised by the empty ID.
            CollectionAssert.AreEqual(new[] { "Innstillinger" }, _captions);
            // The edit is saved under the same settings name that SetUp used.
            Assert.AreEqual("ny-klient", PlatformSettings.Load("payroll_transfer").ClientID);
            Assert.AreNotEqual(0, new Manager().GetSettingsControlHandle());
        }

        /// <summary>Opens frmTest (already connected: the test is the host), presses a button and plays the steps.</summary>
        private void FromFrmTest(string button, params Func<bool>[] steps)
        {
            // The wrapped steps start with a click on the named button and end by closing frmTest.
            var test = new frmTest();
            Play(new Func<bool>[] { () => { Later(() => All(test).OfType<Button>().First(b => b.Text == button).PerformClick()); return true; } }
                 .Concat(steps).Concat(new Func<bool>[] { () => { test.Close(); return true; } }).ToArray());
            // Application.Run shows frmTest and pumps messages for the timer, and it returns once
            // the last step closes the form.
            Application.Run(test);
        }

        [Test]
        public void FrmTest_QueryTester_RunsARouteAndShowsTheJSON()
        {
            string json = null;
            FromFrmTest("Test query", () =>
                {
                    var form = Open<frmQueryTest>();
                    // The route to run; the next step waits until the result box is no longer
                    // empty.
                    Field<RichTextBox>(form, "txtQuery").Text = "api/init/companies";
                    Later(() => Field<Button>(form, "btnRunQuery").PerformClick());
                    return true;
                },
                () =>
                {
                    json = Field<RichTextBox>(Open<frmQueryTest>(), "txtResult").Text;
                    if (json == "") return false;
                    Open<frmQueryTest>().Close();
                    return true;
                });

            // The result must be a JSON array with exactly one company.
            Assert.AreEqual("Testfirma", JArray.Parse(json).Single()["Name"].ToString());
        }

        [Test]
        public void FrmTest_TransformerDebugger_LoadsTheOrdersOfTheRange()
        {
            Sql("INSERT INTO c..c_name (Id, Name) VALUES (1, 'Kunde AS')");
            Sql("INSERT INTO c..DEBITOR (Kontonr, NameID, KredittDg) VALUES (10000, 1, 14)");
            // Three orders, 5 to 7; only 5 and 6 get lines below, yet all three are expected in
            // the grid.
            Sql("INSERT INTO c..ORDRE (Ordrenr, Kundenr, Status, Ordredato, Leveringsdato) VALUES (5, 10000, 110200, '2024-03-01', '2024-03-10'), (6, 10000, 110200, '2024-03-02', '2024-03-10'), (7, 10000, 110200, '2024-03-03', '2024-03-10')");
            Sql("INSERT INTO c..VARELNORDRE (ID, Ordrenr, Komp_level, Varenr, Antall, Pris, Kontonr) VALUES (1, 5, 0, 'V1', 2, 100, 3000), (2, 6, 0, 'V1', 1, 100, 3000)");
            var orders = new List<string>();
            FromFrmTest("Transformer debug", () =>
                {
                    var form = Open<frmTestTransformer>();
                    // The search range runs from 5 to 7.
                    Field<TextBox>(form, "txtFromOrderNo").Text = "5";
                    Field<TextBox>(form, "txtToOrderNo").Text = "7";
                    Later(() => Field<Button>(form, "btnSearch").PerformClick());
                    return true;
                },
                () =>
                {
                    var grid = Field<Telerik.WinControls.UI.RadGridView>(Open<frmTestTransformer>(), "gridEntity");
                    if (grid.Rows.Count == 0) return false;
                    // Each grid row is bound to a CustomerOrder, and its V3OrderNumber is
                    // collected.
                    orders.AddRange(grid.Rows.Select(r => ((Pelbenor.Platform.Sales.CustomerOrder)r.DataBoundItem).V3OrderNumber.ToString()));
                    Open<frmTestTransformer>().Close();
                    return true;
                });

            CollectionAssert.AreEqual(new[] { "5", "6", "7" }, orders);
        }

        [Test]
        public void FrmTest_DimensionMapping_SavesTheLinks()
        {
            // Three dimension types; only the third one is changed in the grid.
            Sql("INSERT INTO y..Dimensjonstype (ID, Navn) VALUES (1, 'Prosjekt'), (2, 'Avdeling'), (3, 'Bærer')");
            bool changed = false;
            FromFrmTest("Koble dimensjoner", () =>
                {
                    var form = Open<frmDimensionMapping>();
                    var grid = form == null ? null : All(form).OfType<DataGridView>().FirstOrDefault();
                    if (grid == null || grid.Rows.Count == 0) return false;
                    // Row index 2 is the third type. BeginEdit creates the combo box that
                    // EditingControl returns.
                    grid.CurrentCell = grid.Rows[2].Cells["PlatformTypeNumber"];
                    grid.BeginEdit(false);
                    var combo = (ComboBox)grid.EditingControl;
                    // FindStringExact gives -1 if "Dimensjon 5" is not in the list.
                    combo.SelectedIndex = combo.FindStringExact("Dimensjon 5");
                    Later(() => All(form).OfType<ToolStrip>().First().Items["btnSave"].PerformClick());
                    return true;
                },
                () =>
                {
                    var form = Open<frmDimensionMapping>();
                    // Waits until the form reports a changed mapping before closing it with OK.
                    if (!form.IsMappingChanged) return false;
                    changed = true;
                    form.DialogResult = DialogResult.OK;
                    return true;
                });

            Assert.IsTrue(changed);
            // The first two types are expected to hold 1 and 2, and the edited third type holds 5.
            Assert.AreEqual("1 2 5", Value("SELECT group_concat(PlatformTypeNumber, ' ') FROM y..Dimensjonstype"));
        }
    }
}
