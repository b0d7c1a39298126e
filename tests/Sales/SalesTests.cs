/*
 * Tests the customer, product and order transformers. Each test loads rows from the client
 * database with LoadFromV3, sends them through EntitySender over a PlatformSession to a local
 * server, and then checks the web API and PlatformEntityLink. SetUp connects to client 18, checks
 * the link and log tables, starts the server and session, and posts a web VAT type and account. It
 * also seeds the matching local VAT code and account, plus two debtors. The web IDs returned by
 * those posts are kept, because products and order lines are expected to point to them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform;
using Pelbenor.Platform.ExtensionsPayRoll;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.Sales;
using Tests.Platform;

namespace Tests.Sales
{
    [TestFixture, NonParallelizable]
    public class SalesTests
    {
        private PlatformServerProcess _server;
        private PlatformSession _session;
        /// <summary>
        /// Web IDs of the VAT type and account posted in SetUp.
        /// </summary>
        private int _vatID, _accountID;
        private PelbenorContextSingleton Ctx => PelbenorContextSingleton.Get();

        /// <summary>A client with a 25 % sales code (ID 1, ledger code 3) and account 3000, both on the web too.</summary>
        [SetUp]
        public async Task Start()
        {
            // Connects first, so the table checks below act on this test's database.
            TestHost.Connect(client: 18, year: 2024);
            // What the static constructors do once per process, again for this test's new database.
            PlatformEntityLink.CheckDBTable();
            PlatformAPILogRepository.CheckDBTable();
            _server = new PlatformServerProcess();
            // WriteSettings returns the settings that the session starts from.
            _session = await PlatformSession.StartNew(_server.WriteSettings());
            // Post returns the ID from the response, or 0 if none can be read; unlike the UI
            // tests, it does not assert success.
            _vatID = await Post(new { VatCode = "3", VatPercent = 25m, OutputVat = true, Name = "Utgående mva" }, "api/biz/vattypes");
            _accountID = await Post(new { AccountNumber = 3000, AccountName = "Salgsinntekt" }, "api/biz/accounts");
            // Local VAT code 1 maps to ledger code 3, the same VatCode posted to the web just
            // above.
            Sql("INSERT INTO y..MvaKode (ID, Navn, InklMva, Prosent, Momskode, Kontotype, Salg) VALUES (1, 'Salg 25', 0, 25, 3, 0, 1)");
            Sql("INSERT INTO y..Konto (Kontonr, Navn, Momskode) VALUES (3000, 'Salgsinntekt', 3)");
            Sql("INSERT INTO c..c_name (Id, Name) VALUES (1, 'Kunde AS'), (2, 'Ola Nordmann')");
            // Debtor 10001 has an organisation number and 14 credit days. Debtor 20001 has a
            // personal number, 0 credit days, and falls outside the customer number series.
            Sql("INSERT INTO c..DEBITOR (Kontonr, NameID, MVANr, KredittDg) VALUES (10001, 1, 'NO 999 888 777 MVA', 14), (20001, 2, '01017012345', 0)");
        }

        [TearDown]
        public void Stop() => _server.Dispose();

        private void Sql(string sql) => Assert.IsTrue(Ctx.ExecuteNonQueries(sql), Ctx.GetLastErrorFromDBCon() + "\n" + sql);

        private async Task<int> Post(object entity, string route) => (await _session.Post(entity, route)).ResponseRaw.GetSingleValue("ID").ToInt(0);

        /// <summary>
        /// Finds the web ID linked to a local key, matching either the numeric or the string ID
        /// column; the default is 0 when no link exists.
        /// </summary>
        private int Link(string table, string key) => Ctx.RunSingleResultSqlQuery($"SELECT WebID FROM c..PlatformEntityLink WHERE TableName = '{table}' AND (LocalID = '{key}' OR LocalStringID = '{key}')", 0);

        [Test]
        public async Task CustomerTransformer_SendsCustomersWithAddressPhoneAndMail_AndReportsOnesWithoutNumberSeries()
        {
            // Two addresses: the mail address becomes the invoice address and the delivery address
            // becomes the shipping address.
            Sql("INSERT INTO c..c_address (NameLink, Address, Postal_code, City, Country_Code, Country, mail, Delivery) VALUES (1, 'Storgata 1', '0155', 'Oslo', 'NO', 'Norge', 1, 0), (1, 'Lagerveien 2', '2000', 'Lillestrøm', 'NO', 'Norge', 0, 1)");
            Sql("INSERT INTO c..c_phone (NameLink, Phone, standard) VALUES (1, '22 33 44 55', 1)");
            Sql("INSERT INTO c..c_email (NameLink, mailadr, standard) VALUES (1, 'post@kunde.no', 1)");
            // The series 10000–19999 covers 10001 but not 20001.
            await Post(new NumberSeries { Name = "Kunder", NumberSeriesTypeID = 6, FromNumber = 10000, ToNumber = 19999 }, "api/biz/number-series");

            var transformer = new CustomerTransformer();
            var sender = new EntitySender();
            // A null list of keys makes LoadFromV3 load every customer.
            await sender.SendToPlatform(_session, await transformer.LoadFromV3(null, _session), transformer, CancellationToken.None);

            var web = (await _session.Get<List<Customer>>("api/biz/customers?expand=Info")).Single();
            // "NO 999 888 777 MVA" arrives as 999888777, keeping only the digits.
            Assert.AreEqual("10001 Kunde AS 999888777 14", $"{web.CustomerNumber} {web.Info.Name} {web.OrgNumber} {web.CreditDays}");
            // The phone "22 33 44 55" arrives as 22334455, without spaces.
            Assert.AreEqual("Storgata 1 Lagerveien 2 22334455 post@kunde.no", $"{web.Info.InvoiceAddress.AddressLine1} {web.Info.ShippingAddress.AddressLine1} {web.Info.DefaultPhone.Number} {web.Info.DefaultEmail.EmailAddress}");
            Assert.AreEqual(web.ID, Link("Debitor", "10001"));
            // The customer outside the series is reported as an error in the sender's log and is
            // not sent.
            StringAssert.Contains("Fant ikke passende nummerserie for kontonr 20001", sender.LogElements.Single(e => e.IsError).Message);
        }

        [Test]
        public async Task ProductTransformer_SendsArticlesInUseWithPriceVatAndSalesAccount()
        {
            // Default sales accounts; B200 has account 0, yet it is expected to reach the web with
            // the 3000 account.
            Sql("INSERT INTO y..System_Faktura (StdKontoAvgPlSalg, StdKontoAvgFrittSalg) VALUES (3000, 3100)");
            // A100 is used on an order line and B200 on an invoice line. C300 is never used, and
            // D400 is used but has a non-zero status; only A100 and B200 are expected to be sent.
            Sql("INSERT INTO c..VARER (Varenr, Varenavn1, Pris1, Kontonr_avgpliktig, Enhet, ArticleType, Momsind, Status) VALUES " +
                "('A100', 'Lisens', 100, 3000, 'stk', 0, 1, 0), ('B200', 'Kurs', 80, 0, 'time', 2, 1, 0), ('C300', 'Ubrukt', 10, 3000, 'stk', 0, 1, 0), ('D400', 'Utgått', 10, 3000, 'stk', 0, 1, 280101)");
            Sql("INSERT INTO c..VARELNORDRE (ID, Ordrenr, Varenr) VALUES (1, 500, 'A100'), (2, 500, 'D400')");
            Sql("INSERT INTO c..VARELNFAKT (ID, Varenr) VALUES (1, 'B200')");

            var transformer = new ProductTransformer();
            await new EntitySender().SendToPlatform(_session, await transformer.LoadFromV3(null, _session), transformer, CancellationToken.None);

            var web = (await _session.Get<List<Product>>("api/biz/products")).OrderBy(p => p.PartName).ToList();
            // Prices including VAT are 25 % on top: 100 becomes 125, and 80 becomes 100.
            CollectionAssert.AreEqual(new[] { $"A100 Lisens 1 100 125 {_vatID} {_accountID}", $"B200 Kurs 2 80 100 {_vatID} {_accountID}" },
                web.Select(p => $"{p.PartName} {p.Name} {p.Type} {p.PriceExVat:0} {p.PriceIncVat:0} {p.VatTypeID} {p.AccountID}"));
            // After ordering by PartName, index 1 is B200.
            Assert.AreEqual(web[1].ID, Link("Varer", "B200"));
        }

        [Test]
        public async Task OrderTransformer_SendsAnOrderWithItsLines_AndRewritesTheLicencePeriodLine()
        {
            _session.makeSureDimTypeMatchingColumnExists();
            int customerID = await Post(new { CustomerNumber = 10001, OrgNumber = "999888777", IsPrivate = false, Info = new { Name = "Kunde AS" } }, "api/biz/customers");
            int productID = await Post(new { PartName = "A100", Name = "Lisens" }, "api/biz/products");
            Sql("INSERT INTO c..ORDRE (Ordrenr, Kundenr, KundeNavn, Status, Ordredato, Vaar_Ref) VALUES (500, 10001, 'Kunde AS', 110200, '2024-03-01', 'Kari')");
            // Subscription 7 has a fixed quantity of 2, and the A100 line refers to it through
            // AB_ID.
            Sql("INSERT INTO c..abonnement (ID, FastAntall) VALUES (7, 2)");
            // The A100 line sits between two '***' text lines, one holding a period and one
            // holding a key.
            Sql("INSERT INTO c..VARELNORDRE (ID, Ordrenr, Varenr, Varetekst, Antall, Pris, Kontonr, Momskode, AB_ID, Komp_level) VALUES " +
                "(1, 500, '***', 'Periode: 01.01.2024 - 31.03.2024', 0, 0, 0, 0, 0, 0), (2, 500, 'A100', 'Lisens', 6, 100, 3000, 1, 7, 0), (3, 500, '***', 'Lisensnøkkel: ABC-123', 0, 0, 0, 0, 0, 0)");

            var transformer = new OrderTransformer();
            var orders = await transformer.LoadFromV3(new List<string> { "500" }, _session);
            await new EntitySender().SendToPlatform(_session, orders, transformer, CancellationToken.None);

            var web = (await _session.Get<List<CustomerOrder>>("api/biz/orders")).Single();
            Assert.AreEqual($"500 {customerID} Kari", $"{web.OrderNumber} {web.CustomerID} {web.OurReference}");
            // Only two items reach the web: the rewritten period line and the A100 line.
            Assert.AreEqual(2, web.Items.Count);
            // The 2 comes from FastAntall, and the 3 months come from the period
            // 01.01.2024–31.03.2024.
            StringAssert.StartsWith("2 Lisenser over 3 måneder (", web.Items[0].ItemText);
            // Six units at 100 excluding VAT, and 125 including VAT.
            Assert.AreEqual($"{productID} {_accountID} {_vatID} 6 100 125", $"{web.Items[1].ProductID} {web.Items[1].AccountID} {web.Items[1].VatTypeID} {web.Items[1].NumberOfItems:0} {web.Items[1].PriceExVat:0} {web.Items[1].PriceIncVat:0}");
            Assert.AreEqual(web.ID, Link("Ordre", "500"));
        }

        [Test]
        public async Task OrderWithASentProduct_FindsTheProductsLink_WithoutAddingAnother()
        {
            Sql("INSERT INTO c..VARER (Varenr, Varenavn1, Pris1, Kontonr_avgpliktig, Enhet, ArticleType, Momsind, Status) VALUES ('A100', 'Lisens', 100, 3000, 'stk', 0, 1, 0)");
            Sql("INSERT INTO c..ORDRE (Ordrenr, Kundenr, KundeNavn, Status, Ordredato) VALUES (500, 10001, 'Kunde AS', 110200, '2024-03-01')");
            Sql("INSERT INTO c..VARELNORDRE (ID, Ordrenr, Varenr, Varetekst, Antall, Pris, Kontonr, Momskode, Komp_level) VALUES (1, 500, 'A100', 'Lisens', 6, 100, 3000, 1, 0)");
            await Post(new { CustomerNumber = 10001, IsPrivate = false, Info = new { Name = "Kunde AS" } }, "api/biz/customers");
            var products = new ProductTransformer();
            // Sending the products first creates the link for A100.
            await new EntitySender().SendToPlatform(_session, await products.LoadFromV3(null, _session), products, CancellationToken.None);

            var orders = new OrderTransformer();
            await new EntitySender().SendToPlatform(_session, await orders.LoadFromV3(new List<string> { "500" }, _session), orders, CancellationToken.None);

            // Sending the order reuses the link created by the product send, so A100 still has
            // exactly one link row.
            Assert.AreEqual(1, Ctx.RunSingleResultSqlQuery("SELECT COUNT(*) FROM c..PlatformEntityLink WHERE LocalStringID = 'A100'", 0));
        }
    }
}
