/*
 * Tests the foundation libraries against a test database connected as client 7, year 2024. Covered
 * are the online-sync client lookup, prefix translation and error reporting of the context, and
 * the generic DBTableMapper with a rolled-back transaction. Also covered are HelpLib conversion,
 * logging and client name, GSettings sections, and the exit codes of the host program. Row is the
 * plain class mapped onto the test table c..Rad.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.Settings;
using Pelbenor.Mapping;

namespace Tests.Foundation
{
    /// <summary>
    /// Property names match the columns of c..Rad, which AutoBuildMapping uses; Aktiv is stored in
    /// an INTEGER column.
    /// </summary>
    public class Row
    {
        public int ID { get; set; }
        public string Navn { get; set; }
        public decimal Belop { get; set; }
        public bool Aktiv { get; set; }
    }

    [TestFixture, NonParallelizable]
    public class FoundationTests
    {
        [SetUp]
        public void Connect() => TestHost.Connect(client: 7, year: 2024);

        [Test]
        public void OnlineClientSync_ReadsTheClientRowAndDefaultsWithoutOne()
        {
            var ctx = PelbenorContextSingleton.Get();
            Assert.IsTrue(ctx.ExecuteNonQueries("INSERT INTO a..OnlineSyncClients (ClientNumber, ClientYear, ApiKey, License, CS, Prefix, ServiceModel, Autosync, LastSync, WebName) " +
                                                "VALUES (7, 2024, 'key', 'lic', 'cs', 'p', 2, 1, '2024-05-01 10:00:00', 'web7')"), ctx.GetLastErrorFromDBCon());

            // The row for 7/2024 is read into properties; for 2023 there is no row, so the
            // properties stay null and the data lookup returns null.
            var sync = new OnlineClientSync(7, 2024);
            Assert.AreEqual("key", sync.ApiKey);
            Assert.AreEqual(2, sync.ServiceModel);
            Assert.AreEqual(new DateTime(2024, 5, 1, 10, 0, 0), sync.LastSync);
            Assert.AreEqual("web7", sync.WebName);
            Assert.AreEqual("web7", OnlineClientSyncData.GetOnlineClientSyncData(7, 2024).Webname);

            var none = new OnlineClientSync(7, 2023);
            Assert.IsNull(none.ApiKey);
            Assert.IsNull(none.LastSync);
            Assert.IsNull(OnlineClientSyncData.GetOnlineClientSyncData(7, 2023));
        }

        [Test]
        public void Context_TranslatesPrefixesAndReportsErrors()
        {
            var ctx = PelbenorContextSingleton.Get();
            Assert.IsTrue(ctx.ExecuteNonQueries("CREATE TABLE y..Tall (Verdi INTEGER)"));
            Assert.IsTrue(ctx.ExecuteNonQueries("INSERT INTO y..Tall VALUES (41)"));
            // y..Tall and pelbenor_7_2024..Tall name the same table, so the prefix is translated
            // to the client-year database.
            Assert.AreEqual(41, ctx.RunSingleResultSqlQuery<int>("SELECT TOP 1 Verdi FROM pelbenor_7_2024..Tall", -1));
            // No matching row returns the given default of -1.
            Assert.AreEqual(-1, ctx.RunSingleResultSqlQuery<int>("SELECT Verdi FROM y..Tall WHERE Verdi = 0", -1));

            // A missing table makes RunSqlQuery return false, and the last error names it.
            Assert.IsFalse(ctx.RunSqlQuery("SELECT * FROM y..Mangler", out DataTable _));
            StringAssert.Contains("Mangler", ctx.GetLastErrorFromDBCon("ingen feil"));
        }

        [Test]
        public void DBTableMapper_WritesInsideTheHostTransactionAndRollsBack()
        {
            var ctx = PelbenorContextSingleton.Get();
            ctx.ExecuteNonQueries("CREATE TABLE c..Rad (ID INTEGER, Navn TEXT, Belop NUMERIC, Aktiv INTEGER)");
            var mapper = new DBTableMapper<Row>().AutoBuildMapping(true);
            // The key column is found by name and handed to Update below.
            var pk = mapper.MappingInfo.First(m => m.ColumnName == "ID");

            // The apostrophe in the name checks that values are quoted correctly on insert and
            // read back intact.
            mapper.InsertNew(new Row { ID = 1, Navn = "O'Hara", Belop = 12.5m, Aktiv = true }, "c..Rad");
            var row = mapper.LoadSingle("SELECT * FROM c..Rad WHERE ID = 1");
            Assert.AreEqual("O'Hara", row.Navn);
            Assert.AreEqual(12.5m, row.Belop);
            Assert.IsTrue(row.Aktiv);

            // The transaction begun on the mapper's connection is expected to be active in the
            // host context. RollBack then undoes both the update and the insert, leaving one
            // unchanged row.
            using (var trans = mapper.Connection.SafeBeginTransaction())
            {
                Assert.IsTrue(((dynamic)ctx.GetV3Context()).db.TransActive);
                row.Navn = "Endret";
                mapper.Update(row, "c..Rad", pk);
                mapper.InsertNew(new Row { ID = 2, Navn = "Ny" }, "c..Rad");
                Assert.AreEqual(2, mapper.Load("SELECT * FROM c..Rad").Count);
                trans.RollBack();
            }

            var rows = mapper.Load("SELECT * FROM c..Rad");
            Assert.AreEqual(1, rows.Count);
            Assert.AreEqual("O'Hara", rows[0].Navn);

            mapper.Delete("c..Rad", "ID = 1");
            Assert.AreEqual(0, mapper.Load("SELECT * FROM c..Rad").Count);
            // On an empty table the next key is 1.
            Assert.AreEqual(1, MappingUtils.GetNextPK("c..Rad", "ID"));
        }

        [Test]
        public void HelpLib_ConvertsLogsAndNamesTheClient()
        {
            Assert.AreEqual(12, PELBENORConvert.ToInt("12"));
            Assert.AreEqual(-1, PELBENORConvert.ToInt("tolv", -1));
            Assert.AreEqual(new DateTime(2024, 3, 1), PELBENORConvert.ToDate("2024-03-01", null, true));
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            // "2.45" to one decimal, away from zero, gives 2.5. The culture is set to en-US so
            // that "." is the decimal separator, and it is restored in finally.
            try { Assert.AreEqual(2.5m, PELBENORConvert.ToDecimal("2.45", 0, 1, MidpointRounding.AwayFromZero)); }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.AreEqual("x", PelbenorExtensions.SafeToString(null, "x"));

            string log = Path.GetTempFileName();
            // The log is redirected to a temp file; the line is expected to name client and year
            // as 7/2024 and the user "tester".
            Pelbenor.BizFactory.Logger.LoggerSingleton.Get().LogFile = log;
            PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), new InvalidOperationException("feil i test"));
            StringAssert.Contains("feil i test", File.ReadAllText(log));
            StringAssert.Contains("7/2024 tester", File.ReadAllText(log));

            PelbenorContextSingleton.Get().ExecuteNonQueries("INSERT INTO a..Client (ClientNumber, Name) VALUES (7, 'Sju AS')");
            Assert.AreEqual("Sju AS", PELBENORHelper.GetClientName());
            Assert.IsNotNull(PELBENORHelper.GetPelbenorIcon());
        }

        [Test]
        public void GSettings_KeepsNamedValuesPerSectionAndKey()
        {
            var set = GSettings.Get("PlatformWizard", "Mode");
            set.AddUpdateSetting("postOnly", true);
            set.Save();
            GSettings.Get("PlatformWizard", "Other").Save();

            Assert.IsTrue(GSettings.Get("PlatformWizard", "Mode").GetSetting("postOnly", false));
            Assert.IsFalse(GSettings.Get("PlatformWizard", "Other").GetSetting("postOnly", false));
            Assert.AreEqual("", GSettings.GetGlobal("PlatformWizard", "Mode", 0).TextData);
        }

        [Test]
        public void HostExample_RefusesAMissingDatabaseFolder()
        {
            // Exit code 1 for a missing database folder, 2 for an unknown argument.
            Assert.AreEqual(1, V3Host.Program.Main(new[] { "--db", Path.Combine(Path.GetTempPath(), "finnes-ikke-" + Guid.NewGuid()) }));
            Assert.AreEqual(2, V3Host.Program.Main(new[] { "ukjent" }));
        }
    }
}
