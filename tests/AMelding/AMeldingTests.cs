/*
 * Builds an A-melding for March 2024 from payroll rows and checks it from several sides. Setup
 * fills a fresh test database and points ALTINN_FOLDER at a new temp path. Build runs ExportRunner
 * on its background worker and blocks until it completes. The resulting CXmlEdag is checked as an
 * object and as serialized XML. Other tests validate that XML, run the integrity checks, send it
 * through AltInn and the MessageLog, and zip it and read it back. The fixture runs
 * NonParallelizable because every test shares the connected database and the process-wide
 * environment variable.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using NUnit.Framework;
using pelbenor.edag.data;
using pelbenor.edag.lps;
using pelbenor.edag.xml;
using Pelbenor.BizFactory;
using Pelbenor.Common.Settings;

namespace Tests.AMelding
{
    /// <summary>
    /// The A-melding jobs on payroll rows of March 2024: two employees on the sub-entity 973111222 of the company
    /// 999888777 (one with a leave, one a seaman with days at sea), one working on Svalbard, AGA in zones 1 and 4a.
    /// Generator's own steps show WPF message boxes, which Mono lacks, so the parts beneath them are run here.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class AMeldingTests
    {
        /// <summary>
        /// A fresh path for each test, made unique by a GUID under the temp folder. It goes into
        /// ALTINN_FOLDER and is also the base of the zip file name in SaveToFile.
        /// </summary>
        private string _altinn;

        /// <summary>
        /// Runs statements on the shared context and fails at once with the database's last error
        /// followed by the SQL text, so a bad fixture row stops setup at that statement instead of
        /// showing up later as a wrong total.
        /// </summary>
        private static void Sql(string sql)
        {
            var ctx = PelbenorContextSingleton.Get();
            Assert.IsTrue(ctx.ExecuteNonQueries(sql), ctx.GetLastErrorFromDBCon() + "\n" + sql);
        }

        [SetUp]
        public void Payroll()
        {
            // Client 1, year 2024; the y.. and c.. prefixes in the statements below are resolved
            // against this connection.
            TestHost.Connect(1, 2024);
            _altinn = Path.Combine(Path.GetTempPath(), "altinn_" + Guid.NewGuid().ToString("N"));
            // Set before any export or send in the test; TearDown sets it back to null.
            Environment.SetEnvironmentVariable("ALTINN_FOLDER", _altinn);
            // The first test expects the organisation number 999888777 to come out of this VAT
            // number.
            Sql("INSERT INTO y..Bedrift (Navn, MVANr) VALUES ('Test AS', 'NO 999 888 777 MVA')");
            Sql("INSERT INTO y..LN_System (Office_Municipal_Number, AgaCode) VALUES ('0301', 1)");
            Sql("INSERT INTO c..c_name (Id, Name) VALUES (1, 'Kari Nordmann'), (2, 'Ola Sjømann'), (3, 'Per Polar')");
            // Employee 1's number is looked for in the XML; employee 2's is set to NULL in the
            // validation test to make the schema check fail.
            Sql("INSERT INTO c..tl_Employee (EmployeeNumber, SosialSecurityNumber, BirthDate, NameId) VALUES"
                + " (1, '01028512345', '1985-02-01', 1), (2, '15077054321', '1970-07-15', 2), (3, '24129011111', '1990-12-24', 3)");
            // All three belong to the sub-entity 973111222; only employee 2 has the sailor flag.
            Sql("INSERT INTO y..LN_EmployeeDetails (ID, EmpNo, OrgNo, Sailor) VALUES (1, 1, '973111222', 0), (2, 2, '973111222', 1), (3, 3, '973111222', 0)");
            string emp = "INSERT INTO c..LN_Employment (ID, EmpNo, OrgNo, arbeidsforhold, StartDate, loennsendring, JobCode, Standard, Stat_ShiftWork,"
                + " Work_Percent, Work_percent_changed, HoursPerWeek, ansettelsesform, shiptype, shipreg, shiparea) VALUES ";
            // Employment IDs 10, 20 and 30 are the arbeidsforhold ids the first test looks up.
            // Employment 20 has type 2 and ship fields filled, and is expected as
            // maritimtArbeidsforhold.
            Sql(emp + "(10, 1, '973111222', 1, '2020-01-01', '2023-05-01', '2521105', 1, 1, 100, '2020-01-01', 37.5, 1, NULL, NULL, NULL),"
                + " (20, 2, '973111222', 2, '2019-06-01', '2023-05-01', '8350101', 1, 1, 100, '2019-06-01', 37.5, 1, 1, 1, 2),"
                + " (30, 3, '973111222', 1, '2024-01-01', '2024-01-01', '2521105', 1, 1, 100, '2024-01-01', 37.5, 2, NULL, NULL, NULL)");
            // A full leave from 11 to 15 March on employment 10, expected as velferdspermisjon
            // with startdato 2024-03-11.
            Sql("INSERT INTO c..LN_Leave (ID, EmpNo, EmploymentID, LeaveTypeID, FromDate, ToDate, LeavePercent) VALUES (5, 1, 10, 6, '2024-03-11', '2024-03-15', 100)");
            // EndDate is NULL, so the stay from 5 January still covers March.
            Sql("INSERT INTO c..LN_SvalbardStay (ID, EmpNo, EmploymentID, OrgNo, Svalbard_JanMayen, StartDate, EndDate) VALUES (7, 3, 30, '973111222', 1, '2024-01-05', NULL)");
            // Only fastloenn has both AGA and tax-draw duty; the first test expects these as
            // utloeserArbeidsgiveravgift and inngaarIGrunnlagForTrekk, and the integrity test
            // clears the pull duty.
            Sql("INSERT INTO y..LN_GFDirective (GFCode, EDAGType, EDAGBenefit, EDAGDescription, EDAGAgaDuty, EDAGPullDuty) VALUES"
                + " ('fastloenn', 'Lønn', 'kontantytelse', 'fastloenn', 1, 1), ('ftrekk', 'Forskuddstrekk', NULL, NULL, 0, 0),"
                + " ('fagf', 'Fradrag', NULL, 'fagforeningskontingent', 0, 0)");
            // Type 2 pays fastloenn under SkAvgRegel 3 for the Svalbard employee. Type 300 has no
            // GF code and only counts sailor days.
            Sql("INSERT INTO y..LN_TransType (ID, TypeName, EDAGGF_Code, SkAvgRegel, Grl_Tax, sailordays) VALUES ('1', 'Fastlønn', 'fastloenn', NULL, 1, 0),"
                + " ('2', 'Lønn Svalbard', 'fastloenn', 3, 1, 0), ('100', 'Skattetrekk', 'ftrekk', NULL, 0, 0), ('200', 'Fagforening', 'fagf', NULL, 0, 0),"
                + " ('300', 'Sjødøgn', NULL, NULL, 0, 1)");
            // Batch 1 pays in the reported month. Batch 2 pays in February, so its one row (trans
            // 8) is the single unreported transaction the integrity check names for period 2/2024.
            Sql("INSERT INTO y..LN_TransBatch (ID, DatePay, Status) VALUES (1, '2024-03-25', 1), (2, '2024-02-26', 1)");
            // Kari's March income is only trans 1 (50000), since trans 8 sits in the February
            // batch. The tax rows -15000 and -12000 give sumForskuddstrekk 27000. Trans 6 has
            // total 0 and amount 12, which gives 12 days on board.
            Sql("INSERT INTO y..LN_Trans (ID, BatchID, EmpNo, EmploymentID, TransType, Total, Amount) VALUES"
                + " (1, 1, 1, 10, '1', 50000, 1), (2, 1, 1, 10, '100', -15000, 1), (3, 1, 1, 10, '200', -500, 1),"
                + " (4, 1, 2, 20, '1', 40000, 1), (5, 1, 2, 20, '100', -12000, 1), (6, 1, 2, 20, '300', 0, 12),"
                + " (7, 1, 3, 30, '2', 30000, 1), (8, 2, 1, 10, '1', 50000, 1)");
            // 80000 × 14.1 % = 11280 in region 1, and 10000 × 7.9 % = 790 in region 41, which the
            // first test expects written as zone 4a.
            Sql("INSERT INTO y..LN_Aga (BatchID, OrgNo, TaxRegion, AgaYear, Rate, BaseValue) VALUES (1, '973111222', 1, 2024, 14.1, 80000), (1, '973111222', 41, 2024, 7.9, 10000)");
        }

        [TearDown]
        public void NoAltinn() => Environment.SetEnvironmentVariable("ALTINN_FOLDER", null);

        /// <summary>Runs ExportRunner as Generator does, and waits for it.</summary>
        private static ExportRunner Build(bool test, string prefix = "AB", bool replace = false)
        {
            // Month 3 and year 2024 match the payroll batch above; test, prefix and replace come
            // from the caller, and "tester" is passed as the user.
            var runner = new ExportRunner(3, 2024, test, prefix, "bokmaal", false, replace, "tester", MELDINGSTYPE.INNTEKT, null);
            var errors = new StringBuilder();
            // Errors are collected rather than shown, and are compared with an empty string below,
            // so a failure prints every message.
            runner.errorHandler += (msg, caption) => errors.AppendLine(msg);
            var done = new ManualResetEventSlim();
            // Subscribed before RunWorkerAsync, so completion cannot be signalled before the
            // handler exists.
            runner.RunWorkerCompleted += (s, e) => done.Set();
            runner.RunWorkerAsync();
            // Fails the test if the worker has not completed within 60 seconds, instead of
            // hanging.
            Assert.IsTrue(done.Wait(60000), "ExportRunner did not finish");
            Assert.AreEqual("", errors.ToString());
            return runner;
        }

        /// <summary>What Generator.Serialize writes (it can't run here: it reports failures in a WPF box).</summary>
        private static string Xml(CXmlEdag edag)
        {
            var ns = new XmlSerializerNamespaces();
            // Maps the empty prefix to the message namespace, so elements are written unprefixed;
            // the plain-text StringAssert checks such as "<beloep>50000</beloep>" rely on this.
            ns.Add("", CXmlEdag.NS);
            var sw = new StringWriter();
            new XmlSerializer(typeof(CXmlEdag)).Serialize(sw, edag, ns);
            return sw.ToString();
        }

        [Test]
        public void Build_MessageHoldsEmployeesIncomeDeductionsEmploymentsAndAgaPerZone()
        {
            CXmlEdag edag = Build(true).edag;
            string xml = Xml(edag);

            Assert.AreEqual("2024-03", edag.m_lev.kalendermaaned);
            Assert.AreEqual("999888777", edag.m_lev.opplysningspliktig.norskIdentifikator);
            Virksomhet v = edag.m_lev.oppgave.GetVirksomhet("973111222");
            // Income recipients are looked up by employee number as a string.
            InntektsMottaker kari = v.GetInntektsMottaker("1"), ola = v.GetInntektsMottaker("2"), per = v.GetInntektsMottaker("3");
            Assert.AreEqual(50000m, kari.inntekt.Single().beloep);
            Assert.IsTrue(kari.inntekt[0].utloeserArbeidsgiveravgift && kari.inntekt[0].inngaarIGrunnlagForTrekk);
            // Deductions and tax draw keep the negative sign of their transaction rows.
            Assert.AreEqual(-500, kari.fradrag.Single().beloep);
            Assert.AreEqual(-15000, kari.forskuddstrekk.Single().beloep);
            Assert.AreEqual("velferdspermisjon", kari.GetArbeidsforhold("10").permisjon.Single().beskrivelse);
            Assert.AreEqual("maritimtArbeidsforhold", ola.GetArbeidsforhold("20").typeArbeidsforhold);
            Assert.AreEqual(12, ola.sjoefolksrelatertInformasjon.antallDoegnOmbord);
            Assert.AreEqual("svalbard", per.oppholdPaaSvalbardJanMayenOgBilandene.Single().beskrivelse);
            // 15000 + 12000 from the two tax rows in batch 1.
            Assert.AreEqual(27000, edag.m_lev.oppgave.betalingsinformasjon.sumForskuddstrekk);
            // 80000 * 14.1 % + 10000 * 7.9 % in zones 1 and 4a
            Assert.AreEqual(11280 + 790, edag.m_lev.oppgave.betalingsinformasjon.sumArbeidsgiveravgift);
            // Zone 5 is expected although LN_Aga holds only regions 1 and 41; a superset check
            // lets further zones be present.
            CollectionAssert.IsSupersetOf(v.arbeidsgiveravgift.loennOgGodtgjoerelse.Select(a => a.sone).ToList(), new[] { "1", "4a", "5" });
            StringAssert.Contains("<norskIdentifikator>01028512345</norskIdentifikator>", xml);
            StringAssert.Contains("<beloep>50000</beloep>", xml);
            StringAssert.Contains("<startdato>2024-03-11</startdato>", xml);
            StringAssert.Contains("<sone>4a</sone>", xml);
        }

        [Test]
        public void Build_FixedAmountPerPersonAga_SumsTheAmountForEveryPerson()
        {
            // Two per-person rows with SpecialRate 1, rate 500 and base 0, for employees 1 and 2.
            // They are expected as one fixed-amount entry counting 2 persons, adding 2 × 500 =
            // 1000 to the total.
            Sql("INSERT INTO y..LN_Aga (BatchID, OrgNo, TaxRegion, AgaYear, Rate, SpecialRate, BaseValue, EmpNo) VALUES"
                + " (1, '973111222', 2, 2024, 500, 1, 0, 1), (1, '973111222', 2, 2024, 500, 1, 0, 2)");
            CXmlEdag edag = Build(true).edag;

            var fixedAmount = edag.m_lev.oppgave.GetVirksomhet("973111222").arbeidsgiveravgift.utenlandskeMedFastAvgiftsbeloep.Single();
            Assert.AreEqual(2, fixedAmount.antallAvgiftsgrunnlagPersoner);
            Assert.AreEqual(11280 + 790 + 2 * 500, edag.m_lev.oppgave.betalingsinformasjon.sumArbeidsgiveravgift);
        }

        [Test]
        public void Validate_BuiltMessagePasses_EmployeeWithoutSocialSecurityNumberFails()
        {
            var validator = new XMLValidator();
            validator.Validate(Xml(Build(true).edag), "");
            // The built message must pass first, so a failure after the update below can come only
            // from the missing number; the error text is the assertion message.
            Assert.IsFalse(validator.ValidationFailed(), validator.ValidationErrorText());

            // Removes Ola's social security number; the failure is expected to name
            // norskIdentifikator.
            Sql("UPDATE c..tl_Employee SET SosialSecurityNumber = NULL WHERE EmployeeNumber = 2");
            validator.Validate(Xml(Build(true).edag), "");
            Assert.IsTrue(validator.ValidationFailed());
            StringAssert.Contains("norskIdentifikator", validator.ValidationErrorText());
        }

        [Test]
        public void IntegrityCheck_ReportsUnreportedTransactionsAndWrongTaxDraw()
        {
            // Fastloenn loses its pull duty while LN_TransType type 1 still has Grl_Tax 1, so the
            // tax-draw check reports type 1 as wrongly marked.
            Sql("UPDATE y..LN_GFDirective SET EDAGPullDuty = 0 WHERE GFCode = 'fastloenn'");
            // IntegrityCheck needs only the reporting month here, not a built message.
            var edag = new CXmlEdag();
            edag.m_lev.kalendermaaned = "2024-03";
            var check = new IntegrityCheck(edag);

            // Both checks return false when they find something and add their findings to
            // ErrorText.
            Assert.IsFalse(check.CheckTranses());
            Assert.IsFalse(check.CheckTaxdrawSettingOnTranses());
            StringAssert.Contains("Fant 1 transaksjoner i periode 2/2024 som ikke er rapportert", check.ErrorText);
            StringAssert.Contains("Lønnsart nr: 1, Fastlønn er merket med skattetrekk", check.ErrorText);
        }

        [Test]
        public void Send_LoggedWithReceipt_ReplacementPointsAtEarlierMessage()
        {
            var settings = GSettings.Get("A-melding", "AltInn");
            settings.AddUpdateSetting("orgno", "999888777");
            settings.AddUpdateSetting("userid", "tester", true);
            var log = new MessageLog();

            // A real (non-test) build, so it gets a log id that MeldingsID holds without the "AB"
            // prefix.
            ExportRunner first = Build(false);
            var altinn = new AltInn();
            Assert.IsTrue(altinn.Init());
            var envelope = new CEnvelope();
            // The envelope carries the same message id as the attachment and is sent as the
            // serialized form data.
            envelope.m_inns.innsending.meldingsId = first.edag.m_lev.meldingsId;
            var form = new StringWriter();
            new XmlSerializer(typeof(CEnvelope)).Serialize(form, envelope);
            // The same codes and numbers are passed in the overview tests' Send; a positive
            // receipt means the send was accepted.
            int receipt = altinn.Communicator.SendAmelding(form.ToString(), Encoding.UTF8.GetBytes(Xml(first.edag)),
                "4166", 35895, "3357", 130429, "vedlegg.xml", "Amelding", "A-melding");
            Assert.Greater(receipt, 0);
            // Ties the receipt to the log entry; the correspondence list below then shows it with
            // the "{download}" action.
            log.SetReceiptID(first.MeldingsID, receipt);

            // Single: at this point the year's list holds only this message.
            DataRow row = log.GetCorrespondenceList(2024).Rows.Cast<DataRow>().Single();
            Assert.AreEqual("AB" + first.MeldingsID, row["Meldingsid"]);
            Assert.AreEqual(receipt, row["receiptID"]);
            Assert.AreEqual("{download}", row["Action"]);

            // A replacing build points at the earlier message: erstatterMeldingsId carries the
            // prefixed id and replaces the bare number.
            ExportRunner second = Build(false, replace: true);
            Assert.AreEqual("AB" + first.MeldingsID, second.edag.m_lev.erstatterMeldingsId);
            Assert.AreEqual(first.MeldingsID, second.replaces);

            DataRow old = log.GetOldMessageInfo(first.MeldingsID).Rows[0];
            Assert.AreEqual(3, old["period"]);
            Assert.AreEqual("AB", old["prefix"]);
        }

        [Test]
        public void SaveToFile_ZipIsReadBackByDeserializationHelper()
        {
            CXmlEdag edag = Build(true).edag;
            // Path.Combine with one argument returns it unchanged, so the zip lies beside the
            // folder path with a "_file.zip" suffix.
            string zip = Path.Combine(_altinn + "_file.zip");
            var generator = new Generator();
            // CompressToFile is private and is reached by reflection. The namespace in the XML is
            // swapped for the v2_1 one before zipping, and the read-back below is expected to
            // succeed on it.
            object saved = typeof(Generator).GetMethod("CompressToFile", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(generator, new object[] { Xml(edag).Replace(CXmlEdag.NS, "urn:ske:fastsetting:innsamling:a-meldingen:v2_1"), "amelding.xml", zip, Encoding.UTF8 });
            Assert.IsTrue((bool)saved);

            // DecompressStream gives the unpacked data and, through the out parameter, the name of
            // the zip entry.
            CXmlEdag back = DeserializationHelper.deSerializeAmelding(melding.DecompressStream(File.ReadAllBytes(zip), out string entry));
            Assert.AreEqual("amelding.xml", entry);
            // A test-mode build carries "PROVE" as its message id.
            Assert.AreEqual("PROVE", back.m_lev.meldingsId);
            Assert.AreEqual(3, back.m_lev.oppgave.virksomhet.Single().inntektsmottaker.Count);
            // The leave date survives the zip round trip as a DateTime.
            Assert.AreEqual(new DateTime(2024, 3, 11), back.m_lev.oppgave.virksomhet[0].GetInntektsMottaker("1").arbeidsforhold[0].permisjon[0].startdato);
        }
    }
}
