/*
 * Tests the melding overview form and the frmShow feedback viewer against two A-meldinger sent in
 * setup. Send logs a message through ReportedLog, serializes a minimal CXmlEdag and sends it
 * through the AltInn client, then stores the receipt against the log entry. The second message
 * replaces the first, and MessageLog records this. Private fields and methods of the forms are
 * reached through the reflection helpers Field and Call. TearDown disposes every open form and
 * clears both environment variables, so windows and delays do not carry into the next test.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using AltInnLibrary;
using NUnit.Framework;
using pelbenor.edag.data;
using pelbenor.edag.lps;
using pelbenor.edag.tbm;
using pelbenor.edag.xml;
using Pelbenor.Common.Settings;

namespace Tests.AMeldingOverview
{
    /// <summary>
    /// The A-melding overview (melding) and the feedback viewer (frmShow), after two A-meldinger for March 2024 went
    /// through the Altinn stand-in: AB1 by kari, then AB2 by ola replacing it. melding.FetchFromAltInn shows a WPF
    /// message box, which Mono lacks, so its steps are taken here one by one.
    /// </summary>
    [TestFixture, NonParallelizable]
    public class AMeldingOverviewTests
    {
        /// <summary>
        /// Log job ids of the two sent messages; "AB" followed by an id is that message's
        /// meldingsId.
        /// </summary>
        private int _first, _second;

        [SetUp]
        public void TwoMessagesSent()
        {
            TestHost.Connect(1, 2024);
            // A fresh folder for each test.
            Environment.SetEnvironmentVariable("ALTINN_FOLDER", Path.Combine(Path.GetTempPath(), "altinn_" + Guid.NewGuid().ToString("N")));
            var settings = GSettings.Get("A-melding", "AltInn");
            settings.AddUpdateSetting("orgno", "999888777");
            // Saved as the user in settings; Send passes its own user for each log entry.
            settings.AddUpdateSetting("userid", "kari", true);
            _first = Send("kari", null);
            // The second message carries the first one's prefixed id as erstatterMeldingsId.
            _second = Send("ola", "AB" + _first);
            // Records the replacement in the log; the overview test expects the first row's
            // replaced column to show "AB" + _second.
            new MessageLog().ReplaceMessage(_first, _second);
        }

        [TearDown]
        public void Close()
        {
            // Copied to a list first, because disposing a form removes it from OpenForms and would
            // change the collection during the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.Dispose();
            // Lets window messages queued by the disposals be processed before the next test.
            Application.DoEvents();
            Environment.SetEnvironmentVariable("ALTINN_FOLDER", null);
            Environment.SetEnvironmentVariable("ALTINN_DELAY_SECONDS", null);
        }

        /// <summary>Logs a message as Generator does and sends it through the Altinn client; gives its id.</summary>
        private static int Send(string user, string replaces)
        {
            var log = new ReportedLog();
            // Month 3, year 2024 and prefix "AB"; after Init, CurrentJobId is the id used for the
            // message and the receipt.
            log.Init(user, 3, 2024, "AB", MELDINGSTYPE.INNTEKT);
            var edag = new CXmlEdag();
            edag.m_lev.kalendermaaned = "2024-03";
            edag.m_lev.meldingsId = "AB" + log.CurrentJobId;
            edag.m_lev.erstatterMeldingsId = replaces;
            edag.m_lev.opplysningspliktig.norskIdentifikator = "999888777";
            edag.m_lev.oppgave.betalingsinformasjon = new Betalingsinformasjon { sumForskuddstrekk = 27000, sumArbeidsgiveravgift = 12690 };
            var xml = new MemoryStream(); // UTF-8, as Generator.Serialize writes it
            new XmlSerializer(typeof(CXmlEdag)).Serialize(xml, edag);
            var altinn = new AltInn();
            Assert.IsTrue(altinn.Init());
            // A bare form element is enough here; the overview reads its data from the log and the
            // attachment.
            int receipt = altinn.Communicator.SendAmelding("<skjema/>", xml.ToArray(), "4166", 35895, "3357", 130429,
                "vedlegg.xml", "Amelding", "A-melding");
            log.SetReceiptID(log.CurrentJobId, receipt);
            return log.CurrentJobId;
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null, and the
        /// call then throws.
        /// </summary>
        private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Invokes a private instance method by name with the given arguments and returns what it
        /// returns.
        /// </summary>
        private static object Call(object o, string name, params object[] args)
            => o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);

        [Test]
        public void Overview_ListsTheYearsMessagesWithReceiptPeriodStatusAndUser()
        {
            // Opens the overview form, which is then found through OpenForms.
            new Generator().ShowMeldingsOversikt();
            var m = Application.OpenForms.OfType<melding>().Single();
            var rows = Field<DataGridView>(m, "dgw").Rows.Cast<DataGridViewRow>().ToList();

            Assert.AreEqual(new[] { "AB" + _first, "AB" + _second }, rows.Select(r => r.Cells["MeldingsID"].Value).ToArray());
            // The receipts are expected to be numbered 1 and 2 in the order sent.
            Assert.AreEqual(new[] { 1, 2 }, rows.Select(r => r.Cells["receiptid"].Value).ToArray());
            Assert.AreEqual(new[] { "kari", "ola" }, rows.Select(r => r.Cells["username"].Value).ToArray());
            Assert.AreEqual(3, rows[0].Cells["Periode"].Value);
            // Status is 0 before any feedback has been fetched.
            Assert.AreEqual(0, rows[0].Cells["Status"].Value);
            Assert.AreEqual("AB" + _second, rows[0].Cells["replaced"].Value);
            // The log stores "{download}", but the grid is expected to show "Last ned".
            Assert.AreEqual("Last ned", rows[1].Cells["Action"].Value);
        }

        [Test]
        public void Download_StoresFeedbackAndSetsReceivedAndReplacedStatus()
        {
            // Built directly with LISTTYPE.RECEIPTS; v3 is its AltInn client and must be
            // initialised before the calls below.
            var m = new melding(LISTTYPE.RECEIPTS);
            Assert.IsTrue(m.v3.Init());
            // Receipt 2 belongs to the second message. Its references are matched by type name in
            // lower case, giving the correspondence id and the archive reference.
            AltInnReceipt.ReceiptExternal receipt = m.v3.GetReceipt_net(2);
            int corrID = int.Parse(receipt.References.Single(r => r.ReferenceTypeName.ToString().ToLower() == "receiversreference").ReferenceValue);
            string archive = receipt.References.Single(r => r.ReferenceTypeName.ToString().ToLower() == "archivereference").ReferenceValue;
            byte[] bts = m.v3.GetCorrespondence_net(corrID, out int count, out string filename, 0);
            // Stores the feedback under receipt 2, so the grid refresh below sees it.
            new FileData().SaveFeedbackData(2, archive, bts);
            Call(m, "UpdateGridData");
            Call(m, "ShowFile", bts, filename, true);

            Assert.AreEqual("tilbakemelding.zip", filename);
            Assert.IsTrue(new MessageLog().HasFeedbackMessage(2));
            int id = 0;
            // GetMeldingsStatus fills id by reference; only the returned status is checked.
            Assert.AreEqual(1, new MessageLog().GetMeldingsStatus("AB" + _second, ref id), "mottatt: sent ok");
            Assert.AreEqual(4, new MessageLog().GetMeldingsStatus("AB" + _first, ref id), "replaced by AB2");
            // dbt is keyed by job id; once feedback is stored, the action becomes "Vis".
            Assert.AreEqual("Vis", m.dbt.Rows.Find(_second)["Action"]);
            Assert.AreEqual(1, Application.OpenForms.OfType<frmShow>().Count());
        }

        [Test]
        public void Feedback_ReceivedWithDeviation_SetsSentWithDeviation()
        {
            var m = new melding(LISTTYPE.RECEIPTS);
            // Feeds a feedback document directly to UpdateStatus; mottattMedAvvik is expected to
            // set status 2 in both the log and the form's table.
            Call(m, "UpdateStatus", "<melding xmlns='" + pelbenor.edag.retur.EDAGTilbakemelding_M.NS + "'><Mottak><mottattLeveranse><meldingsId>AB"
                + _second + "</meldingsId><mottakstatus>mottattMedAvvik</mottakstatus></mottattLeveranse></Mottak></melding>", false);

            int id = 0;
            Assert.AreEqual(2, new MessageLog().GetMeldingsStatus("AB" + _second, ref id), "Sendt m/avvik");
            Assert.AreEqual(2, m.dbt.Rows.Find(_second)["status"]);
        }

        [Test]
        public void SetControlText_SetsTheCaptionOfAForm()
        {
            var form = new Form();
            // By the shown layhandler code, the default is returned when the layout has no
            // non-empty column-2 value for "Caption" or when loading fails, and the form's Text
            // takes that string.
            pelbenor.layhandler.SetControlText("a-ordning", form, "Caption", "A-ordningen");
            Assert.AreEqual("A-ordningen", form.Text);
        }

        [Test]
        public void ShowFile_TreeMarksReceivedRejectedAndDeviations_SummaryFromFile()
        {
            const string ns = "urn:ske:fastsetting:innsamling:a-meldingen:tilbakemelding:v2_2";
            // Building the viewer opens a frmShow, found below through OpenForms.
            new tbm_viewer("<melding xmlns='" + ns + "'><Mottak><kalendermaaned>2024-03</kalendermaaned>"
                + "<innbetalingsinformasjon><kontonummer>63450618581</kontonummer><kidForArbeidsgiveravgift>99988877720</kidForArbeidsgiveravgift>"
                + "<forfallsdato>2024-04-15</forfallsdato></innbetalingsinformasjon>"
                + "<mottattLeveranse><meldingsId>AB1</meldingsId><mottakstatus>erstattet</mottakstatus></mottattLeveranse>"
                + "<mottattLeveranse><meldingsId>AB2</meldingsId><mottakstatus>mottatt</mottakstatus></mottattLeveranse>"
                + "<mottattLeveranse><meldingsId>AB3</meldingsId><mottakstatus>avvist</mottakstatus><avvik><alvorlighetsgrad>avvisning</alvorlighetsgrad></avvik></mottattLeveranse>"
                + "<mottattPeriode><mottattAvgiftOgTrekkTotalt><sumForskuddstrekk>27000</sumForskuddstrekk><sumArbeidsgiveravgift>12690.5</sumArbeidsgiveravgift>"
                + "</mottattAvgiftOgTrekkTotalt><virksomhet><norskIdentifikator>973111222</norskIdentifikator>"
                + "<avvik><id>123</id><alvorlighetsgrad>retningslinje</alvorlighetsgrad></avvik></virksomhet></mottattPeriode></Mottak></melding>");
            var f = Application.OpenForms.OfType<frmShow>().Single();
            TreeNode mottak = Field<TreeView>(f, "tw").Nodes[0];
            var nodes = mottak.Nodes.Cast<TreeNode>().ToList();
            string[] summary = Field<Panel>(f, "infopan").Controls.OfType<TextBox>().Select(t => t.Text).ToArray();

            // The given feedback holds no submission number, and the title is expected to show "?"
            // in its place.
            Assert.AreEqual("Tilbakemelding etter innsending ?, for periode 2024-03", mottak.Text);
            // In document order, the node icons for erstattet, mottatt and avvist are expected as
            // 10, 1 and 5.
            Assert.AreEqual(new[] { 10, 1, 5 }, nodes.Where(n => n.Text.StartsWith("Mottatt leveranse")).Select(n => n.ImageIndex).ToArray());
            TreeNode period = nodes.Single(n => n.Text == "Mottatt Periode");
            // The period node takes index 3 from the guideline deviation in its child business
            // node.
            Assert.AreEqual(3, period.ImageIndex, "guideline deviation below");
            Assert.AreEqual(3, period.Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith("Virksomhet 973111222")).ImageIndex);
            Assert.AreEqual("2024-03", summary[0]);
            Assert.AreEqual("2024-04-15", summary[1]);
            Assert.AreEqual("63450618581", summary[2]);
            Assert.AreEqual("99988877720", summary[3]);
            // Formatted with the nb-NO culture, so the expected text does not depend on the
            // machine's culture.
            CollectionAssert.Contains(summary, string.Format(System.Globalization.CultureInfo.GetCultureInfo("nb-NO"), "{0:C}", 12690.5));
        }

        [Test]
        public void NotProcessedYet_ReceiptWithoutFeedbackReference_ReportedNotFinished()
        {
            // Cleared again in TearDown; with it set, receipt 1 is expected to lack the receivers'
            // reference.
            Environment.SetEnvironmentVariable("ALTINN_DELAY_SECONDS", "3600");
            var altinn = new AltInn();
            Assert.IsTrue(altinn.Init());
            AltInnReceipt.ReceiptExternal receipt = altinn.GetReceipt_net(1);

            // FetchFromAltInn: a receipt, but no receivers' reference -> not finished
            Assert.IsNotNull(receipt);
            Assert.IsFalse(receipt.References.Any(r => r.ReferenceTypeName.ToString().ToLower() == "receiversreference"));
            // The message text comes from the layout with the same text as the default.
            Assert.AreEqual("Innsendingen er ikke ferdig behandlet hos AltInn", 
                pelbenor.layhandler.GetLayoutString("a-ordning", "altinn_not_finished", "Innsendingen er ikke ferdig behandlet hos AltInn", 1, 2, "latCtrls"));
            // An unfinished submission keeps its download action.
            Assert.AreEqual("{download}", new MessageLog().GetCorrespondenceList(2024).Rows[0]["Action"], "still offered for download");
        }
    }
}
