// Stand-in for AltInnLibrary (the V3 host's Altinn 2 client, not served): the calls the A-melding makes. It is not
// served by Altinn: what is sent is kept in a folder (setting ALTINN_FOLDER, else <temp>/altinn), one numbered
// folder per receipt. A sent A-melding is processed once ALTINN_DELAY_SECONDS (default 0) have passed: its feedback
// (computed from the message held) becomes a correspondence with the same number as the receipt.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace AltInnLibrary
{
    public class V3Communicator
    {
        private string _orgno, _userid;
        private bool _test;

        private static string Folder => Environment.GetEnvironmentVariable("ALTINN_FOLDER") ?? Path.Combine(Path.GetTempPath(), "altinn");

        public void SetSystemInfo(string orgno, string userid, string password, int language, bool isTest)
        {
            _orgno = orgno;
            _userid = userid;
            _test = isTest;
        }

        /// <summary>True when the sender is set and the store can be reached.</summary>
        public bool TestCommunication()
        {
            if (string.IsNullOrEmpty(_orgno) || string.IsNullOrEmpty(_userid))
                return false;
            Directory.CreateDirectory(Folder);
            return true;
        }

        /// <summary>Sends a form with one attachment; returns the receipt id, or 0 when nothing could be sent.</summary>
        public int SendAmelding(string form, byte[] attachment, string dataFormatId, int dataFormatVersion, string serviceCode, int serviceEdition,
            string attachmentName, string attachmentType, string title)
        {
            int receipt = SendSingleForm(form, title, dataFormatId, dataFormatVersion, serviceCode, serviceEdition);
            if (receipt > 0 && attachment != null)
            {
                string dir = Directory.CreateDirectory(Path.Combine(Folder, receipt.ToString(), "attachment")).FullName;
                File.WriteAllBytes(Path.Combine(dir, Path.GetFileName(attachmentName)), attachment);
                File.AppendAllText(Path.Combine(Folder, receipt.ToString(), "info.txt"), "attachmenttype=" + attachmentType + "\n");
            }
            return receipt;
        }

        public int SendSingleForm(string xml, string name, string dataFormatId, int dataFormatVersion, string serviceCode, int serviceEdition)
        {
            if (!TestCommunication() || string.IsNullOrEmpty(xml))
                return 0;
            int receipt = 1 + Directory.GetDirectories(Folder).Select(d => int.TryParse(Path.GetFileName(d), out int n) ? n : 0).DefaultIfEmpty(0).Max();
            string dir = Directory.CreateDirectory(Path.Combine(Folder, receipt.ToString())).FullName;
            File.WriteAllText(Path.Combine(dir, "form.xml"), xml);
            File.WriteAllText(Path.Combine(dir, "info.txt"), string.Join("\n", "name=" + name, "sender=" + _orgno, "user=" + _userid, "test=" + _test,
                "service=" + serviceCode + "/" + serviceEdition, "dataformat=" + dataFormatId + "/" + dataFormatVersion, "sent=" + DateTime.Now.ToString("o")) + "\n");
            return receipt;
        }

        /// <summary>The receipt of a sending: its archive reference, and the receivers' reference once feedback is there.</summary>
        public AltInnReceipt.ReceiptExternal GetReceipt_net(int receiptId)
        {
            string dir = Path.Combine(Folder, receiptId.ToString());
            if (!File.Exists(Path.Combine(dir, "form.xml")))
                return null;
            Process(dir);
            var receipt = new AltInnReceipt.ReceiptExternal { ReceiptId = receiptId };
            receipt.References.Add(new AltInnReceipt.Reference { ReferenceTypeName = AltInnReceipt.ReferenceType.ArchiveReference, ReferenceValue = "AR" + receiptId });
            if (Directory.Exists(Path.Combine(dir, "correspondence")))
                receipt.References.Add(new AltInnReceipt.Reference { ReferenceTypeName = AltInnReceipt.ReferenceType.ReceiversReference, ReferenceValue = receiptId.ToString() });
            return receipt;
        }

        /// <summary>Attachment number index of a correspondence, with the number of attachments and the file's name.</summary>
        public byte[] GetCorrespondence_net(int correspondenceId, out int count, out string fileName, int index)
        {
            string dir = Path.Combine(Folder, correspondenceId.ToString(), "correspondence");
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f).ToArray() : new string[0];
            count = files.Length;
            fileName = index >= 0 && index < count ? Path.GetFileName(files[index]) : null;
            return fileName == null ? null : File.ReadAllBytes(files[index]);
        }

        /// <summary>Receives a held A-melding once the delay has passed: writes its feedback as tilbakemelding.zip.</summary>
        private static void Process(string dir)
        {
            string attachment = Directory.Exists(Path.Combine(dir, "attachment")) ? Directory.GetFiles(Path.Combine(dir, "attachment")).FirstOrDefault() : null;
            double delay = double.TryParse(Environment.GetEnvironmentVariable("ALTINN_DELAY_SECONDS"), out double d) ? d : 0;
            if (attachment == null || Directory.Exists(Path.Combine(dir, "correspondence"))
                || (DateTime.Now - File.GetLastWriteTime(Path.Combine(dir, "form.xml"))).TotalSeconds < delay)
                return;
            byte[] feedback = Feedback(Read(attachment));
            string target = Directory.CreateDirectory(Path.Combine(dir, "correspondence")).FullName;
            using (var zip = new ZipArchive(File.Create(Path.Combine(target, "tilbakemelding.zip")), ZipArchiveMode.Create))
            using (Stream s = zip.CreateEntry("tilbakemelding.xml").Open())
                s.Write(feedback, 0, feedback.Length);
        }

        private static XDocument Read(string attachment)
        {
            try
            {
                if (!attachment.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    return XDocument.Load(attachment);
                using (var zip = ZipFile.OpenRead(attachment))
                using (Stream s = zip.Entries.First().Open())
                    return XDocument.Load(s);
            }
            catch (Exception)
            {
                return null; // not an A-melding: rejected
            }
        }

        /// <summary>
        /// The feedback on one A-melding: received, or rejected when it can't be read or names no message id or
        /// reporting entity; the totals it reports; KIDs of the entity's number, the kind of payment and a MOD10
        /// check digit; payment due the 15th of the month after.
        /// </summary>
        private static byte[] Feedback(XDocument melding)
        {
            XNamespace ns = "urn:ske:fastsetting:innsamling:a-meldingen:tilbakemelding:v2_2";
            XElement lev = melding?.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Leveranse");
            XElement Find(XElement e, string path) => path.Split('/').Aggregate(e, (x, n) => x?.Elements().FirstOrDefault(c => c.Name.LocalName == n));
            string Value(XElement e, string path) => Find(e, path)?.Value;
            string id = Value(lev, "meldingsId"), org = Value(lev, "opplysningspliktig/norskIdentifikator"), month = Value(lev, "kalendermaaned");
            bool dated = DateTime.TryParse(month + "-01", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime first);
            bool ok = dated && !string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(org);
            var mottak = new XElement(ns + "Mottak",
                new XElement(ns + "kalendermaaned", month),
                new XElement(ns + "opplysningspliktig", new XElement(ns + "norskIdentifikator", org)),
                new XElement(ns + "tilbakemeldingEtterMottakAvMeldingsId", id));
            var leveranse = new XElement(ns + "mottattLeveranse", new XElement(ns + "meldingsId", id));
            if (!string.IsNullOrEmpty(Value(lev, "erstatterMeldingsId")))
                leveranse.Add(new XElement(ns + "erstatterMeldingsId", Value(lev, "erstatterMeldingsId")));
            leveranse.Add(new XElement(ns + "mottakstatus", ok ? "mottatt" : "avvist"));
            if (!ok)
                leveranse.Add(new XElement(ns + "avvik", new XElement(ns + "alvorlighetsgrad", "avvisning"),
                    new XElement(ns + "beskrivelse", "Meldingen mangler meldingsId, opplysningspliktig eller kalendermåned")));
            else
            {
                var kinds = new[] { ("kidForForskuddstrekk", "sumForskuddstrekk", 1), ("kidForArbeidsgiveravgift", "sumArbeidsgiveravgift", 2),
                    ("kidForFinansskattLoenn", "sumFinansskattLoenn", 3), ("kidForUtleggstrekk", "sumUtleggstrekk", 4) };
                mottak.Add(new XElement(ns + "innbetalingsinformasjon", kinds.Select(k => new XElement(ns + k.Item1, Kid(org + k.Item3))),
                    new XElement(ns + "forfallsdato", first.AddMonths(1).AddDays(14).ToString("yyyy-MM-dd"))));
                XElement bet = Find(lev, "oppgave/betalingsinformasjon");
                mottak.Add(new XElement(ns + "mottattPeriode", new XElement(ns + "mottattAvgiftOgTrekkTotalt",
                    kinds.Select(k => new XElement(ns + k.Item2, Value(bet, k.Item2) ?? "0")))));
            }
            mottak.Add(leveranse);
            var stream = new MemoryStream();
            new XDocument(new XElement(ns + "melding", mottak)).Save(stream);
            return stream.ToArray();
        }

        private static string Kid(string digits)
        {
            int sum = digits.Reverse().Select((c, i) => (c - '0') * (i % 2 == 0 ? 2 : 1)).Sum(p => p / 10 + p % 10);
            return digits + (10 - sum % 10) % 10;
        }
    }
}

namespace AltInnLibrary
{
    /// <summary>The receipt service's types.</summary>
    public static class AltInnReceipt
    {
        public enum ReferenceType { ArchiveReference, ReceiversReference }

        public class Reference
        {
            public ReferenceType ReferenceTypeName { get; set; }
            public string ReferenceValue { get; set; }
        }

        public class ReceiptExternal
        {
            public int ReceiptId { get; set; }
            public List<Reference> References { get; } = new List<Reference>();
        }
    }
}
