/*
 * Checks that the employment repository inserts, updates and links employments. Save takes a whole
 * list, gives ids to new items and writes a PlatformEntityLink row when PlatformId is set. Connect
 * makes sure the link table exists before each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Pelbenor.BizFactory;
using Pelbenor.Platform;
using Pelbenor.Platform.Payroll;

namespace Tests.Payroll
{
    [TestFixture, NonParallelizable]
    public class PayrollTests
    {
        [SetUp]
        public void Connect()
        {
            TestHost.Connect(client: 17, year: 2024);
            PlatformEntityLink.CheckDBTable();
        }

        [Test]
        public void V3EmplymentRepository_InsertsWithLinksUpdatesAndReadsEmployments()
        {
            var repository = new V3EmplymentRepository();
            repository.Save(new List<V3Employment>
            {
                new V3Employment { Empno = 7, Jobtitle = "Konsulent", Work_percent = 80, Hourrate = 412.5m, Standard = true, Startdate = new DateTime(2024, 1, 1), PlatformId = 55, Dim2 = 20 },
                new V3Employment { Empno = 8, Jobtitle = "Vikar", Work_percent = 100 },
            });

            var saved = repository.GetAll();
            // Ids 1 and 2 follow insertion order. The second employment reads back with defaults:
            // rate 0, Standard false, no start date, and zero for PlatformId and Dim2.
            CollectionAssert.AreEqual(new[] { "1 7 Konsulent 80 412.5 True 2024-01-01 55 20", "2 8 Vikar 100 0 False  0 0" },
                saved.Select(e => $"{e.Id} {e.Empno} {e.Jobtitle} {e.Work_percent:0} {e.Hourrate.ToString(System.Globalization.CultureInfo.InvariantCulture)} {e.Standard} {e.Startdate:yyyy-MM-dd} {e.PlatformId} {e.Dim2}"));
            // PlatformId 55 is recorded as a link from local employment 1 to web id 55.
            Assert.AreEqual(1, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT LocalID FROM c..PlatformEntityLink WHERE TableName = 'LN_Employment' AND WebID = 55", 0));

            saved[1].Jobtitle = "Fast ansatt";
            saved.Add(new V3Employment { Empno = 8, Jobtitle = "Ekstrahjelp" });
            // Saving the list read back updates item 2 and inserts the new item, leaving item 1 as
            // it was.
            repository.Save(saved);
            // GetByForeignKey selects by employee number and returns both Empno 8 rows in save
            // order.
            CollectionAssert.AreEqual(new[] { "Fast ansatt", "Ekstrahjelp" }, repository.GetByForeignKey(8).Select(e => e.Jobtitle));
            Assert.AreEqual("Konsulent", repository.Get(1).Jobtitle);
        }
    }
}
