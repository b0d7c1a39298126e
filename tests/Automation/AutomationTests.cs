using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;
using Pelbenor.Automation.Common;
using Pelbenor.Automation.Logging;
using Pelbenor.Automation.MELLARIO;
using Pelbenor.BizFactory;
using Pelbenor.Common.Settings;

namespace Tests.Automation
{
    [TestFixture, NonParallelizable]
    public class AutomationTests
    {
        private PelbenorContextSingleton _ctx;

        [SetUp]
        public void Connect()
        {
            TestHost.Connect();
            _ctx = PelbenorContextSingleton.Get();
            // Without this reset, the forced run set in the currency test would carry over into
            // later tests.
            AutomationSettings.Get().ForceRunTasks = false;
        }

        private void Sql(string sql) => Assert.IsTrue(_ctx.ExecuteNonQueries(sql), _ctx.GetLastErrorFromDBCon());

        /// <summary>
        /// Takes up to 100 log rows of every log type. Distinct drops repeated numbers when enum
        /// members share a value.
        /// </summary>
        private static string[] Log(string taskKey) =>
            AutomationLoggerSingleton.Get().GetTaskLogElements(taskKey, Enum.GetValues(typeof(AutomationLogType)).Cast<int>().Distinct().ToList(), 100)
                .Rows.Cast<DataRow>().Select(r => r["Message"].ToString()).ToArray();

        private static int FreePort()
        {
            // Port 0 makes the system pick a free port. The listener is stopped at once so that a
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void SetSetting(string section, string key, string text)
        {
            var setting = GSettings.Get(section, key, false);
            setting.TextData = text;
            setting.Save();
        }

        /// <summary>
        /// The file holds USD at 1.1 and NOK at 11.55 against one base currency. The expected USD
        /// rate is 11.55 / 1.1 = 10.5.
        /// </summary>
        private static string RatesXml(DateTime day) =>
            $"<Envelope><Cube><Cube time='{day:yyyy-MM-dd}'><Cube currency='USD' rate='1.1'/><Cube currency='NOK' rate='11.55'/></Cube></Cube></Envelope>";

        [Test]
        public void CurrencyUpdater_DownloadsInTheConfiguredHourOnlyWhenRatesAreMissing()
        {
            string source = Path.GetTempFileName();
            File.WriteAllText(source, RatesXml(DateTime.Today));
            SetSetting("Valuta", "ValutaNedLasting", source);
            // The update time is set to the current hour, so the first run falls inside the
            // configured hour.
            GSettings.Get("Automation", "currency_updater").AddUpdateSetting("update_time", $"{DateTime.Now.Hour:00}:00", true);

            Assert.IsTrue(new CurrencyUpdater().Execute());
            Assert.AreEqual(10.5m, _ctx.RunSingleResultSqlQuery("SELECT Kurs FROM c..valuta_dag WHERE Valuta = 'USD'", 0m));
            CollectionAssert.AreEqual(new[] { "Valutakurser er oppdatert" }, Log("currency_updater"));

            // Today's rates are there: even a forced run downloads nothing, though the source has newer ones.
            File.WriteAllText(source, RatesXml(DateTime.Today.AddDays(1)));
            AutomationSettings.Get().ForceRunTasks = true;
            Assert.IsTrue(new CurrencyUpdater().Execute());
            // The table still holds the 2 rows of the first download, and no log line is added.
            Assert.AreEqual(2, _ctx.RunSingleResultSqlQuery("SELECT COUNT(*) FROM c..valuta_dag", 0));
            Assert.AreEqual(1, Log("currency_updater").Length);

            // Setting the source to nationalbanken.dk makes Execute return false and log a message
            // saying automatic currency download is not supported.
            SetSetting("Valuta", "ValutaNedLasting", "nationalbanken.dk");
            Assert.IsFalse(new CurrencyUpdater().Execute());
            StringAssert.StartsWith("Automatisk nedlasting av valuta er ikke støttet", Log("currency_updater")[0]);
        }

        [Test]
        public void InvoiceOverdueNotice_IsRefusedWithoutTheLicence()
        {
            // The class name is used as it stands. Its log key is "invoiceoverdue".
            var task = new InvoiceOnverdueNotice();
            Assert.AreEqual("Du mangler lisens på purring", Assert.Throws<Exception>(() => task.CanExecuteTask()).Message);
            // Execute returns false and logs the refusal once, with the same text that
            // CanExecuteTask throws.
            Assert.IsFalse(task.Execute());
            CollectionAssert.AreEqual(new[] { "Du mangler lisens på purring" }, Log("invoiceoverdue"));
        }

        [Test]
        public void ImportFilesDownloader_FetchesEachServerOnceInThreeHours()
        {
            // The import folder is root + "_import" and is not created here, so after the run its
            // existence shows whether the task downloaded anything.
            string root = Path.Combine(Path.GetTempPath(), "ftp_" + Guid.NewGuid().ToString("N")), import = root + "_import";
            Directory.CreateDirectory(Path.Combine(root, "nobb"));
            File.WriteAllText(Path.Combine(root, "nobb", "vare1.txt"), "1;Skrue");
            File.WriteAllText(Path.Combine(root, "nobb", "vare2.txt"), "2;Mutter");
            int port = FreePort();
            var ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {port} -d {root} -u imp -P hemmelig") { UseShellExecute = false, RedirectStandardError = true });
            try
            {
                // Waits up to 50 × 100 ms until the FTP server accepts a connection.
                for (int i = 0; i < 50; i++)
                    try { new TcpClient("127.0.0.1", port).Close(); break; } catch (SocketException) { Thread.Sleep(100); }
                Sql($"INSERT INTO c..ImportFTPSettings (Description, Address, Port, UserName, Password, RemoteFolder, IsActive) VALUES ('NOBB', '127.0.0.1', {port}, 'imp', 'hemmelig', 'nobb', 1)");
                // The inactive server row must be skipped: one log line, for NOBB only, is
                // expected.
                Sql($"INSERT INTO c..ImportFTPSettings (Description, Address, Port, IsActive) VALUES ('Av', '127.0.0.1', {port}, 0)");
                Sql($"INSERT INTO c..ClientImportSettings (LocalFolder) VALUES ('{import}')");

                Assert.IsTrue(new ImportFilesDownloader().Execute());
                CollectionAssert.AreEquivalent(new[] { "vare1.txt", "vare2.txt" }, Directory.GetFiles(import).Select(Path.GetFileName));
                CollectionAssert.AreEqual(new[] { "NOBB: 2 fil(er) ble lastet ned" }, Log("ftp_download"));

                // After the folder is deleted, a second run at once must not fetch again. The
                // folder stays absent and the log keeps one line.
                Directory.Delete(import, true);
                Assert.IsTrue(new ImportFilesDownloader().Execute());
                Assert.IsFalse(Directory.Exists(import));
                Assert.AreEqual(1, Log("ftp_download").Length);
            }
            finally
            {
                ftp.Kill();
            }
        }

        [Test]
        public void APStatusPoll_RunsWhenTheAccessPointIsOnAtMostHourly()
        {
            // With AccessPointSetting 0, CanExecuteTask throws. The setting 3 below lets the task
            // run.
            Sql("INSERT INTO c..e2bClientSenderSettings (AccessPointSetting) VALUES (0)");
            StringAssert.StartsWith("Aksesspunkt er ikke aktivert", Assert.Throws<Exception>(() => new APStatusPoll().CanExecuteTask()).Message);

            Sql("UPDATE c..e2bClientSenderSettings SET AccessPointSetting = 3");
            Sql("INSERT INTO c..e2bOutgoingFiles (FileName, Status) VALUES ('ehf1.xml', 'Sendt')");
            Assert.IsTrue(new APStatusPoll().Execute());
            Assert.AreEqual("Levert", _ctx.RunSingleResultSqlQuery("SELECT Status FROM c..e2bOutgoingFiles WHERE FileName = 'ehf1.xml'", ""));
            CollectionAssert.AreEqual(new[] { "Status oppfrisket på EHF/E2B faktura" }, Log("APStatusPoll"));

            // A second poll right after the first returns false and leaves ehf2.xml at Sendt.
            Sql("INSERT INTO c..e2bOutgoingFiles (FileName, Status) VALUES ('ehf2.xml', 'Sendt')");
            Assert.IsFalse(new APStatusPoll().Execute());
            Assert.AreEqual("Sendt", _ctx.RunSingleResultSqlQuery("SELECT Status FROM c..e2bOutgoingFiles WHERE FileName = 'ehf2.xml'", ""));
        }

        [Test]
        public void ElmaLookup_FlagsTheListedOrganisations()
        {
            int port = FreePort();
            var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // Answers one request only, with a semicolon-separated list in which Firma A has Ja
            // and Firma B has Nei in the PEPPOL column.
            server.BeginGetContext(ar =>
            {
                var context = server.EndGetContext(ar);
                byte[] body = Encoding.UTF8.GetBytes("\"type\";\"identifier\";\"name\";\"PEPPOLBIS_3_0_BILLING_01_UBL\";\"registered\"\n" +
                                                     "\"ORG\";\"910000001\";\"Firma A\";\"Ja\";\"2020\"\n\"ORG\";\"910000002\";\"Firma B\";\"Nei\";\"2021\"\n");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);
            // The lookup finds the list's address through the a..PublicFiles row named difi_elma.
            Sql($"INSERT INTO a..PublicFiles (name, location) VALUES ('difi_elma', 'http://127.0.0.1:{port}/elma.csv')");
            try
            {
                using (var lookup = new ElmaLookup())
                {
                    // PrepareLookup fetches the list before any IsFlagged call. IsFlagged is true
                    // only for the organisation marked Ja.
                    lookup.PrepareLookup();
                    Assert.IsTrue(lookup.IsFlagged("910000001"));
                    Assert.IsFalse(lookup.IsFlagged("910000002"));
                }
            }
            finally
            {
                server.Close();
            }
        }
    }
}
