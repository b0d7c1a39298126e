using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform;
using Pelbenor.Platform.Accounting;
using Pelbenor.Platform.Accounting.Models;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.Models;
using Tests.Platform;

namespace Tests.Accounting
{
    [TestFixture, NonParallelizable]
    public class AccountingTests
    {
        private PlatformServerProcess _server;
        private PelbenorContextSingleton Ctx => PelbenorContextSingleton.Get();

        [SetUp]
        public void Start()
        {
            // Every test has its own client 4, year 2024, so rows seeded by one test are not seen
            // by the next.
            TestHost.Connect(client: 4, year: 2024);
            // What the static constructors do once per process, again for this test's new database.
            PlatformEntityLink.CheckDBTable();
            PlatformAPILogRepository.CheckDBTable();
            // AccountMapping's CheckDBTable is non-public and static, so it can only be reached
            // through reflection.
            typeof(AccountMapping).GetMethod("CheckDBTable", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // A new server per test means the web side starts empty, and the Single calls and
            // counts below rely on that.
            _server = new PlatformServerProcess();
        }

        [TearDown]
        public void Stop() => _server.Dispose();

        /// <summary>
        /// Fails the test when the statement does not run, with the last database error and the
        /// statement as the message.
        /// </summary>
        private void Sql(string sql) => Assert.IsTrue(Ctx.ExecuteNonQueries(sql), Ctx.GetLastErrorFromDBCon() + "\n" + sql);

        private DataTable Rows(string sql)
        {
            Assert.IsTrue(Ctx.RunSqlQuery(sql, out DataTable dt), Ctx.GetLastErrorFromDBCon());
            return dt;
        }

        /// <summary>
        /// Reads the ID field of the raw response through ToInt(0), which the callers use as the
        /// web ID of the new entity.
        /// </summary>
        private static async Task<int> Post(PlatformSession session, object entity, string route)
            => (await session.Post(entity, route)).ResponseRaw.GetSingleValue("ID").ToInt(0);

        [Test]
        public async Task AccountTransformer_SendsTheChartOfAccounts_AndReportsWhatItCannotSend()
        {
            var session = await PlatformSession.StartNew(_server.WriteSettings());
            int vatID = await Post(session, new { VatCode = "3", VatPercent = 25m, OutputVat = true, Name = "Utgående mva" }, "api/biz/vattypes");
            // The vat code row has Momskode 3, the same as the VatCode of the web vat type just
            // posted, so an account with Momskode 3 should send with that web vat type ID.
            Sql("INSERT INTO y..MvaKode (ID, Navn, InklMva, Prosent, Momskode, Kontotype, Salg) VALUES (1, 'Salg 25', 0, 25, 3, 0, 1)");
            Sql("INSERT INTO y..Konto (Kontonr, Navn, Kontotype, Momskode) VALUES (3000, 'Salgsinntekt', 0, 3), (1500, 'Kundefordringer', 1, 3), (1920, 'Bank', 0, 0), (999, 'Utenfor', 0, 3)");

            var transformer = new AccountTransformer();
            var accounts = await transformer.LoadFromV3(null, session);
            // Account 999 is not in the loaded list. Accounts 1500 and 1920 are loaded but are
            // refused when they are sent.
            CollectionAssert.AreEquivalent(new[] { 1500, 1920, 3000 }, accounts.Cast<Account>().Select(a => a.AccountNumber));
            var sender = new EntitySender();
            await sender.SendToPlatform(session, accounts, transformer, CancellationToken.None);

            // Single: only 3000 reaches the web, because 1500 (Kontotype 1) is reported as linked
            // to customers and 1920 (Momskode 0) has no vat code.
            var web = (await session.Get<List<Account>>("api/biz/accounts")).Single();
            Assert.AreEqual("3000 Salgsinntekt " + vatID, $"{web.AccountNumber} {web.AccountName} {web.VatTypeID}");
            // A sent account leaves a c..PlatformEntityLink row that pairs its local number with
            // its web ID.
            Assert.AreEqual(web.ID, Convert.ToInt32(Rows("SELECT WebID FROM c..PlatformEntityLink WHERE TableName = 'Account' AND LocalID = 3000").Rows[0][0]));
            var errors = sender.LogElements.Where(e => e.IsError).ToDictionary(e => e.LocalID, e => e.Message);
            StringAssert.Contains("koblet mot kunde", errors[1500]);
            StringAssert.Contains("Ingen momskode funnet", errors[1920]);
        }

        [Test]
        public async Task JournalEntryImporter_BooksAWebVoucherWithTheMappedAccounts_AndMarksItImported()
        {
            var session = await PlatformSession.StartNew(_server.WriteSettings());
            Sql("INSERT INTO y..Konto (Kontonr, Navn) VALUES (1920, 'Bank'), (3010, 'Salg tjenester')");
            // Neste 100 makes 100 the first voucher number; after the booking it must be 101.
            Sql("INSERT INTO y..NrSerie (ID, Navn, Beskrivelse, Neste) VALUES (1, 'Bank', 'Bankbilag', 100)");
            // Web account 3000 maps to local 3010, so the sales line must be booked on 3010. The
            // bank account 1920 has no mapping and keeps its number.
            new AccountMappingRepository().Save(new List<AccountMapping> { new AccountMapping { PlatformAccountNumber = 3000, PlatformAccountName = "Salg", LocalAccountNumber = 3010 } });
            int bank = await Post(session, new { AccountNumber = 1920, AccountName = "Bank" }, "api/biz/accounts");
            int sales = await Post(session, new { AccountNumber = 3000, AccountName = "Salg" }, "api/biz/accounts");
            // Entry 1 books 1250 and -1250 on 1 March, and entry 2 books -80 and 80 on 2 March.
            // Each entry balances to zero.
            foreach (var (entry, account, amount) in new[] { (1, bank, 1250m), (1, sales, -1250m), (2, bank, -80m), (2, sales, 80m) })
                await Post(session, new JournalEntryLine { JournalEntryID = entry, JournalEntryNumber = entry + "-2024", JournalEntryNumberNumeric = entry, AccountID = account,
                                                           Amount = amount, Description = "Kontantsalg", FinancialDate = new DateTime(2024, 3, entry) }, "api/biz/journalentrylines");

            var importer = new JournalEntryImporter { V3NumberSerieName = "Bank" };
            // Only the two lines of entry 1 are imported, so entry 2 stays unimported for the
            // checks below.
            var result = await importer.ImportToV3((await importer.GetEntities(session, true)).Where(l => l.JournalEntryID == 1).ToList(), session, CancellationToken.None, null);

            Assert.IsTrue(result.IsSuccess, result.Error?.Message);
            Assert.AreEqual("100", importer.LastCreatedEntries);
            var trans = Rows("SELECT Bilagsnr, Kontonr, Belop, PlatformBilagsnr, Dato FROM y..Trans ORDER BY Kontonr").Rows.Cast<DataRow>();
            CollectionAssert.AreEqual(new[] { "100 1920 1250 1-2024 2024-03-01", "100 3010 -1250 1-2024 2024-03-01" },
                trans.Select(r => $"{r[0]} {r[1]} {Convert.ToDecimal(r[2]):0} {r[3]} {Convert.ToDateTime(r[4]):yyyy-MM-dd}"));
            Assert.AreEqual(101, Ctx.RunSingleResultSqlQuery("SELECT Neste FROM y..NrSerie", 0));

            // With false, only the two lines of entry 2 come back, since entry 1 is now marked
            // imported. With true, entry 1 is listed with V3 voucher 100.
            CollectionAssert.AreEqual(new[] { "2-2024", "2-2024" }, (await importer.GetEntities(session, false)).Select(l => l.JournalEntryNumber));
            Assert.AreEqual(100, (await importer.GetEntities(session, true)).First(l => l.JournalEntryID == 1).V3JournalEntryNumber);
            // Importing 1-2024 a second time fails, and the message names the voucher it was
            // booked as.
            var again = await importer.ImportToV3(await importer.GetJournalEntryLines(session, "1-2024"), session, CancellationToken.None, null);
            StringAssert.Contains("allerede importert som V3 bilag 100", again.Error.Message);

            // Two web accounts mapped to one local account make one local account to look up, not two.
            int otherSales = await Post(session, new { AccountNumber = 3001, AccountName = "Salg 2" }, "api/biz/accounts");
            new AccountMappingRepository().Save(new List<AccountMapping> { new AccountMapping { PlatformAccountNumber = 3001, PlatformAccountName = "Salg 2", LocalAccountNumber = 3010 } });
            foreach (var (account, amount) in new[] { (bank, 800m), (sales, -500m), (otherSales, -300m) })
                await Post(session, new JournalEntryLine { JournalEntryID = 3, JournalEntryNumber = "3-2024", JournalEntryNumberNumeric = 3, AccountID = account,
                                                           Amount = amount, Description = "Kontantsalg", FinancialDate = new DateTime(2024, 3, 3) }, "api/biz/journalentrylines");
            // The three lines sum to 800 - 500 - 300 = 0, and both sales lines land on local
            // account 3010.
            var twoOnOneAccount = await importer.ImportToV3(await importer.GetJournalEntryLines(session, "3-2024"), session, CancellationToken.None, null);
            Assert.IsTrue(twoOnOneAccount.IsSuccess, twoOnOneAccount.Error?.Message);
        }

        [Test]
        public void AccountMappingRepository_SavesUpdatesAndDeletesPairs()
        {
            var repository = new AccountMappingRepository();
            repository.Save(new List<AccountMapping> { new AccountMapping { PlatformAccountNumber = 3000, PlatformAccountName = "Salg", LocalAccountNumber = 3010 },
                                                       new AccountMapping { PlatformAccountNumber = 5000, PlatformAccountName = "Lønn", LocalAccountNumber = 5010 } });
            var saved = repository.GetAll().OrderBy(m => m.PlatformAccountNumber).ToList();
            CollectionAssert.AreEqual(new[] { "3000 Salg 3010", "5000 Lønn 5010" }, saved.Select(m => $"{m.PlatformAccountNumber} {m.PlatformAccountName} {m.LocalAccountNumber}"));

            // One pair is edited and the other is marked for delete, so one Save must both update
            // and delete.
            saved[0].LocalAccountNumber = 3020;
            saved[1].IsMarkedForDelete = true;
            repository.Save(saved);
            var left = repository.GetAll().Single();
            Assert.AreEqual("3000 3020", $"{left.PlatformAccountNumber} {left.LocalAccountNumber}");
            Assert.IsNotNull(left.LastEdit);

            // With Id 0, the stored pair looks new. Together with a second new pair for web
            // account 3000, Save throws an Exception whose message starts with "Kan ikke lagre".
            left.Id = 0;
            StringAssert.StartsWith("Kan ikke lagre", Assert.Throws<Exception>(() => repository.Save(new List<AccountMapping> { left, new AccountMapping { PlatformAccountNumber = 3000 } })).Message);
        }

        [Test]
        public void V3AccountingNumberSeriesRepository_ListsTheVoucherSeries()
        {
            Sql("INSERT INTO y..NrSerie (ID, Navn, Beskrivelse, Neste) VALUES (1, 'Bank', 'Bankbilag', 100), (2, 'Lonn', 'Lønnsbilag', 5000)");
            var series = new V3AccountingNumberSeriesRepository().GetAll();
            // The third field is the series' ToString, which the expected strings show to be the
            // description.
            CollectionAssert.AreEqual(new[] { "1 Bank Bankbilag 100", "2 Lonn Lønnsbilag 5000" }, series.Select(s => $"{s.ID} {s.Name} {s} {s.Next}"));
        }
    }
}
