/*
 * Tests the platform session and its helpers against a fresh server process per test. They cover
 * signing in by certificate or through a browser script, sending V3 dimensions with EntitySender,
 * and loading and mapping dimension types. They also cover the lookups for accounts, number
 * series, VAT codes and dimension sets, and the payroll account mapping. Each test writes the
 * settings file itself, sometimes altered, before starting a session. Results are checked on the
 * platform through the session and in the local link and log tables through SQL.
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
using Pelbenor.Platform.Transformers;

namespace Tests.Platform
{
    [TestFixture, NonParallelizable]
    public class PlatformTests
    {
        private PlatformServerProcess _server;
        private PelbenorContextSingleton Ctx => PelbenorContextSingleton.Get();

        [SetUp]
        public void Start()
        {
            TestHost.Connect(client: 3, year: 2024);
            // What PlatformSession's static constructor does once per process, again for this test's new database.
            PlatformEntityLink.CheckDBTable();
            PlatformAPILogRepository.CheckDBTable();
            // Only the server starts here; each test writes its own settings because some alter
            // them.
            _server = new PlatformServerProcess();
        }

        [TearDown]
        public void Stop() => _server.Dispose();

        private void Sql(string sql) => Assert.IsTrue(Ctx.ExecuteNonQueries(sql), Ctx.GetLastErrorFromDBCon() + "\n" + sql);

        private DataTable Rows(string sql)
        {
            Assert.IsTrue(Ctx.RunSqlQuery(sql, out DataTable dt), Ctx.GetLastErrorFromDBCon());
            return dt;
        }

        [Test]
        public async Task StartNew_SignsInWithTheCertificate_AndListsTheCompanies()
        {
            // This loaded settings object is kept so the last check can reuse the valid client
            // after the file has been rewritten.
            var settings = _server.WriteSettings();
            using (var session = await PlatformSession.StartNew(settings))
            {
                var companies = await session.GetCompanies();
                Assert.AreEqual(PlatformServerProcess.CompanyKey, session.CurrentCompanyKey);
                Assert.AreEqual("Testfirma", companies.Single(c => c.Key == session.CurrentCompanyKey).Name);
                Assert.AreEqual("Test", session.EndPointDisplayName);
            }

            // The file is rewritten with a client the server was not started with, so sign-in is
            // refused.
            var wrongClient = await Failure(() => PlatformSession.StartNew(_server.WriteSettings("someone-else")));
            StringAssert.Contains("invalid_client", wrongClient.Message);

            // With the server stopped, sign-in with the valid settings fails when fetching sign-in
            // data; TearDown then disposes the server a second time.
            _server.Dispose();
            var stopped = await Failure(() => PlatformSession.StartNew(settings));
            StringAssert.StartsWith("Kunne ikke hente påloggingsinformasjon for endepunkt Test", stopped.Message);
        }

        [Test]
        public async Task StartNew_WithoutCertificate_SignsInThroughTheBrowser_AndListsTheCompanies()
        {
            // BROWSER points at a script so the browser sign-in completes without a person.
            Environment.SetEnvironmentVariable("BROWSER", PlatformServerProcess.Repo("stubs/browser.sh"));
            var settings = _server.WriteSettings();
            // Clearing the certificate path makes the session take the browser route, and
            // ListenPorts gets a port that FreePort has just found unused.
            settings.CertificateFilePath = null;
            settings.ListenPorts = PlatformServerProcess.FreePort().ToString();
            using (var session = await PlatformSession.StartNew(settings))
            {
                var companies = await session.GetCompanies();
                Assert.AreEqual("Testfirma", companies.Single(c => c.Key == PlatformServerProcess.CompanyKey).Name);
            }
        }

        // Assert.ThrowsAsync can't run inside an async test on the STA thread.
        private static async Task<Exception> Failure(Func<Task> call)
        {
            // Assert.Fail sits outside the try, so its assertion exception is not caught and
            // returned as if it were the expected failure.
            try { await call(); } catch (Exception ex) { return ex; }
            Assert.Fail("No exception");
            return null;
        }

        [Test]
        public async Task EntitySender_PostsNewAndPutsLinked_WritingLinksAndLog()
        {
            var session = await PlatformSession.StartNew(_server.WriteSettings());
            // Rows 7 and 8 are of V3 type 3, which SetDimensionType below sends to platform
            // dimension 5.
            Sql("INSERT INTO y..Dimensjon (DimType, DimTall, Navn, Ended) VALUES (3, 7, 'Bil', 0), (3, 8, 'Båt', 0)");
            var transformer = new DimensionTransformer();
            transformer.SetDimensionType(3, 5, "Kostnadsbærer");

            // The first send finds no links, so both dimensions are posted, linked under table
            // name dim3 and logged.
            await new EntitySender().SendToPlatform(session, await transformer.LoadFromV3(null, session), transformer, CancellationToken.None);

            var web = await session.Get<List<CustomDimension>>("api/biz/dimension5");
            CollectionAssert.AreEquivalent(new[] { "7 Bil", "8 Båt" }, web.Select(d => d.NumberNumeric + " " + d.Name));
            var links = Rows("SELECT LocalID, WebID FROM c..PlatformEntityLink WHERE TableName = 'dim3' ORDER BY LocalID");
            // Links ordered by LocalID line up with web dimensions ordered by number, so 7 and 8
            // each link to their own web record.
            CollectionAssert.AreEqual(web.OrderBy(d => d.NumberNumeric).Select(d => d.ID), links.AsEnumerable().Select(r => Convert.ToInt32(r["WebID"])));
            Assert.AreEqual(2, Rows("SELECT * FROM c..PlatformAPILog WHERE Action = 'Post' AND Message = 'Sendt' AND IsError = 0").Rows.Count);

            Sql("UPDATE y..Dimensjon SET Navn = 'Personbil' WHERE DimTall = 7");
            // With DisablePUT off, both linked dimensions are sent as Put, not only the renamed
            // one, and no new links appear.
            await new EntitySender { DisablePUT = false }.SendToPlatform(session, await transformer.LoadFromV3(null, session), transformer, CancellationToken.None);

            web = await session.Get<List<CustomDimension>>("api/biz/dimension5");
            CollectionAssert.AreEquivalent(new[] { "7 Personbil", "8 Båt" }, web.Select(d => d.NumberNumeric + " " + d.Name));
            Assert.AreEqual(2, Rows("SELECT * FROM c..PlatformEntityLink").Rows.Count);
            Assert.AreEqual(2, Rows("SELECT * FROM c..PlatformAPILog WHERE Action = 'Put' AND Message = 'Oppdatert'").Rows.Count);
        }

        [Test]
        public async Task DimensionTransformer_LoadsActiveAndUsedDimensions_AndLinksThoseOnTheWeb()
        {
            var session = await PlatformSession.StartNew(_server.WriteSettings());
            // Type 2 rows: 10 is active, 20 ended but is used by a transaction, 30 ended and is
            // unused, and 40 is active with a future end date. The type 1 row must be ignored.
            Sql("INSERT INTO y..Dimensjon (DimType, DimTall, Navn, Ended, ToDate) VALUES (2, 10, 'Salg', 0, NULL), (2, 20, 'Lager', 1, '2020-01-01'), " +
                "(2, 30, 'Nedlagt', 1, '2020-01-01'), (2, 40, 'Verksted', 0, '2099-12-31'), (1, 10, 'Prosjekt', 0, NULL)");
            Sql("INSERT INTO y..Trans (dim2) VALUES (20)");
            // Department 40 already exists on the web, so loading must adopt its ID rather than
            // leave 0.
            var existing = await session.Post(new Department { Name = "Verksted", DepartmentNumber = "40", DepartmentNumberNumeric = 40 }, "api/biz/departments");
            int webID = existing.ResponseRaw.GetSingleValue("ID").ToInt(0);

            var transformer = new DimensionTransformer();
            transformer.SetDimensionType(2, 2, "Avdeling");
            var departments = (await transformer.LoadFromV3(null, session)).Cast<Department>().ToList();

            // 30 is dropped as ended and unused, while 20 stays because a transaction uses it.
            CollectionAssert.AreEquivalent(new[] { 10, 20, 40 }, departments.Select(d => d.DepartmentNumberNumeric));
            Assert.AreEqual(webID, departments.Single(d => d.DepartmentNumberNumeric == 40).ID);
            Assert.AreEqual(0, departments.Single(d => d.DepartmentNumberNumeric == 10).ID);
            // Adopting the web ID also writes the link row.
            Assert.AreEqual(webID, Convert.ToInt32(Rows("SELECT WebID FROM c..PlatformEntityLink WHERE TableName = 'dim2' AND LocalID = 40").Rows[0][0]));
        }

        [Test]
        public async Task DimensionMapper_LoadsDefaultsSavesMappingAndBuildsLinkedDimensions()
        {
            var session = await PlatformSession.StartNew(_server.WriteSettings());
            session.makeSureDimTypeMatchingColumnExists();
            Sql("INSERT INTO y..Dimensjonstype (ID, Navn) VALUES (1, 'Prosjekt'), (2, 'Avdeling'), (3, 'Bærer')");
            var mapper = new DimensionMapper();
            mapper.LoadMapping();
            // The defaults map V3 types 1 and 2 to platform 1 and 2 and leave type 3 unmapped as
            // 0.
            CollectionAssert.AreEqual(new[] { 1, 2, 0 }, mapper.Mappings.OrderBy(m => m.V3TypeID).Select(m => m.PlatformTypeNumber));

            mapper.Mappings.Single(m => m.V3TypeID == 3).PlatformTypeNumber = 5;
            mapper.Save();
            // A new mapper reloads from storage, which proves Save persisted the change.
            mapper = new DimensionMapper();
            mapper.LoadMapping();
            CollectionAssert.AreEqual(new[] { 1, 2, 5 }, mapper.Mappings.OrderBy(m => m.V3TypeID).Select(m => m.PlatformTypeNumber));
            Assert.IsTrue(mapper.IsMappingSavedByUser());

            int projectID = (await session.Post(new Project { Name = "P10", ProjectNumber = "10", ProjectNumberNumeric = 10 }, "api/biz/projects")).ResponseRaw.GetSingleValue("ID").ToInt(0);
            int dim5ID = (await session.Post(new CustomDimension { Name = "Bil", Number = "7", NumberNumeric = 7 }, "api/biz/dimension5")).ResponseRaw.GetSingleValue("ID").ToInt(0);
            // 10 resolves to the posted project, and 7, in the third position, resolves to the
            // posted dimension 5 record.
            var result = await mapper.BuildLinkedDimensions(session, 10, 0, 7, 0);
            Assert.AreEqual(projectID, result.Dimensions.ProjectID);
            Assert.AreEqual(dim5ID, result.Dimensions.Dimension5ID);
            // No dimension set with these IDs has been posted, so the combination does not exist
            // yet.
            Assert.IsFalse(result.CombinationExists);
            Assert.AreEqual(dim5ID, Convert.ToInt32(Rows("SELECT WebID FROM c..PlatformEntityLink WHERE TableName = 'dim3' AND LocalID = 7").Rows[0][0]));
            // Mapping back gives ten V3 values, with only the first and third set.
            CollectionAssert.AreEqual(new[] { 10, 0, 7, 0, 0, 0, 0, 0, 0, 0 }, await mapper.GetV3DimensionsFromLinkedDimensions(result.Dimensions, session));

            mapper.Mappings.Single(m => m.V3TypeID == 2).PlatformTypeNumber = 1;
            // Type 2 now targets platform 1 as well, which type 1 already uses, so Save throws.
            StringAssert.Contains("koblet til samme dimensjon", Assert.Throws<Exception>(mapper.Save).Message);
        }

        [Test]
        public async Task Lookups_AnswerFromTheLinksAndFromThePlatform()
        {
            var session = await PlatformSession.StartNew(_server.WriteSettings());
            int accountID = (await session.Post(new { AccountNumber = 1920, AccountName = "Bank" }, "api/biz/accounts")).ResponseRaw.GetSingleValue("ID").ToInt(0);
            // Looking up an account number returns its web ID and stores a link, while an unknown
            // number gives 0.
            Assert.AreEqual(accountID, await session.GetEntityLinkLookup().GetWebKey("konto", 1920));
            Assert.AreEqual(0, await session.GetEntityLinkLookup().GetWebKey("konto", 1921));
            Assert.AreEqual(accountID, Convert.ToInt32(Rows("SELECT WebID FROM c..PlatformEntityLink WHERE TableName = 'konto' AND LocalID = 1920").Rows[0][0]));

            await session.Post(new NumberSeries { Name = "Ordre", NumberSeriesTypeID = 4, FromNumber = 1000, ToNumber = 1999 }, "api/biz/number-series");
            await session.Post(new NumberSeries { Name = "Gamle ordre", NumberSeriesTypeID = 4, FromNumber = 2000, ToNumber = 2999, Disabled = true }, "api/biz/number-series");
            // The disabled series is left out, so only one is returned.
            var series = await session.GetNumberSeries(4);
            Assert.AreEqual("Ordre", series.Single().Name);
            // 1500 falls within 1000 to 1999, so the lookup finds that series.
            Assert.AreEqual(series.Single().ID, await session.GetNumberSeriesLookup().GetSubAccountSerie(1500, 4));

            // On the web only two output types exist, with codes 3 and 6.
            Sql("INSERT INTO y..MvaKode (ID, Navn, InklMva, Prosent, Momskode, Kontotype, Salg) VALUES (3, 'Utgående høy', 0, 25, 3, 0, 1), (31, 'Utgående høy inkl.', 1, 25, 3, 0, 1), (1, 'Inngående høy', 0, 25, 1, 0, 0), (5, 'Fritatt', 0, 0, 5, 0, 1)");
            int high = (await session.Post(new VATCode { VatCode = "3", VatPercent = 25, OutputVat = true }, "api/biz/vattypes")).ResponseRaw.GetSingleValue("ID").ToInt(0);
            int free = (await session.Post(new VATCode { VatCode = "6", VatPercent = 0, OutputVat = true }, "api/biz/vattypes")).ResponseRaw.GetSingleValue("ID").ToInt(0);
            // Code 3 finds the web type with code 3, and input code 1 finds nothing and returns
            // null. Sales code 5 is expected on web code 6 at 0 percent.
            Assert.AreEqual(high, await session.GetVATCodeLookup().GetVATTypeID(3));
            Assert.AreEqual(free, (await session.GetVATCodeLookup().GetVATCodeByV3SalesCode(5)).PlatformID);
            Assert.IsNull(await session.GetVATCodeLookup().GetVATTypeID(1));

            int setID = (await session.Post(new LinkedDimensions { ProjectID = 5, Dimension5ID = 6 }, "api/biz/dimensions")).ResponseRaw.GetSingleValue("ID").ToInt(0);
            // The same two IDs plus DepartmentID 0 find the set, while ProjectID 5 alone gives 0.
            Assert.AreEqual(setID, await session.GetDimensionsLookup().GetDimensionsID(new LinkedDimensions { ProjectID = 5, Dimension5ID = 6, DepartmentID = 0 }));
            Assert.AreEqual(0, await session.GetDimensionsLookup().GetDimensionsID(new LinkedDimensions { ProjectID = 5 }));
        }
            /// <summary>
            /// STA because MapAccount shows a modal WinForms dialog.
            /// </summary>
            [Test, Apartment(ApartmentState.STA)]
        public void PayRollExtensions_MapAccountAddsAndChangesTheMapping_DeleteMapAccountRemovesIt()
        {
            Sql("INSERT INTO y..Konto (Kontonr, Navn) VALUES (5000, 'Lønn til ansatte'), (5180, 'Feriepenger')");
            var session = AsyncHelpers.RunSync(() => PlatformSession.StartNew(_server.WriteSettings()));

            // The answerer is armed before MapAccount, whose dialog blocks until accepted.
            AcceptNextDialog();
            session.MapAccount(new Pelbenor.Platform.Models.Statistics.PelbenorAccount2 { AccountNumber = 5092, AccountName = "Feriepenger " });
            var map = Rows("SELECT ID, OrgAccount, MapAccount, MapAccountName FROM c..TransImportAccoutMap").Rows.Cast<DataRow>().Single();
            // Accepting the first suggestion maps 5180 onto 5092, and the name's trailing space is
            // stored unchanged.
            Assert.AreEqual("5180 5092 Feriepenger ", $"{map["OrgAccount"]} {map["MapAccount"]} {map["MapAccountName"]}");

            AcceptNextDialog();
            // Passing the row ID changes that mapping in place: there is still one row, now from
            // 5000.
            session.MapAccount(new Pelbenor.Platform.Models.Statistics.PelbenorAccount2 { AccountNumber = 5092, AccountName = "Lønn" }, Convert.ToInt32(map["ID"]));
            Assert.AreEqual(5000, Convert.ToInt32(Rows("SELECT OrgAccount FROM c..TransImportAccoutMap").Rows.Cast<DataRow>().Single()[0]));

            session.DeleteMapAccount(Convert.ToInt32(map["ID"]));
            Assert.AreEqual(0, Rows("SELECT * FROM c..TransImportAccoutMap").Rows.Count);
        }

        /// <summary>Plays the user: accepts the host's account search dialog (its first suggestion) once it shows.</summary>
        private static void AcceptNextDialog()
        {
            // Ticks run inside the dialog's modal loop; until a modal form is open, each tick
            // returns without acting.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var dialog = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null) return;
                // The timer is disposed before clicking, so it answers exactly one dialog.
                timer.Dispose();
                ((System.Windows.Forms.Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
        }
    }
}
