/*
 * Windows Forms windows for the A-melding: DialogBase lays a caller-given body control over OK and
 * Cancel, and each dialog reads or fills that body through Controls[0], the first control added.
 * Progress only shows and counts; cancelling sets a flag that the caller has to poll through
 * Canceled(). PensionPart holds the chosen pension scheme numbers, loading them through Job and
 * writing them back with Db.Execute, while the Pension dialog checks the edited list and saves it
 * when closed with OK. order_reconciliation turns its two month pickers into a Reconciliation
 * object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using pelbenor.edag.data;
using pelbenor.edag.xml;

namespace pelbenor.edag.lps
{
    /// <summary>The plain layout the A-melding's small windows share: a body filling the window above OK/Cancel buttons.</summary>
    public class DialogBase : Form
    {
        protected readonly Button btnOK = new Button { Text = "&OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
        protected readonly Button btnCancel = new Button { Text = "&Avbryt", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };

        /// <summary>
        /// The body keeps an 8-pixel margin and leaves a 48-pixel strip for the buttons; for
        /// 640x480 it is 624x432 at (8,8), OK sits at x 472 and Cancel at x 556, both 34 pixels
        /// above the bottom.
        /// </summary>
        protected DialogBase(string caption, Size size, Control body)
        {
            Text = caption;
            ClientSize = size;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            body.SetBounds(8, 8, size.Width - 16, size.Height - 48);
            body.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnOK.SetBounds(size.Width - 168, size.Height - 34, 75, 24);
            btnCancel.SetBounds(size.Width - 84, size.Height - 34, 75, 24);
            // The body goes in first, which is why the subclasses reach it as Controls[0].
            Controls.AddRange(new Control[] { body, btnOK, btnCancel });
            // Enter and Escape press these buttons, and their DialogResult closes a modal dialog
            // with that result.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            comHelper.SetIcon(Handle, "Pelbenor");
        }

        /// <summary>A panel of labelled fields, one a row.</summary>
        protected static Panel Fields(params (string label, Control field)[] rows)
        {
            // Rows are 30 pixels apart; each label sits 4 pixels lower than its 24-high field at x
            // 150, e.g. row 1 has the label at y 34 and the field at y 30.
            var p = new Panel();
            for (int i = 0; i < rows.Length; i++)
            {
                p.Controls.Add(new Label { Text = rows[i].label, Location = new Point(0, 4 + i * 30), AutoSize = true });
                rows[i].field.SetBounds(150, i * 30, 160, 24);
                p.Controls.Add(rows[i].field);
            }
            return p;
        }
    }

    /// <summary>Progress of building a message, with a Cancel the builder polls.</summary>
    public class Progress : Form
    {
        private readonly ProgressBar bar = new ProgressBar { Location = new Point(12, 36), Size = new Size(336, 20) };
        private readonly Label status = new Label { Location = new Point(12, 10), Size = new Size(336, 20) };
        private bool _canceled;

        public Progress()
        {
            Text = "A-melding";
            ClientSize = new Size(360, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // Without a control box there is no close button; the Cancel button below only sets
            // _canceled and leaves the window open.
            ControlBox = false;
            var cancel = new Button { Text = "&Avbryt", Location = new Point(273, 66) };
            cancel.Click += (s, e) => _canceled = true;
            Controls.AddRange(new Control[] { status, bar, cancel });
        }

        /// <summary>
        /// Clamped at Maximum, since setting ProgressBar.Value beyond its range throws.
        /// </summary>
        public void Step() => bar.Value = Math.Min(bar.Maximum, bar.Value + 1);

        public void SetStatus(string text) => status.Text = text;

        /// <summary>
        /// Clamps into the bar's range, e.g. 150 on the default 0 to 100 bar shows 100.
        /// </summary>
        public void SetStepVal(int value) => bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, value));

        public int StepVal() => bar.Value;

        public bool Canceled() => _canceled;
    }

    /// <summary>What is wrong with the message: the validation text, the integrity check's report and the builder's errors.</summary>
    public class ErrorView : DialogBase
    {
        public ErrorView(string validationError, string integrityHtml, List<ErrorInformation> errors)
            : base("Feil i A-meldingen", new Size(640, 480), new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = true })
        {
            btnOK.Text = "&Fortsett";
            // Each error becomes "who: caption" with its text on the next line; pieces that are
            // empty after trimming are left out, so a missing report adds no blank line.
            Controls[0].Text = string.Join(Environment.NewLine, new[] { Plain(validationError), Plain(integrityHtml) }
                .Concat(errors.Select(e => e.who + ": " + e.caption + Environment.NewLine + e.text)).Where(s => s.Trim().Length > 0));
        }

        /// <summary>The reports are HTML: headings and paragraphs become lines.</summary>
        private static string Plain(string html)
            => System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html ?? "", @"<br\s*/?>|</p>|</h3>", Environment.NewLine), "<[^>]+>", "")).Trim();
    }

    /// <summary>The summary of a message before it is sent: organisations, recipients, and the sums it reports.</summary>
    public class sumView : DialogBase
    {
        /// <summary>
        /// Zero elapsed time leaves the timing line empty.
        /// </summary>
        public sumView(CXmlEdag edag, bool bTestRun, string message) : this(edag, bTestRun, TimeSpan.Zero, message) { }

        public sumView(CXmlEdag edag, bool bTestRun, TimeSpan elapsed, string message)
            : base("Oppsummering A-melding", new Size(420, 360), new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical })
        {
            // In a test run OK reads Lukk and Cancel is hidden, so the window only closes;
            // otherwise OK reads Send.
            btnOK.Text = bTestRun ? "&Lukk" : "&Send";
            btnCancel.Visible = !bTestRun;
            var lev = edag?.m_lev;
            // Recipients of every virksomhet are gathered into one list; a virksomhet without
            // recipients is skipped, and a missing lev, oppgave or virksomhet gives an empty list.
            var mott = lev?.oppgave?.virksomhet?.Where(v => v.inntektsmottaker != null).SelectMany(v => v.inntektsmottaker).ToList() ?? new List<InntektsMottaker>();
            // A new Betalingsinformasjon is used when none is given, so the payment sum lines read
            // its defaults instead of a null.
            var bet = lev?.oppgave?.betalingsinformasjon ?? new Betalingsinformasjon();
            Controls[0].Text = string.Join(Environment.NewLine, new[]
            {
                message ?? "",
                "",
                "Meldingsid: " + lev?.meldingsId + (string.IsNullOrEmpty(lev?.erstatterMeldingsId) ? "" : " (erstatter " + lev.erstatterMeldingsId + ")"),
                "Periode: " + lev?.kalendermaaned,
                "Opplysningspliktig: " + lev?.opplysningspliktig?.norskIdentifikator,
                "Virksomheter: " + (lev?.oppgave?.virksomhet?.Count ?? 0),
                "Inntektsmottakere: " + mott.Count,
                "Arbeidsforhold: " + mott.Sum(m => m.arbeidsforhold?.Count ?? 0),
                "Sum inntekt: " + mott.Sum(m => m.inntekt?.Sum(i => i.beloep) ?? 0).ToString("N2"),
                "Sum fradrag: " + mott.Sum(m => m.fradrag?.Sum(f => f.beloep) ?? 0).ToString("N2"),
                "Sum forskuddstrekk: " + bet.sumForskuddstrekk.ToString("N0"),
                "Sum arbeidsgiveravgift: " + bet.sumArbeidsgiveravgift.ToString("N0"),
                "Sum finansskatt: " + bet.sumFinansskattLoenn.ToString("N0"),
                "Sum utleggstrekk: " + bet.sumUtleggstrekk.ToString("N0"),
                elapsed > TimeSpan.Zero ? "Generert på " + elapsed.TotalSeconds.ToString("N1") + " sekunder" : ""
            });
        }
    }

    /// <summary>The pension schemes (their organisation numbers) the company reports for the year (y..EDAG_Pensjonsinnretning).</summary>
    public class PensionPart
    {
        public List<string> Identifikatorer = new List<string>();

        public void Load()
        {
            try
            {
                // Reads the first column of each row of Job's GetPensjonsinnretning for the
                // context year, as text through ts().
                Identifikatorer = new Job(1, Pelbenor.BizFactory.PelbenorContextSingleton.Get().Year, null).GetPensjonsinnretning()
                    .Rows.Cast<DataRow>().Select(r => r[0].ts()).ToList();
            }
            catch (Exception)
            {
                Identifikatorer = new List<string>(); // no context or table: none chosen
            }
        }

        public void Save()
        {
            // The whole list is rewritten: every row of the table is deleted and each id inserted
            // as parameter @p0, so an empty list clears it.
            Db.Execute("DELETE FROM y..EDAG_Pensjonsinnretning");
            foreach (string id in Identifikatorer)
                Db.Execute("INSERT INTO y..EDAG_Pensjonsinnretning (Identifikator) VALUES (@p0)", id);
        }

        public string ReadableResult(bool bOneLine)
            => Identifikatorer.Count == 0 ? "Ingen valgt" : string.Join(bOneLine ? ", " : Environment.NewLine, Identifikatorer);
    }

    /// <summary>Edits the pension schemes: one organisation number (9 digits) a line.</summary>
    public class Pension : DialogBase
    {
        public Pension() : base("Pensjonsinnretning", new Size(320, 240), new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical }) { }

        public PensionPart PensionPart { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // "Ingen valgt" is ReadableResult's text for an empty list; removing it leaves the box
            // empty for editing.
            Controls[0].Text = PensionPart.ReadableResult(false).Replace("Ingen valgt", "");
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only an OK close checks and saves; Cancel discards the edits.
            if (DialogResult != DialogResult.OK)
                return;
            // Lines are split on '\n' and each passes through OnlyNumbers; lines with nothing left
            // are dropped.
            var ids = Controls[0].Text.Split('\n').Select(s => s.OnlyNumbers()).Where(s => s.Length > 0).ToList();
            // Any id not exactly 9 characters long keeps the dialog open through e.Cancel and
            // saves nothing, e.g. a line of 8 digits.
            if (ids.Any(s => s.Length != 9))
            {
                MessageBox.Show(this, "Organisasjonsnummer må ha 9 siffer", Text);
                e.Cancel = true;
                return;
            }
            // The list is replaced and written to the database at once, before the caller sees the
            // OK result.
            PensionPart.Identifikatorer = ids;
            PensionPart.Save();
        }
    }

    /// <summary>Asks for the id of the message to empty (replace with an empty A-melding).</summary>
    public class nullStill_ask : DialogBase
    {
        private readonly TextBox txtId;

        public nullStill_ask() : this(new TextBox()) { }

        /// <summary>
        /// The TextBox is made in the public constructor and passed through, since the base call's
        /// arguments can't read an instance field; the same box is kept in txtId.
        /// </summary>
        private nullStill_ask(TextBox id) : base("Nullstill melding", new Size(340, 90), Fields(("Meldingsid (uten prefix)", id))) { txtId = id; }

        public int Nulls => txtId.Text.Trim().GetSafeInt();
    }

    /// <summary>Orders reconciliation data (A06) for a span of months of the year.</summary>
    public class order_reconciliation : DialogBase
    {
        private readonly int _year;
        private readonly string _lang;
        private readonly NumericUpDown from, to;

        /// <summary>
        /// With a period both pickers start at that month; with period 0 or less they span the
        /// year, 1 to 12.
        /// </summary>
        public order_reconciliation(int year, string lang, int period)
            : this(year, lang, new NumericUpDown { Minimum = 1, Maximum = 12, Value = period > 0 ? period : 1 },
                  new NumericUpDown { Minimum = 1, Maximum = 12, Value = period > 0 ? period : 12 }) { }

        private order_reconciliation(int year, string lang, NumericUpDown from, NumericUpDown to)
            : base("Bestill avstemming " + year, new Size(340, 120), Fields(("Fra og med måned", from), ("Til og med måned", to)))
        {
            _year = year;
            _lang = lang;
            this.from = from;
            this.to = to;
        }

        /// <summary>
        /// Min and Max put the months in order, so from 7 and to 3 give months 03 and 07; each is
        /// written as the year, a hyphen and a two-digit month.
        /// </summary>
        public Reconciliation GetXmlObject() => new Reconciliation
        {
            norskIdentifikator = Utils.getReportingMVAnumber(true),
            fraOgMedKalendermaaned = string.Format("{0}-{1:D2}", _year, (int)Math.Min(from.Value, to.Value)),
            tilOgMedKalendermaaned = string.Format("{0}-{1:D2}", _year, (int)Math.Max(from.Value, to.Value)),
            spraakForTilbakemelding = _lang
        };
    }

    /// <summary>Asks for the receipt id of a reconciliation order to download.</summary>
    public class request_reqonciliation : DialogBase
    {
        private readonly TextBox txtReceipt;

        public request_reqonciliation() : this(new TextBox()) { }

        /// <summary>
        /// Built like nullStill_ask: the TextBox goes through the base call into Fields and is kept
        /// for receiptId.
        /// </summary>
        private request_reqonciliation(TextBox receipt) : base("Last ned avstemming", new Size(340, 90), Fields(("Kvitteringsid", receipt))) { txtReceipt = receipt; }

        public int receiptId => txtReceipt.Text.Trim().GetSafeInt();
    }
}
