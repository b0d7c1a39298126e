/*
 * Checks the employer-contribution report over seeded payroll tables. Each row set is written
 * through Sql, then ReportData is read for batches 1 and 2, while batch 3's rows are there only to
 * be left out. The expected figures are worked from the seeded bases and rates, so changing a
 * seeded number means changing the matching assertion too.
 */
using System.Data;
using System.Linq;
using pelbenor.lps.agarate;
using NUnit.Framework;
using Pelbenor.BizFactory;

namespace Tests.Libraries
{
    [TestFixture, NonParallelizable]
    public class AgaRateTests
    {
        /// <summary>
        /// Runs the statements through the shared context and fails the test with the database's
        /// last error if they fail.
        /// </summary>
        private static void Sql(string sql)
        {
            var ctx = PelbenorContextSingleton.Get();
            Assert.IsTrue(ctx.ExecuteNonQueries(sql), ctx.GetLastErrorFromDBCon());
        }

        [Test]
        public void ReportData_GivesAgaPerZoneWithRefundPensionAndSums()
        {
            TestHost.Connect(client: 1, year: 2024);
            Sql("INSERT INTO y..LN_System (Office_Municipal_Number) VALUES ('0301')");
            Sql("INSERT INTO m..Kommune (KommuneNr, KommuneNavn) VALUES ('0301', 'Oslo'), ('1902', 'Tromsø')");
            Sql("INSERT INTO c..LN_Localization (ID, OrgNo, MunicipalNo) VALUES (1, '999888777', '1902')");
            Sql("INSERT INTO y..LN_TransBatch (ID, DatePay, FinanceTax) VALUES (1, '2024-01-25', 500), (2, '2024-02-25', 300), (3, '2024-03-25', 1000)");
            string aga = "INSERT INTO y..LN_Aga (BatchID, OrgNo, TaxRegion, AgaYear, Rate, BaseValue, BaseRefund, BasePension) VALUES ";
            Sql(aga + "(1, '999888777', 1, 2024, 14.1, 100000, 20000, 10000), (2, '999888777', 1, 2024, 14.1, 50000, 0, 0)");
            // Batch 3 lies outside the batches asked for below. Org 111222333 has no localization
            // row, and the region 6 row has rate 0.
            Sql(aga + "(1, '111222333', 101, 2024, 5.1, 40000, 0, 0), (3, '999888777', 1, 2024, 14.1, 70000, 0, 0), (1, '999888777', 6, 2024, 0, 9000, 0, 0)");
            Sql("INSERT INTO y..LN_TransType (ID, EDAGGF_Code) VALUES ('10', 'GF10'), ('20', 'GF20')");
            Sql("INSERT INTO y..LN_GFDirective (GFCode, EDAGType) VALUES ('GF10', 'forskuddstrekk'), ('GF20', 'utleggstrekk')");
            // Totals are stored negative and the sums below come back positive. Forskuddstrekk
            // type 10 in batches 1 and 2 gives 5000 + 3000 = 8000, utleggstrekk gives 700, and
            // batch 3's -9999 is left out.
            Sql("INSERT INTO y..LN_Trans (BatchID, TransType, Total) VALUES (1, '10', -5000), (2, '10', -3000), (3, '10', -9999), (1, '20', -700)");

            var report = new ReportData();
            DataTable rows = report.GetAgaData(new[] { 1, 2 });

            // Four rows are expected: refund, pension, base amount and zone 101. The zero-rate
            // region 6 row adds no row of its own.
            Assert.AreEqual(4, rows.Rows.Count);
            DataRow refund = rows.Select("is_refund = true").Single();
            Assert.AreEqual(20000m, refund["value"]);
            // Refund: 20000 × 14.1% = 2820.
            Assert.AreEqual(2820m, refund["aga"]);
            DataRow pension = rows.Select("is_pension = true").Single();
            Assert.AreEqual(10000m, pension["value"]);
            // Pension: 10000 × 14.1% = 1410.
            Assert.AreEqual(1410m, pension["aga"]);
            Assert.AreEqual(14.1m, pension["rate"]);
            DataRow main = rows.Select("is_baseamount = true").Single();
            Assert.AreEqual("1902", main["municipalno"]);
            Assert.AreEqual("Tromsø", main["municipalname"]);
            Assert.AreEqual(1, main["taxregion"]);
            // The base is 100000 + 50000 from batches 1 and 2, minus refund 20000 and pension
            // 10000, giving 120000. Then 120000 × 14.1% = 16920, and the municipality comes from
            // the org's localization row.
            Assert.AreEqual(120000m, main["value"]);
            Assert.AreEqual(16920m, main["aga"]);
            DataRow zone101 = rows.Select("is_utl1 = true").Single();
            // Zone 101 reports tax region 0. With no localization row it takes the office
            // municipality 0301 from LN_System, and 40000 × 5.1% = 2040.
            Assert.AreEqual(0, zone101["taxregion"]);
            Assert.AreEqual("Oslo", zone101["municipalname"]);
            Assert.AreEqual(2040m, zone101["aga"]);

            Assert.AreEqual(2820m + 1410m + 16920m + 2040m, rows.AsEnumerable().Sum(r => r.Field<decimal>("aga")));
            // Finance tax of batches 1 and 2: 500 + 300.
            Assert.AreEqual(800m, report.GetSumFinanceTax(new[] { 1, 2 }));
            Assert.AreEqual(8000m, report.GetSumTax("1,2"));
            Assert.AreEqual(700m, report.GetSumUtleggstrekkSkatt("1,2"));
            // The string overload takes the batch ids as a comma list. Its columns hold strings,
            // so the flag is compared with 'True' and aga with "16920".
            Assert.AreEqual("16920", report.GetAgaData("1,2").Select("is_baseamount = 'True'").Single()["aga"]);
        }
    }
}
