/*
 * Checks number-series storage and validation. NumberSeriesRepository reads and writes NrSerie
 * rows, and ArchiveLinkRepository finds links through their shared archive code. SeriesValiation
 * compares a proposed next number with the highest value already used in the table behind a series
 * name. Connect seeds one default Faktura series with id 4 before each test.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Pelbenor.BizFactory;
using Pelbenor.NumberSeries;

namespace Tests.Libraries
{
    [TestFixture, NonParallelizable]
    public class NumberSeriesTests
    {
        [SetUp]
        public void Connect()
        {
            TestHost.Connect(client: 3, year: 2024);
            // StandardSerie -1 reads back as IsDefault true.
            Assert.IsTrue(PelbenorContextSingleton.Get().ExecuteNonQueries(
                "INSERT INTO c..NrSerie (ID, Navn, Beskrivelse, Neste, Start, Laveste, Hoyeste, StandardSerie) VALUES (4, 'Faktura', 'Fakturanr', 1000, 1, 1, 99999, -1)"));
        }

        [Test]
        public void NumberSeriesRepository_ReadsUpdatesAndAddsSeries()
        {
            var repo = new NumberSeriesRepository();
            PelbenorNumberseries series = repo.Get("Faktura");
            Assert.AreEqual(4, series.ID);
            Assert.AreEqual(1000, series.Next);
            Assert.AreEqual(99999, series.HighestID);
            Assert.IsTrue(series.IsDefault);

            // Save writes the changed Next, and a new repository sees it.
            series.Next = 1005;
            repo.Save(series);
            Assert.AreEqual(1005, new NumberSeriesRepository().Get("Faktura").Next);

            repo.UpdateNext(series, 2000);
            Assert.AreEqual(2000, repo.Get("Faktura").Next);
            // 100000 is above the series' highest id 99999, so UpdateNext throws.
            Assert.Throws<System.ArgumentException>(() => repo.UpdateNext(series, 100000));

            // A new series without an id is inserted and gets 5, the next after the seeded 4.
            repo.Save(new PelbenorNumberseries { Name = "Ordre", Next = 1, LowestID = 1, HighestID = 500 });
            CollectionAssert.AreEqual(new[] { "Faktura", "Ordre" }, repo.GetAll().Select(s => s.Name).ToArray());
            Assert.AreEqual(5, repo.Get("Ordre").ID);
            // An unknown name returns null rather than throwing.
            Assert.IsNull(repo.Get("Mangler"));
        }

        [Test]
        public void ArchiveLinkRepository_SavesFindsAndDeletesLinks()
        {
            var repo = new ArchiveLinkRepository();
            // Two links share archive code 500, and only the customer link carries a client year.
            repo.SaveNew(new List<ArchiveLink> { new ArchiveLink(LinkType.Document, 11, 500), new ArchiveLink(LinkType.Kunde, 22, 500, 2024), new ArchiveLink(LinkType.Kunde, 33, 600) });

            ArchiveLink doc = repo.GetByForeignKey(11, LinkType.Document);
            Assert.AreEqual(500, doc.ArchiveCode);
            Assert.IsNull(doc.ClientYear);
            // GetAllByForeignKey returns every link sharing the found link's archive code. That is
            // 11 and 22, but not 33, which has code 600.
            List<ArchiveLink> shared = repo.GetAllByForeignKey(11, LinkType.Document);
            CollectionAssert.AreEquivalent(new[] { 11, 22 }, shared.Select(l => l.ForeignKey).ToArray());
            Assert.AreEqual(2024, shared.Single(l => l.ForeignKey == 22).ClientYear);
            Assert.AreEqual(LinkType.Kunde, shared.Single(l => l.ForeignKey == 22).Type);

            // Deleting the document link leaves the customer link alone under code 500.
            repo.Delete(new List<ArchiveLink> { doc });
            Assert.IsNull(repo.GetByForeignKey(11, LinkType.Document));
            Assert.AreEqual(1, repo.GetAllByForeignKey(22, LinkType.Kunde).Count);
        }

        [Test]
        public void SeriesValiation_RefusesANextNumberAlreadyUsed()
        {
            // PPRef 500 and 2000000001 are seeded. The max reported below is 500, so the larger
            // value is not counted.
            Assert.IsTrue(PelbenorContextSingleton.Get().ExecuteNonQueries("INSERT INTO c..PostPost (PPRef) VALUES (500), (2000000001)"));
            var validation = new SeriesValiation();

            // 500 is already used, so 500 is refused as the next number. max receives the highest
            // used value, and message the reason.
            Assert.IsFalse(validation.IsValid("PostPostRef", 500, out int max, out string message));
            Assert.AreEqual(500, max);
            StringAssert.Contains("høyere enn 500", message);
            Assert.IsTrue(validation.IsValid("PostPostRef", 501, out message));
            // Faktura passes even with 1, which is below its Neste of 1000.
            Assert.IsTrue(validation.IsValid("Faktura", 1, out message));

            Assert.IsTrue(PelbenorContextSingleton.Get().ExecuteNonQueries("INSERT INTO c..VARELNORDRE (PlukkID) VALUES (42); INSERT INTO c..External_InvoiceChangesLog (CommitSessionID) VALUES (7)"));
            // PlukkID is read from VARELNORDRE. BIZTRAFFIC_WORKSESSION is read from
            // External_InvoiceChangesLog.CommitSessionID, where 7 is already taken.
            Assert.AreEqual(42, validation.GetCurrentMax("PlukkID"));
            Assert.IsFalse(validation.IsValid("BIZTRAFFIC_WORKSESSION", 7, out message));
        }
    }
}
