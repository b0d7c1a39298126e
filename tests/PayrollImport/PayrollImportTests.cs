/*
 * Drives the payroll import window end to end. Each test seeds accounts, a number series and a
 * dimension type. PayrollRun then creates runs with balanced journal entries on a running platform
 * server, and OpenForm opens the window through Startup. The tests press its buttons or invoke its
 * private handlers by reflection, then read results back from the grids' DataTables and from SQL
 * queries. Modal dialogs block the test thread, so AnswerDialogs installs a WinForms timer whose
 * ticks run inside each dialog's message loop and answer it. The fixture is STA and non-parallel
 * because it shows WinForms windows and shares the context singleton.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform;
using Pelbenor.Platform.Accounting;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.PayRollImport.UI;
using Telerik.WinControls.UI;
using Tests.Platform;

namespace Tests.PayrollImport
{
    [TestFixture, NonParallelizable, Apartment(ApartmentState.STA)]
    public class PayrollImportTests
    {
        private PlatformServerProcess _server;
        private PlatformSession _session;
        private frmPayRollImport _form;
        /// <summary>
        /// Kept in a field so TearDown can stop it and a later AnswerDialogs call can replace it,
        /// which keeps one answering timer at a time.
        /// </summary>
        private System.Windows.Forms.Timer _dialogs;
        private PelbenorContextSingleton Ctx => PelbenorContextSingleton.Get();

        [SetUp]
        public void Start()
        {
            TestHost.Connect(client: 6, year: 2024);
            // What the static constructors do once per process, again for this test's new database.
            PlatformEntityLink.CheckDBTable();
            PlatformAPILogRepository.CheckDBTable();
            foreach (var type in new[] { typeof(AccountMapping), typeof(JournalEntryImportLogRepository) })
                type.GetMethod("CheckDBTable", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            _server = new PlatformServerProcess();
            _session = AsyncHelpers.RunSync(() => PlatformSession.StartNew(_server.WriteSettings()));
            // Accounts 5000 and 2930 match the lines PayrollRun books, and 5300 and 5310 are where
            // the account mapping ends up. 5330 is absent, which the missing-account test relies
            // on.
            Sql("INSERT INTO y..Konto (Kontonr, Navn) VALUES (5000, 'Lønn til ansatte'), (2930, 'Skyldig lønn'), (5300, 'Styrehonorar'), (5310, 'Styrehonorar ekstra')");
            // Neste 5001 is why the first imported entry gets voucher number 5001 in the import
            // test.
            Sql("INSERT INTO y..NrSerie (ID, Navn, Beskrivelse, Neste) VALUES (1, 'LØNN', 'Lønnsbilag', 5001)");
            // Type 1 is where the dimension test expects the missing project dimension to be
            // created.
            Sql("INSERT INTO y..Dimensjonstype (ID, Navn) VALUES (1, 'Prosjekt')");
        }

        [TearDown]
        public void Stop()
        {
            _dialogs?.Dispose();
            _form?.Dispose();
            // The server goes last, after the window that talks to it through the session is gone.
            _server.Dispose();
        }

        /// <summary>
        /// When ExecuteNonQueries reports failure, the test fails with the connection's last error
        /// followed by the statement itself.
        /// </summary>
        private void Sql(string sql) => Assert.IsTrue(Ctx.ExecuteNonQueries(sql), Ctx.GetLastErrorFromDBCon() + "\n" + sql);

        private DataTable Rows(string sql)
        {
            Assert.IsTrue(Ctx.RunSqlQuery(sql, out DataTable dt), Ctx.GetLastErrorFromDBCon());
            return dt;
        }

        /// <summary>
        /// Blocks on the async Post so it can run on the STA test thread, and returns the
        /// response's ID field, which callers use as the new entity's key.
        /// </summary>
        private int Post(object entity, string route) => AsyncHelpers.RunSync(() => _session.Post(entity, route)).ResponseRaw.GetSingleValue("ID").ToInt(0);

        /// <summary>A payroll run on the platform whose journal entry books <paramref name="amount"/> on account
        /// <paramref name="account"/> (with a project when given) against 2930.</summary>
        private int PayrollRun(string number, int account, string accountName, decimal amount, int project = 0)
        {
            object dimensions = null;
            if (project != 0)
            {
                // The project is posted first because the line's dimensions refer to its new ID.
                int projectID = Post(new { ProjectNumber = project.ToString(), ProjectNumberNumeric = project, Name = "Verksted" }, "api/biz/projects");
                dimensions = new { ProjectID = projectID, Info = new { ProjectNumber = project, ProjectName = "Verksted" } };
            }
            // The numeric entry number is the part before the dash, so "3-2024" gives 3.
            int entry = Post(new { JournalEntryNumber = number, JournalEntryNumberNumeric = int.Parse(number.Split('-')[0]) }, "api/biz/journalentries");
            // The lines carry amount and -amount, so the entry balances: 30000 on 5000 against
            // -30000 on 2930, with dimensions only on the first line.
            foreach (var line in new[] { (account, accountName, amount, dimensions), (2930, "Skyldig lønn", -amount, null) })
                Post(new { JournalEntryID = entry, JournalEntryNumber = number, FinancialDate = "2024-01-31", PeriodID = 1, Amount = line.Item3, Description = "Lønn",
                           Account = new { AccountNumber = line.Item1, AccountName = line.Item2 }, Dimensions = line.Item4 }, "api/biz/journalentrylines");
            // StatusCode 5 and the shared JournalEntryNumber tie the run to the entry just booked,
            // as the window test's expected row for January shows.
            return Post(new { Description = "Lønn " + number, FromDate = "2024-01-01", ToDate = "2024-01-31", StatusCode = 5, JournalEntryNumber = number }, "api/biz/payrollrun");
        }

        /// <summary>
        /// Searches child controls recursively; Single fails the test if the name matches no
        /// control or several.
        /// </summary>
        private RadGridView Grid(string name) => (RadGridView)_form.Controls.Find(name, true).Single();

        private DataTable Table(string grid) => (DataTable)Grid(grid).DataSource;

        private void OpenForm()
        {
            // Show(0) must return with the import window open, since the next line expects exactly
            // one such form among the open forms.
            new Startup().Show(0);
            _form = Application.OpenForms.OfType<frmPayRollImport>().Single();
        }

        private void SelectRun(int id)
        {
            var grid = Grid("RadGridViewPayRoll");
            // Rows are matched by their ID column's text. Setting CurrentRow is what the
            // missing-account test relies on to load the run's errors right after.
            grid.CurrentRow = grid.Rows.Single(r => ((DataRowView)r.DataBoundItem)["ID"].ToString() == id.ToString());
        }

        /// <summary>
        /// Invokes a private instance handler by name; any exception it throws arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        private void Call(object form, string method, params object[] args)
            => form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);

        /// <summary>Plays the user in the modal dialogs the code opens: records their captions and answers each.</summary>
        private List<string> AnswerDialogs(Func<Form, DialogResult> answer)
        {
            var captions = new List<string>();
            _dialogs?.Dispose();
            // A WinForms timer ticks on the UI thread only while a message loop pumps, which
            // includes the time a modal dialog opened by the code under test is showing.
            _dialogs = new System.Windows.Forms.Timer { Interval = 200 };
            _dialogs.Tick += (s, e) =>
            {
                // Each tick answers every modal form open at that moment, so a form kept open by
                // answering None is recorded again on the next tick.
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    captions.Add(dialog.Text);
                    // Any result other than None closes the modal form and hands that result to
                    // the code that showed it.
                    dialog.DialogResult = answer(dialog);
                }
            };
            _dialogs.Start();
            // The list starts empty and fills as dialogs appear, so callers read it only after the
            // triggering click returns.
            return captions;
        }

        [Test]
        public void Window_ListsThePayrollRuns_WithStatusAndJournalEntryNumbers()
        {
            int january = PayrollRun("1-2024", 5000, "Lønn til ansatte", 30000);
            // April is posted bare, with StatusCode 1 and no journal entry, so its entry-number
            // columns stay empty.
            int april = Post(new { Description = "Lønn april", StatusCode = 1 }, "api/biz/payrollrun");
            // This log row is what supplies the number 4711 shown for January.
            Sql($"INSERT INTO c..PlatformPayrollImportLog (PlatformPayRollId, PlanformJournalEntryNo, V3JournalEntryNo) VALUES ({january}, '1-2024', 4711)");

            OpenForm();

            var runs = Table("RadGridViewPayRoll").Rows.Cast<DataRow>().Select(r => $"{r["ID"]} {r["StatusMessage"]} {r["JournalEntryNumber"]} {r["V3PostJournalNr"]}");
            // April's row comes first, and its two empty columns leave double spaces in the
            // formatted string.
            CollectionAssert.AreEqual(new[] { $"{april} Kalkulert  ", $"{january} Bokført 1-2024 4711" }, runs);
            Assert.AreEqual("Web Bilagsnr", Grid("RadGridViewPayRoll").Columns["JournalEntryNumber"].HeaderText);
        }

        [Test]
        public void Import_BooksTheRunInTheLedgerAndLogsIt_AndASecondImportIsRefused()
        {
            int run = PayrollRun("1-2024", 5000, "Lønn til ansatte", 30000);
            OpenForm();
            SelectRun(run);
            var import = (Button)_form.Controls.Find("btnImport", true).Single();

            import.PerformClick();

            // Voucher 5001 comes from the number series seeded in Start, and the two lines mirror
            // the platform entry.
            var trans = Rows("SELECT Bilagsnr, Kontonr, Belop FROM y..Trans WHERE PlatformBilagsnr = '1-2024' ORDER BY Kontonr").Rows.Cast<DataRow>();
            CollectionAssert.AreEqual(new[] { "5001 2930 -30000", "5001 5000 30000" }, trans.Select(r => $"{r[0]} {r[1]} {r[2]}"));
            var log = Rows("SELECT PlatformPayRollId, V3JournalEntryNo, UserName FROM c..PlatformPayrollImportLog").Rows.Cast<DataRow>().Single();
            Assert.AreEqual($"{run} 5001 tester", $"{log[0]} {log[1]} {log[2]}");
            // The grid is reloaded after import, so row 0 now shows the booked voucher.
            Assert.AreEqual("5001", Table("RadGridViewPayRoll").Rows[0]["V3PostJournalNr"]);

            // The second import must be refused with a single dialog, answered OK, and must write
            // nothing more to the ledger or the log.
            var dialogs = AnswerDialogs(d => DialogResult.OK);
            SelectRun(run);
            import.PerformClick();

            CollectionAssert.AreEqual(new[] { "Import feilet" }, dialogs);
            Assert.AreEqual(2, Rows("SELECT * FROM y..Trans").Rows.Count);
            Assert.AreEqual(1, Rows("SELECT * FROM c..PlatformPayrollImportLog").Rows.Count);
        }

        [Test]
        public void MissingAccount_IsShown_AndOnceMappedTheRunImports_ThenTheMappingIsEditedAndDeleted()
        {
            int run = PayrollRun("3-2024", 5330, "Styrehonorar", 10000);
            OpenForm();
            SelectRun(run);
            // Account 5330 is not seeded, so the errors grid holds one row naming it.
            StringAssert.Contains("5330", Table("RadGridViewErrors").Rows.Cast<DataRow>().Single()["Description"].ToString());

            AnswerDialogs(d => DialogResult.OK);
            // Invoked with 0 and true while dialogs are answered OK; the booked line below shows
            // the mapping lands on 5300.
            Call(_form, "FixError_Click", 0, true);
            Assert.AreEqual(0, Table("RadGridViewErrors").Rows.Count);
            ((Button)_form.Controls.Find("btnImport", true).Single()).PerformClick();
            Assert.AreEqual(5300, Convert.ToInt32(Rows("SELECT Kontonr FROM y..Trans WHERE Belop > 0").Rows[0][0]));

            string headers = null, edited = null;
            int left = -1;
            bool played = false;
            AnswerDialogs(d =>
            {
                // The map view is modal and this runs inside its loop, so its work is posted to
                // the UI synchronization context. Answering None keeps it open, and the posted
                // callback runs on a later pass of the dialog's loop.
                if (d is frmMapView mapView)
                {
                    // "Konto kobling" is modal: the user edits and deletes in it, then presses "Lukk".
                    if (!played)
                        SynchronizationContext.Current.Post(_ =>
                        {
                            // The finally presses the close button even if a step throws, so the
                            // modal loop ends and the asserts are reached instead of the test
                            // hanging.
                            try
                            {
                                var columns = ((RadGridView)mapView.Controls.Find("RadGridViewMap", true).Single()).Columns;
                                headers = columns["OrgAccount"].HeaderText + ", " + columns["MapAccount"].HeaderText;
                                // Editing opens a list dialog whose second entry is chosen below,
                                // which makes the stored mapping 5310 to 5330.
                                Call(mapView, "EditData_Click", 0);
                                edited = string.Join(" ", Rows("SELECT OrgAccount, MapAccount FROM c..TransImportAccoutMap").Rows[0].ItemArray);
                                Call(mapView, "DeleteData_Click", 0);
                                left = Rows("SELECT * FROM c..TransImportAccoutMap").Rows.Count;
                            }
                            finally { ((Button)mapView.Controls.Find("btnSave", true).Single()).PerformClick(); }
                        }, null);
                    // Stops the callback from being posted again on later ticks while the map view
                    // is still open.
                    played = true;
                    return DialogResult.None;
                }
                // Dialogs with a list get their second entry selected and OK; others, such as the
                // delete confirmation, get Yes.
                d.Controls.OfType<ListBox>().SingleOrDefault()?.SetSelected(1, true);
                return d.Controls.OfType<ListBox>().Any() ? DialogResult.OK : DialogResult.Yes;
            });
            ((Button)_form.Controls.Find("btnMapView", true).Single()).PerformClick();
            Assert.AreEqual("Konto V3, Konto web", headers);
            Assert.AreEqual("5310 5330", edited);
            Assert.AreEqual(0, left);

            var runs = Table("RadGridViewPayRoll");
            ((Button)_form.Controls.Find("btnRefresh", true).Single()).PerformClick();
            // A new DataTable after the refresh shows the window still handles clicks once the map
            // view has closed.
            Assert.AreNotSame(runs, Table("RadGridViewPayRoll"), "the window answers after \"Lukk\"");
        }

        [Test]
        public void MissingDimension_IsCreatedThroughTheHostsDimensionComponent()
        {
            // Project 20 exists on the platform but not as a local dimension of type 1, so the run
            // reports it missing.
            int run = PayrollRun("2-2024", 5000, "Lønn til ansatte", 25000, project: 20);
            OpenForm();
            SelectRun(run);
            Assert.AreEqual("Dimensjon Prosjekt (20) - Verksted mangler", Table("RadGridViewErrors").Rows.Cast<DataRow>().Single()["Description"]);

            // Called with 0 and false, and no dialog answerer is running, so this path must finish
            // without a modal dialog.
            Call(_form, "FixError_Click", 0, false);

            Assert.AreEqual("1 20 Verksted", string.Join(" ", Rows("SELECT DimType, DimTall, Navn FROM y..Dimensjon").Rows.Cast<DataRow>().Single().ItemArray));
            Assert.AreEqual(0, Table("RadGridViewErrors").Rows.Count);
        }
    }
}
