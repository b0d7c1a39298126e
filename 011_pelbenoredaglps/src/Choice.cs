/*
 * Shows a Windows Forms dialog where the user picks a message type, period, language and options,
 * then reports the choice to the caller through DialogResult: OK to send, Ignore for a test run,
 * Cancel to close. All visible texts come from the "a-ordning" layout section, with the designer
 * texts as fallbacks. Changing the period or type re-runs ReplaceCheckBox and SendAllowed, which
 * query MessageLog for earlier submissions for the selected period and _year. Menu items also act
 * directly: null messages through the parent Generator, an AltInn connection test, and ordering or
 * downloading reconciliations through V3Communicator with AltInnInfo credentials. The caller
 * should set year after construction, because _year is 0 while the constructor runs its first
 * checks.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using pelbenor.edag.data;
using AltInnLibrary;
using System.IO;

namespace pelbenor.edag.lps
{
    /// <summary> 
    /// Summary for Choice
    /// </summary>
    public class Choice : System.Windows.Forms.Form
    {
        /// <summary>
        /// Owning generator; supplies m_pension for the pension label, m_altinn for the receipt
        /// list, and SendNullMelding for null messages.
        /// </summary>
        private Generator m_parent;
        /// <summary>
        /// Submission history used to decide whether a period was reported before and whether all
        /// receipts for it have been downloaded.
        /// </summary>
        private MessageLog m_log;
        /// <summary>
        /// Year used in the earlier-submission checks; it stays 0 until the year property is set.
        /// </summary>
        private int _year;
        /// <summary>
        /// Layout section name, used by DownLoadAvstemming's messages; other lookups pass the same
        /// literal directly.
        /// </summary>
        private const string c_layname = "a-ordning";

        /// <summary>
        /// Set to 0 in the constructor and not written anywhere else in this class.
        /// </summary>
        public int Nullstill{get;set;}
        public string prefix{get;set;}
        public string language { get; set; }
        /// <summary>
        /// True when the "Ikke sjekk mot siste periode" menu item is checked; that item toggles
        /// itself through CheckOnClick.
        /// </summary>
        public bool bSkipLastCheck{ get {return bNoPrevCheck.Checked;}}
        /// <summary>
        /// Reads the CheckOnClick state of the "Send manuelt" menu item, which SendAllowed may
        /// disable.
        /// </summary>
        public bool bManual
        {
            get
            {
                return this.sendManueltToolStripMenuItem.Checked;
            }
        }

        /// <summary>
        /// Reads the CheckOnClick state of the "Ikke pakk innsending" menu item.
        /// </summary>
        public bool bDoNotZip
        {
            get
            {
                return this.doNotZipToolStripMenu.Checked;
            }
        }

        /// <summary>
        /// The setter re-runs ReplaceCheckBox, so chkReplace reflects the new year rather than the
        /// 0 used during construction.
        /// </summary>
        public int year
        {
            get
            {
                return _year;
            }
            set
            {
                _year = value;
                ReplaceCheckBox();
            }
        }
        /// <summary>
        /// Builds the dialog in a fixed order: controls, then the log, then the default period,
        /// then the texts and the state-dependent controls.
        /// </summary>
        public Choice(Generator gt)
        {
            m_parent = gt;
            Nullstill = 0;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            pelbenor.edag.data.comHelper.SetIcon(this.Handle, "Pelbenor");
            // With the designer's string items in place, this selects the first entry before
            // SetupTexts replaces them with a keyed data source.
            this.cmbType.SelectedIndex = 0;
            // The log has to exist before cmbPeriode.SelectedIndex is set below, because that
            // fires OnPeriodChange, which queries m_log.
            m_log = new MessageLog();

            DateTime dt = System.DateTime.Now;
            // When the context year is before the current year, the last period (index 11, item
            // "12") is preselected.
            if (Pelbenor.BizFactory.PelbenorContextSingleton.Get().Year < dt.Year)
            {
                // Update of system, earlier year generation last month
                this.cmbPeriode.SelectedIndex = 11;
            }
            else
            {
                // Items are "1" to "12", so index n means period n+1. In the first five days of
                // any month after January the previous month is chosen; for example, 3 March gives
                // index 1, period 2, and 20 March gives index 2, period 3. Both branches clamp at
                // index 0, so January always selects period 1.
                if (dt.Month > 1 && dt.Day <= 5)
                {
                    this.cmbPeriode.SelectedIndex = (dt.Month - 2) > 0 ? (dt.Month - 2) : 0;
                }
                else
                {
                    this.cmbPeriode.SelectedIndex = (dt.Month - 1) > 0 ? (dt.Month - 1) : 0;
                }
            }

            // Starts from the prefix last used, as returned by Utils.GetLastPrefix; mnuSetPrefix
            // can change it later.
            prefix = Utils.GetLastPrefix();
            SetupLanguageCombo();
            // Set after SetupLanguageCombo, so it overrides whatever OnLangChange wrote while the
            // language combo was being bound.
            this.language = "bokmaal";
            SetupTexts();
            SetupPensionPart();
            // Repeated here because the texts and data sources are now set up; the year setter
            // runs it again later.
            ReplaceCheckBox();//Check if settings must be disabled
            ShowResetMenu();
            SendAllowed();
        }

        /// <summary>
        /// The reset-rounding menu item and its separator show only when the context year is 2015
        /// and AGASupport reports that non-rounding is set.
        /// </summary>
        private void ShowResetMenu()
        {
            bool bVisible = false;
            if (Pelbenor.BizFactory.PelbenorContextSingleton.Get().Year == 2015 && AGASupport.HasNonAvrundingSet())
            {
                bVisible = true;
            }

            this.resetAgaAvrundingToolStripMenuItem.Visible = bVisible;
            this.toolStripSeparatoragar.Visible = bVisible;

        }

        /// <summary>
        /// Shows the parent's pension part as ReadableResult(true) returns it; cmdPension_Click
        /// refreshes it after editing.
        /// </summary>
        private void SetupPensionPart()
        {
            this.lblPensionPart.Text = m_parent.m_pension.ReadableResult(true);
        }

        /// <summary>
        /// Replaces the designer texts with layout strings and turns cmbType into a key/value list,
        /// so its SelectedValue becomes an int key.
        /// </summary>
        private void SetupTexts()
        {
            Dictionary<int, string> dict = new Dictionary<int, string>();
            // Column 3 of key "type" holds pairs of key and text separated by semicolons. The
            // default splits into 4 parts, so v.Length / 2 is 2 and i takes the values 0 and 2,
            // adding keys 1 and 2 with their texts. A non-numeric key makes Convert.ToInt32 throw.
            string[] v = pelbenor.layhandler.GetLayoutString("a-ordning", "type", "1;Full månedling a-melding;2;Delmelding(kun arbeidsforhold)", 1, 3, "latCtrls").Split(';');
            for (int i = 0; i <= v.Length / 2; i = i + 2)
            {
                dict.Add(Convert.ToInt32(v[i]), v[i + 1]);
            }
            // Same layout key as the list above, but column 2 supplies the label text.
            this.lblType.Text = pelbenor.layhandler.GetLayoutString("a-ordning", "type", "Type:", 1, 2, "latCtrls");
            this.cmbType.DataSource = new BindingSource(dict, null);
            this.cmbType.DisplayMember = "Value";
            // SendAllowed compares SelectedValue with 2, so the keys in the layout string decide
            // which entry counts as the partial message.
            this.cmbType.ValueMember = "Key";

            SetLabelText(lblPer, "periode", "Periode:", 2);
            SetLabelText(this, "Caption", "A-ordningen", 2);
            SetLabelText(this.btnTest, "btnTest", "&Prøve", 2);
            SetLabelText(this.cmdCancel, "btnLukk", "&Lukk", 2);
            SetLabelText(this.sendAmeldingToolStripMenuItem, "ctSend", "Send A-melding", 2);
            SetLabelText(this.hentTilbakemeldingFraAltInnToolStripMenuItem, "ctHent", "Hent/se på tilbakemelding", 2);
            SetLabelText(this.chkIntegrityTest, "chkIntegrityTest", "Kjør integritetstest (anbefalt)", 2);
            SetLabelText(this.chkPreView, "chkPreView", "Vis oppsummering", 2);
            SetLabelText(this.chkRebuildAGA, "rebuild", "Rekalkuler AGA", 2);
            SetLabelText(this.chkReplace, "replace", "Erstatt tidligere innsending for periode", 2);
            SetLabelText(this.lblOrg, "orgnum", "Organisasjonsnummer", 2);
            SetLabelText(this.grpSender, "sender", "Innsenderinfo", 2);
            SetLabelText(this.doNotZipToolStripMenu, "mnuDonotzip", "Ikke pakk innsending", 2);

            SetLabelText(this.mnuValg, "mnuValg", "Valg", 2);
            SetLabelText(this.prefixToolStripMenuItem, "mnuPrefix", "Prefix", 2);
            SetLabelText(this.nullstillMeldingToolStripMenuItem, "mnuNull", "Nullstill melding", 2);
            SetLabelText(this.sendManueltToolStripMenuItem, "mnuManual", "Send manuelt", 2);
            SetLabelText(this.altInnToolStripMenuItem, "AltInn", "Oversikt", 2);
            SetLabelText(this.hentTilbakemeldingFraAltInnToolStripMenuItem, "mnuTilbakemeld", "Se meldingsoversikten", 2);
            SetLabelText(this.mnuLukk, "mnuLukk", "&Lukk", 2);
            SetLabelText(this.bestillAvstemmingToolStripMenuItem1, "Bestill_avstemming", "Bestill avstemmingsinfo", 2);
            SetLabelText(this.lastNedAvstemmingToolStripMenuItem, "lastned_avstemming", "Last ned bestilt avstemming", 2);
        }

        private void SetLabelText(Object o, string cap, string defVal, int col = 2)
        {
            try
            {
                // Text is set on any Control, the form itself included, and among menu items only
                // on an exact ToolStripMenuItem. Anything else, and any failed lookup, leaves the
                // designer text unchanged.
                if (o is Control)

                    ((Control)o).Text = pelbenor.layhandler.GetLayoutString("a-ordning", cap, defVal, 1, col, "latCtrls");
                else if (o.GetType().Equals(typeof(ToolStripMenuItem)))
                {
                    ((ToolStripMenuItem)o).Text = pelbenor.layhandler.GetLayoutString("a-ordning", cap, defVal, 1, col, "latCtrls");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds cmbBox from two parallel lists under the "lang_choice" key: column 3 gives the
        /// keys and column 2 the display names. The loop stops at the shorter list, so extra
        /// entries in either list are dropped, and a repeated key makes Add throw.
        /// </summary>
        void SetupLanguageCombo()
        {
            cmbBox = new Dictionary<string, string>();
            string[] v = pelbenor.layhandler.GetLayoutString("a-ordning", "lang_choice", "bokmaal;nynorsk;engelsk", 1, 3, "latCtrls").Split(';');
            string[] o = pelbenor.layhandler.GetLayoutString("a-ordning", "lang_choice", "Bokmål;Nynorsk;Engelsk", 1, 2, "latCtrls").Split(';');
            for (int i = 0; i < Math.Min(v.Length, o.Length); i++)
            {
                cmbBox.Add(v[i], o[i]);
            }

            this.cmbSpraak.DataSource = new BindingSource(cmbBox, null);
            this.cmbSpraak.DisplayMember = "Value";
            this.cmbSpraak.ValueMember = "Key";
            // Selects the first pair; its key is what OnLangChange later copies into language.
            this.cmbSpraak.SelectedIndex = 0;

            SetLabelText(this.lblLang, "lang", "Språk");
        }
        private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Before accepting, checks MessageLog for the selected period; SelectedItem "3" becomes 3
		/// through GetSafeInt.
		/// </summary>
		private void cmdOK_Click(object sender, System.EventArgs e)
		{
            if (!m_log.HasDownloadedAllReceiptsForPeriod(MyExtensionSupport.GetSafeInt(this.cmbPeriode.SelectedItem)))
            {
                string noReceiptMsg = pelbenor.layhandler.GetLayoutString("a-ordning", "msgMissingReceipts",
                    "Du har ikke lastet ned alle tilbakemeldinger for perioden. Dette bør du gjøre før du sender ny melding." + Environment.NewLine + "Fortsette likevel?",
                    1, 2, "latCtrls");
                string noReceiptCap = pelbenor.layhandler.GetLayoutString("a-ordning", "msgMissingCap", "Tilbakemeldinger", 1, 3, "latCtrls");
                // Answering No returns without setting DialogResult, so the dialog stays open with
                // the user's choices intact.
                if (MessageBox.Show(noReceiptMsg, noReceiptCap, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.No)
                {
                    return;
                }
            }

            this.DialogResult = DialogResult.OK;
			this.Close();
		}

        /// <summary>
        /// The context-menu send item closes the dialog with OK directly, without the
        /// missing-receipts check that cmdOK_Click performs.
        /// </summary>
        private void sendAmeldingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void hentTilbakemeldingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.hentTilbakemeldingFraAltInnToolStripMenuItem_Click(null, null);
        }

        private void OnTypeChange(object sender, EventArgs e)
        {
            SendAllowed();
        }

        /// <summary>
        /// Stores the selected key (for example "bokmaal"), not the display text, because
        /// ValueMember is "Key".
        /// </summary>
        private void OnLangChange(object sender, EventArgs e)
        {
            this.language = this.cmbSpraak.SelectedValue.ToString();
        }

        /// <summary>
        /// The designer gives btnTest DialogResult.Cancel, but this handler sets Ignore before
        /// closing, so the caller can tell a test run from a cancel.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Ignore;
            this.Close();
        }

        /// <summary>
        /// Builds a small modal dialog at run time with a label, a text box and Cancel/OK buttons;
        /// the text box is colored live by tb_TextChanged.
        /// </summary>
        private void mnuSetPrefix(object sender, EventArgs e)
        {
            Form prompt = new Form()
            {
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false,
                MaximizeBox = false,
                Size = new Size(210,110),
                Text = pelbenor.layhandler.GetLayoutString("a-ordning", "prefix", "Prefix", 1, 2, "latCtrls"),
                StartPosition = FormStartPosition.CenterParent
            };

            Label textLabel = new Label();
            textLabel.Size = new Size(189, 20);
            textLabel.Location = new Point(5, 5);
            textLabel.Text = pelbenor.layhandler.GetLayoutString("a-ordning", "prefix", "Sett prefix kun dersom nødvendig!", 1, 3, "latCtrls");
            prompt.Controls.Add(textLabel);

            TextBox textBox = new TextBox();
            textBox.Size = new Size(189, 23);
            textBox.Location = new Point(5, 25);
            textBox.Text = this.prefix;
            textBox.TextChanged += new EventHandler(tb_TextChanged);
            prompt.Controls.Add(textBox);

            Button cancel = new Button();
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Name = "cancelButton";
            cancel.Size = new Size(75, 23);
            cancel.Text = pelbenor.layhandler.GetLayoutString("a-ordning", "btnCancel", "&Avbryt", 1, 2, "latCtrls");
            cancel.Location = new Point(40, 48);
            prompt.Controls.Add(cancel);
            
            Button confirmation = new Button();
            confirmation.DialogResult = DialogResult.OK;
            confirmation.Name = "okButton";
            confirmation.Size = new Size(75, 23);
            confirmation.Text = pelbenor.layhandler.GetLayoutString("a-ordning", "btnOK", "&Ok", 1, 2, "latCtrls");
            confirmation.Location = new Point(120, 48);
            prompt.Controls.Add(confirmation);

            prompt.AcceptButton = confirmation;
            prompt.CancelButton = cancel;

            // The text is checked again after OK; on invalid text a WPF message box is shown and
            // prefix keeps its old value.
            if (prompt.ShowDialog(this) == DialogResult.OK)
            {
                if (TextOK(textBox.Text))
                {
                    this.prefix = textBox.Text;
                }
                else
                    System.Windows.MessageBox.Show("Invalid characters in prefix", "Prefix not set", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Paints the text box red while its content fails TextOK and white otherwise; exceptions
        /// are swallowed so typing is never interrupted.
        /// </summary>
        private void tb_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender.GetType() == typeof(System.Windows.Forms.TextBox))
                {
                    System.Windows.Forms.TextBox tb = (System.Windows.Forms.TextBox)sender;
                    if (!TextOK(tb.Text))
                    {
                        tb.BackColor = Color.Red;
                        tb.Refresh();
                    }
                    else
                    {
                        tb.BackColor = Color.White;
                        tb.Refresh();
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Accepts only ASCII letters, digits, underscore and dot. The pattern uses *, so an empty
        /// string also passes: "A_1.x" is accepted and "a-b" is rejected.
        /// </summary>
        private bool TextOK(string text)
        {
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(@"^[0-9a-zA-Z_.]*$");
            return rgx.IsMatch(text);
        }

        /// <summary>
        /// A new period can change both whether an earlier submission exists and whether a partial
        /// message is allowed, so both checks run again.
        /// </summary>
        private void OnPeriodChange(object sender, EventArgs e)
        {
            ReplaceCheckBox();
            SendAllowed();
        }

        /// <summary>
        /// Sends a null message only when the nullStill_ask dialog returns OK and reports a
        /// positive Nulls count. The organization number text and the current prefix are passed on,
        /// and the wait cursor is cleared in finally even if sending throws.
        /// </summary>
        private void nullstillMeldingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            pelbenor.edag.lps.nullStill_ask nullStill = new nullStill_ask();
            if (nullStill.ShowDialog(this) == DialogResult.OK)
            {
                if (nullStill.Nulls > 0)
                {
                    this.UseWaitCursor = true;
                    try
                    {
                        m_parent.SendNullMelding(nullStill.Nulls, this.txtInnNr.Text, this.prefix);
                    }
                    finally
                    {
                        this.UseWaitCursor = false;
                    }
                }
            }
            
        }

        /// <summary>
        /// Only type key 2 can be blocked. If MessageLog shows an INNTEKT message for the selected
        /// period and _year, both the OK button and manual send are disabled and a warning tooltip
        /// appears on cmbType for 4000 ms. Every other case enables both controls again.
        /// </summary>
        private void SendAllowed()
        {
            // Melding type has been selected
            if (MyExtensionSupport.GetSafeInt(this.cmbType.SelectedValue) == 2)
            {
                if (m_log.PeriodReportedEarlier(MyExtensionSupport.GetSafeInt(this.cmbPeriode.Text),this._year, MELDINGSTYPE.INNTEKT))
                {
                    this.cmdOK.Enabled = false;
                    this.sendManueltToolStripMenuItem.Enabled = false;
                    System.Windows.Forms.ToolTip tt = new ToolTip()
                    {
                        ShowAlways = true,
                        ToolTipIcon = ToolTipIcon.Warning,
                        ToolTipTitle = "Delmelding (kun arbeidsforhold)"
                    };
                    tt.Show("Kan ikke sende delmelding når månedlig melding er sendt for perioden" +
                        Environment.NewLine + "For å korrigere må du sende en full månedlig a-melding som erstatter forrige melding",
                        this.cmbType, 0, 0, 4000);
                }
                else
                {
                    this.cmdOK.Enabled = true;
                    this.sendManueltToolStripMenuItem.Enabled = true;
                }
            }
            else
            {
                this.cmdOK.Enabled = true;
                this.sendManueltToolStripMenuItem.Enabled = true;
            }
        }
        /// <summary>
        /// chkReplace is enabled and checked only when MessageLog reports any earlier submission
        /// for the period and _year; otherwise it is disabled and unchecked. So replacing can be
        /// switched off only where there is something to replace, and never switched on where there
        /// is not.
        /// </summary>
        private void ReplaceCheckBox()
        {
            this.UseWaitCursor = true;
            if (m_log.PeriodReportedEarlier(MyExtensionSupport.GetSafeInt(this.cmbPeriode.Text), this._year))
            {
                this.chkReplace.Enabled = true;
                this.chkReplace.Checked = true;
            }
            else
            {
                this.chkReplace.Enabled = false;
                this.chkReplace.Checked = false;
            }
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Not in use, keep for possible later use
        /// </summary>
        private void getZipFromDB_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the receipt list without a modal owner and without assigning v3, unlike
        /// hentTilbakemeldingFraAltInnToolStripMenuItem_Click.
        /// </summary>
        public static void ShowMeldingsOversikt()
        { 
            melding m = new melding(LISTTYPE.RECEIPTS);
            m.Show();
        }
        /// <summary>
        /// Opens the receipt list modally with the parent's AltInn communicator assigned as v3. The
        /// context-menu item and button1 both route here.
        /// </summary>
        private void hentTilbakemeldingFraAltInnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            melding m = new melding(LISTTYPE.RECEIPTS);
            m.v3 = this.m_parent.m_altinn;
            m.ShowDialog();
        }

        private void mnuLukk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.hentTilbakemeldingFraAltInnToolStripMenuItem_Click(null, null);
        }

        /// <summary>
        /// Tests communication only when AltInnInfo initialized; otherwise the layout message is
        /// stored, and the length check below shows it only in that case, since noSettings stays
        /// empty on success.
        /// </summary>
        private void mnuTest_Click(object sender, EventArgs e)
        {
            string noSettings = "";
            V3Communicator v3 = new V3Communicator();
            AltInnInfo ai = new AltInnInfo();
            if (ai.InitOK)
            {
                v3.SetSystemInfo(ai.orgno, ai.userid, ai.password, 1044, ai.IsTestMode);
                v3.TestCommunication();

            }
            else
            {
                noSettings = pelbenor.layhandler.GetLayoutString("a-ordning", "AltInn_settingsFailed", "Kunne ikke hente innstillinger for AltInn. Sjekk at innstillingene for AltInn er satt", 1,2,"latCtrls");
            }
            if (noSettings.Length > 1)
                MessageBox.Show(noSettings);
        }

        /// <summary>
        /// Runs AGASupport.ResetAvrunding only after the user confirms with OK in the warning box.
        /// </summary>
        private void resetAgaAvrundingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show("Dette vil fjerne avrunding på AGA på tidligere perioder, og endre aga-beregningen ved gjenoppbygging. Er du sikker på at du vil gjøre det?", "Fjerne avrunding", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                AGASupport.ResetAvrunding();
            }
        }

        /// <summary>
        /// Opens the order dialog for the context year and the selected language key. On OK it
        /// sends the order and reports either the number SendOrder returns or failure when that
        /// number is -1.
        /// </summary>
        private void bestillAvstemmingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            order_reconciliation ord = new order_reconciliation(Pelbenor.BizFactory.PelbenorContextSingleton.Get().Year, cmbSpraak.SelectedValue.ToString(), 0);
            if (ord.ShowDialog() == DialogResult.OK)
            {
                int sendt = SendOrder(ord.GetXmlObject());
                if (sendt != -1)
                    MessageBox.Show(this, "Bestilling sendt (" + sendt.ToString() + ")", "Sendt");
                else
                    MessageBox.Show(this, "Bestilling feilet", "Feil");

            }
        }

        /// <summary>
        /// Returns -1 after showing a message when the AltInn settings cannot be loaded. Otherwise
        /// it returns SendSingleForm's result for the serialized order, sent as "A-06 Avstemming"
        /// with the order's own format ID, its version converted to int, and its service codes.
        /// </summary>
        private int SendOrder(pelbenor.edag.xml.Reconciliation obj)
        {
            pelbenor.edag.data.AltInnInfo ai = new AltInnInfo();
            V3Communicator v3 = new V3Communicator();
            if (ai.InitOK)
            {
                v3.SetSystemInfo(ai.orgno, ai.userid, ai.password, 1044, ai.IsTestMode);
                return(v3.SendSingleForm(Generator.Serialize(obj), "A-06 Avstemming", obj.dataFormatId, Convert.ToInt32(obj.dataFormatVersion), obj.ExternalServiceCode, obj.ExternalServiceEditionCode));
            }
            else
            {
                string noSettings = pelbenor.layhandler.GetLayoutString("a-ordning", "AltInn_settingsFailed", "Kunne ikke hente innstillinger for AltInn. Sjekk at innstillingene for AltInn er satt", 1, 2, "latCtrls");
                string msgCap = pelbenor.layhandler.GetLayoutString("a-ordning", "AltInn_settingsFailed", "AltinnFeil", 1, 3, "latCtrls");

                System.Windows.MessageBox.Show(noSettings, msgCap, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return -1;

            }
        }

        /// <summary>
        /// Asks for a receipt ID and downloads its attachments only when the dialog returns OK.
        /// </summary>
        private void lastNedBestiltAvstemmingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            request_reqonciliation r = new request_reqonciliation();
            if(r.ShowDialog(this) == DialogResult.OK)
            {
                DownLoadAvstemming(r.receiptId);
            }
        }

        /// <summary>
        /// Turns a receipt ID into a receiver's reference, then fetches the attachments behind it
        /// one index at a time and saves them with time-stamped names. Non-positive IDs return
        /// silently.
        /// </summary>
        private void DownLoadAvstemming(int receiptid)
        {
            if (receiptid <= 0)
                return;

            V3Communicator v3 = new V3Communicator();
            AltInnInfo ai = new AltInnInfo();
            if (ai.InitOK)
            {
                byte[] vedlegg;
                v3.SetSystemInfo(ai.orgno, ai.userid, ai.password, 1044, ai.IsTestMode);
                AltInnLibrary.AltInnReceipt.ReceiptExternal receipt = v3.GetReceipt_net(receiptid);
                // Stays 0 unless a reference named "receiversreference" (compared in lower case)
                // has a non-empty value; if several match, the last one wins.
                int receiversRef = 0;
                if (receipt != null)
                    foreach (AltInnLibrary.AltInnReceipt.Reference re in receipt.References)
                    {
                        if (re.ReferenceTypeName.ToString().ToLower().Equals("receiversreference") &&
                            !string.IsNullOrEmpty(re.ReferenceValue))
                        {
                            receiversRef = MyExtensionSupport.GetSafeInt(re.ReferenceValue);
                        }
                    }
                // Without a usable reference nothing is downloaded. A null receipt and a receipt
                // with no matching reference get different messages.
                if (receiversRef == 0)
                {
                    if (receipt == null)
                        System.Windows.Forms.MessageBox.Show(pelbenor.layhandler.GetLayoutString(c_layname, "altinn_no_receipt", "Altinn ga ingen referanse på denne innsendingen", 1, 2, "latCtrls"));
                    else
                        System.Windows.Forms.MessageBox.Show(pelbenor.layhandler.GetLayoutString(c_layname, "altinn_not_finished", "Innsendingen er ikke ferdig behandlet hos AltInn", 1, 2, "latCtrls"));

                    return;
                }

                string fileName;
                int filesCnt;
                // Index 0 returns the first attachment together with the total count and its file
                // name, so the count is known before the folder is chosen.
                vedlegg = v3.GetCorrespondence_net(receiversRef, out filesCnt, out fileName, 0);
                if (filesCnt > 0)
                {
                    System.Windows.Forms.FolderBrowserDialog fbDlg = new System.Windows.Forms.FolderBrowserDialog();
                    // Prefills the folder browser with the folder saved after the last successful
                    // download.
                    fbDlg.SelectedPath = GetStandardFolderChoice(fbDlg.SelectedPath);
                    if (fbDlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    {
                        // Attachment 0 is already in vedlegg; each later index is fetched again,
                        // which also refreshes fileName and filesCnt for that attachment.
                        for (int i = 0; i < filesCnt; i++)
                        {
                            if (i > 0)
                                vedlegg = v3.GetCorrespondence_net(receiversRef, out filesCnt, out fileName, i);

                            if (vedlegg != null)
                            {
                                // TimeStampFileName makes each saved name include the current time
                                // string, so files with the same name do not share one path.
                                using (FileStream fs = File.OpenWrite(Path.Combine(fbDlg.SelectedPath, TimeStampFileName(fileName))))
                                {
                                    using (BinaryWriter bw = new BinaryWriter(fs))
                                    {
                                        bw.Write(vedlegg);
                                        bw.Flush();
                                    }
                                }
                            }
                        }
                        System.Windows.Forms.MessageBox.Show(filesCnt.ToString() + pelbenor.layhandler.GetLayoutString(c_layname, "altinn_attachments", " fil(er) lastet ned til ", 1, 2, "latCtrls") + fbDlg.SelectedPath);
                        // The folder is remembered only after the user confirmed it and the loop
                        // finished.
                        SaveStandardfolderChoice(fbDlg.SelectedPath);
                    }
                }
                else
                    System.Windows.Forms.MessageBox.Show(pelbenor.layhandler.GetLayoutString(c_layname, "altinn_attachments", "Ingen filer lastet ned ", 1, 2, "latCtrls"));

            }
            else
            {
                string noSettings = pelbenor.layhandler.GetLayoutString("a-ordning", "AltInn_settingsFailed", "Kunne ikke hente innstillinger for AltInn. Sjekk at innstillingene for AltInn er satt", 1, 2, "latCtrls");
                string msgCap = pelbenor.layhandler.GetLayoutString("a-ordning", "AltInn_settingsFailed", "AltinnFeil", 1, 3, "latCtrls");

                System.Windows.MessageBox.Show(noSettings, msgCap, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;

            }
        }

        /// <summary>
        /// Stores the download folder under HKEY_CURRENT_USER; any registry error is ignored and
        /// simply not saved.
        /// </summary>
        private void SaveStandardfolderChoice(string val)
        {
            try
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\Pelbenor Micro", "Recon_download", val);
            }
            catch
            { }
        }

        /// <summary>
        /// Reads the folder saved by SaveStandardfolderChoice and returns defValue if reading
        /// throws.
        /// </summary>
        private string GetStandardFolderChoice(string defValue)
        {
            string folderstr = defValue;
            try
            {
                folderstr = (string)Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Pelbenor Micro", "Recon_download", defValue);
            }
            catch { return defValue; }
            return folderstr;

        }

        /// <summary>
        /// Looks for a dot only in the last five characters, so the time string goes in front of a
        /// short extension. For example, "report.xml" (length 10) is searched from index 5, the dot
        /// is found at 6, and the result is "report" + time + ".xml". A name without such a dot
        /// gets the time appended at the end.
        /// </summary>
        private string TimeStampFileName(string filename)
        {
            int indPos = filename.IndexOf('.', filename.Length - 5);
            string tstamp = Generator.GetFileTimeString();
            string nyttFilnavn = "";
            if (indPos > 0)
                nyttFilnavn = filename.Substring(0, indPos) + tstamp + filename.Substring(indPos);
            else
                nyttFilnavn = filename + tstamp;

            return nyttFilnavn;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
        /// <summary>
        /// Language key to display name, filled by SetupLanguageCombo and used as cmbSpraak's data
        /// source.
        /// </summary>
        Dictionary<string, string> cmbBox;
        /// <summary>
        /// Designer layout. Many texts set here are replaced by SetupTexts, and the string items of
        /// cmbType and cmbSpraak are replaced by key/value data sources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdOK = new System.Windows.Forms.Button();
            this.chkPreView = new System.Windows.Forms.CheckBox();
            this.lblType = new System.Windows.Forms.Label();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.grpSender = new System.Windows.Forms.GroupBox();
            this.txtInnNr = new System.Windows.Forms.TextBox();
            this.lblOrg = new System.Windows.Forms.Label();
            this.cmbPeriode = new System.Windows.Forms.ComboBox();
            this.lblPer = new System.Windows.Forms.Label();
            this.btnTest = new System.Windows.Forms.Button();
            this.chkIntegrityTest = new System.Windows.Forms.CheckBox();
            this.mnu = new System.Windows.Forms.MenuStrip();
            this.mnuValg = new System.Windows.Forms.ToolStripMenuItem();
            this.resetAgaAvrundingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatoragar = new System.Windows.Forms.ToolStripSeparator();
            this.prefixToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nullstillMeldingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.doNotZipToolStripMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.bNoPrevCheck = new System.Windows.Forms.ToolStripMenuItem();
            this.sendManueltToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsep = new System.Windows.Forms.ToolStripSeparator();
            this.mnuTest = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuLukk = new System.Windows.Forms.ToolStripMenuItem();
            this.altInnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hentTilbakemeldingFraAltInnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.avstemmingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bestillAvstemmingToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.lastNedAvstemmingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmbSpraak = new System.Windows.Forms.ComboBox();
            this.lblLang = new System.Windows.Forms.Label();
            this.chkReplace = new System.Windows.Forms.CheckBox();
            this.chkRebuildAGA = new System.Windows.Forms.CheckBox();
            this.tt = new System.Windows.Forms.ToolTip(this.components);
            this.ctMnu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.sendAmeldingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hentTilbakemeldingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.button1 = new System.Windows.Forms.Button();
            this.lblPension = new System.Windows.Forms.Label();
            this.lblPensionPart = new System.Windows.Forms.Label();
            this.cmdPension = new System.Windows.Forms.Button();
            this.grpSender.SuspendLayout();
            this.mnu.SuspendLayout();
            this.ctMnu.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(482, 439);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(89, 22);
            this.cmdCancel.TabIndex = 0;
            this.cmdCancel.Text = "&Lukk";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // cmdOK
            // 
            this.cmdOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdOK.Image = global::pelbenor.edag.lps.Properties.Resources.wheel_1616;
            this.cmdOK.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdOK.Location = new System.Drawing.Point(387, 439);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(89, 22);
            this.cmdOK.TabIndex = 1;
            this.cmdOK.Text = "&A-melding";
            this.cmdOK.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cmdOK.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // chkPreView
            // 
            this.chkPreView.AutoSize = true;
            this.chkPreView.Checked = true;
            this.chkPreView.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkPreView.Location = new System.Drawing.Point(24, 270);
            this.chkPreView.Name = "chkPreView";
            this.chkPreView.Size = new System.Drawing.Size(111, 17);
            this.chkPreView.TabIndex = 2;
            this.chkPreView.Text = "Vis oppsummering";
            this.chkPreView.UseVisualStyleBackColor = true;
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(21, 107);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(34, 13);
            this.lblType.TabIndex = 3;
            this.lblType.Text = "Type:";
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.FormattingEnabled = true;
            this.cmbType.Items.AddRange(new object[] {
            "Full månedlig A-melding",
            "Delmelding (kun arbeidsforhold)"});
            this.cmbType.Location = new System.Drawing.Point(143, 104);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(252, 21);
            this.cmbType.TabIndex = 4;
            this.cmbType.SelectedIndexChanged += new System.EventHandler(this.OnTypeChange);
            // 
            // grpSender
            // 
            this.grpSender.Controls.Add(this.txtInnNr);
            this.grpSender.Controls.Add(this.lblOrg);
            this.grpSender.Location = new System.Drawing.Point(13, 34);
            this.grpSender.Name = "grpSender";
            this.grpSender.Size = new System.Drawing.Size(409, 56);
            this.grpSender.TabIndex = 5;
            this.grpSender.TabStop = false;
            this.grpSender.Text = "Innsenderinfo";
            // 
            // txtInnNr
            // 
            this.txtInnNr.Location = new System.Drawing.Point(130, 19);
            this.txtInnNr.Name = "txtInnNr";
            this.txtInnNr.Size = new System.Drawing.Size(252, 20);
            this.txtInnNr.TabIndex = 3;
            // 
            // lblOrg
            // 
            this.lblOrg.AutoSize = true;
            this.lblOrg.Location = new System.Drawing.Point(8, 22);
            this.lblOrg.Name = "lblOrg";
            this.lblOrg.Size = new System.Drawing.Size(113, 13);
            this.lblOrg.TabIndex = 1;
            this.lblOrg.Text = "Organisasjonsnummer:";
            // 
            // cmbPeriode
            // 
            this.cmbPeriode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPeriode.FormattingEnabled = true;
            this.cmbPeriode.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12"});
            this.cmbPeriode.Location = new System.Drawing.Point(143, 131);
            this.cmbPeriode.Name = "cmbPeriode";
            this.cmbPeriode.Size = new System.Drawing.Size(252, 21);
            this.cmbPeriode.TabIndex = 7;
            this.cmbPeriode.SelectedIndexChanged += new System.EventHandler(this.OnPeriodChange);
            // 
            // lblPer
            // 
            this.lblPer.AutoSize = true;
            this.lblPer.Location = new System.Drawing.Point(21, 134);
            this.lblPer.Name = "lblPer";
            this.lblPer.Size = new System.Drawing.Size(46, 13);
            this.lblPer.TabIndex = 6;
            this.lblPer.Text = "Periode:";
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTest.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnTest.Location = new System.Drawing.Point(164, 439);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(89, 22);
            this.btnTest.TabIndex = 8;
            this.btnTest.Text = "&Prøve";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // chkIntegrityTest
            // 
            this.chkIntegrityTest.AutoSize = true;
            this.chkIntegrityTest.Checked = true;
            this.chkIntegrityTest.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIntegrityTest.Location = new System.Drawing.Point(24, 293);
            this.chkIntegrityTest.Name = "chkIntegrityTest";
            this.chkIntegrityTest.Size = new System.Drawing.Size(156, 17);
            this.chkIntegrityTest.TabIndex = 9;
            this.chkIntegrityTest.Text = "Kjør integritetstest (anbefalt)";
            this.chkIntegrityTest.UseVisualStyleBackColor = true;
            // 
            // mnu
            // 
            this.mnu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuValg,
            this.altInnToolStripMenuItem,
            this.avstemmingToolStripMenuItem});
            this.mnu.Location = new System.Drawing.Point(0, 0);
            this.mnu.Name = "mnu";
            this.mnu.Size = new System.Drawing.Size(583, 24);
            this.mnu.TabIndex = 10;
            this.mnu.Text = "mnu";
            // 
            // mnuValg
            // 
            this.mnuValg.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.resetAgaAvrundingToolStripMenuItem,
            this.toolStripSeparatoragar,
            this.prefixToolStripMenuItem,
            this.nullstillMeldingToolStripMenuItem,
            this.doNotZipToolStripMenu,
            this.bNoPrevCheck,
            this.sendManueltToolStripMenuItem,
            this.tsep,
            this.mnuTest,
            this.toolStripSeparator1,
            this.mnuLukk});
            this.mnuValg.Name = "mnuValg";
            this.mnuValg.Size = new System.Drawing.Size(41, 20);
            this.mnuValg.Text = "&Valg";
            // 
            // resetAgaAvrundingToolStripMenuItem
            // 
            this.resetAgaAvrundingToolStripMenuItem.Name = "resetAgaAvrundingToolStripMenuItem";
            this.resetAgaAvrundingToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.resetAgaAvrundingToolStripMenuItem.Text = "Reset Aga avrunding";
            this.resetAgaAvrundingToolStripMenuItem.Visible = false;
            this.resetAgaAvrundingToolStripMenuItem.Click += new System.EventHandler(this.resetAgaAvrundingToolStripMenuItem_Click);
            // 
            // toolStripSeparatoragar
            // 
            this.toolStripSeparatoragar.Name = "toolStripSeparatoragar";
            this.toolStripSeparatoragar.Size = new System.Drawing.Size(215, 6);
            // 
            // prefixToolStripMenuItem
            // 
            this.prefixToolStripMenuItem.Name = "prefixToolStripMenuItem";
            this.prefixToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.prefixToolStripMenuItem.Text = "Prefix";
            this.prefixToolStripMenuItem.Click += new System.EventHandler(this.mnuSetPrefix);
            // 
            // nullstillMeldingToolStripMenuItem
            // 
            this.nullstillMeldingToolStripMenuItem.Name = "nullstillMeldingToolStripMenuItem";
            this.nullstillMeldingToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.nullstillMeldingToolStripMenuItem.Text = "Nullstill melding";
            this.nullstillMeldingToolStripMenuItem.Click += new System.EventHandler(this.nullstillMeldingToolStripMenuItem_Click);
            // 
            // doNotZipToolStripMenu
            // 
            this.doNotZipToolStripMenu.CheckOnClick = true;
            this.doNotZipToolStripMenu.Name = "doNotZipToolStripMenu";
            this.doNotZipToolStripMenu.Size = new System.Drawing.Size(218, 22);
            this.doNotZipToolStripMenu.Text = "Ikke pakk innsending";
            // 
            // bNoPrevCheck
            // 
            this.bNoPrevCheck.CheckOnClick = true;
            this.bNoPrevCheck.Name = "bNoPrevCheck";
            this.bNoPrevCheck.Size = new System.Drawing.Size(218, 22);
            this.bNoPrevCheck.Text = "Ikke sjekk mot siste periode";
            // 
            // sendManueltToolStripMenuItem
            // 
            this.sendManueltToolStripMenuItem.CheckOnClick = true;
            this.sendManueltToolStripMenuItem.Name = "sendManueltToolStripMenuItem";
            this.sendManueltToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.sendManueltToolStripMenuItem.Text = "Send manuelt";
            // 
            // tsep
            // 
            this.tsep.Name = "tsep";
            this.tsep.Size = new System.Drawing.Size(215, 6);
            // 
            // mnuTest
            // 
            this.mnuTest.Name = "mnuTest";
            this.mnuTest.Size = new System.Drawing.Size(218, 22);
            this.mnuTest.Text = "Test kommunikasjon";
            this.mnuTest.Click += new System.EventHandler(this.mnuTest_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(215, 6);
            // 
            // mnuLukk
            // 
            this.mnuLukk.Name = "mnuLukk";
            this.mnuLukk.Size = new System.Drawing.Size(218, 22);
            this.mnuLukk.Text = "Lukk";
            this.mnuLukk.Click += new System.EventHandler(this.mnuLukk_Click);
            // 
            // altInnToolStripMenuItem
            // 
            this.altInnToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.hentTilbakemeldingFraAltInnToolStripMenuItem});
            this.altInnToolStripMenuItem.Name = "altInnToolStripMenuItem";
            this.altInnToolStripMenuItem.Size = new System.Drawing.Size(34, 20);
            this.altInnToolStripMenuItem.Text = "V&is";
            // 
            // hentTilbakemeldingFraAltInnToolStripMenuItem
            // 
            this.hentTilbakemeldingFraAltInnToolStripMenuItem.Name = "hentTilbakemeldingFraAltInnToolStripMenuItem";
            this.hentTilbakemeldingFraAltInnToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.hentTilbakemeldingFraAltInnToolStripMenuItem.Text = "&Se tilbakemelding fra AltInn";
            this.hentTilbakemeldingFraAltInnToolStripMenuItem.Click += new System.EventHandler(this.hentTilbakemeldingFraAltInnToolStripMenuItem_Click);
            // 
            // avstemmingToolStripMenuItem
            // 
            this.avstemmingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bestillAvstemmingToolStripMenuItem1,
            this.lastNedAvstemmingToolStripMenuItem});
            this.avstemmingToolStripMenuItem.Name = "avstemmingToolStripMenuItem";
            this.avstemmingToolStripMenuItem.Size = new System.Drawing.Size(87, 20);
            this.avstemmingToolStripMenuItem.Text = "Avstemming";
            // 
            // bestillAvstemmingToolStripMenuItem1
            // 
            this.bestillAvstemmingToolStripMenuItem1.Name = "bestillAvstemmingToolStripMenuItem1";
            this.bestillAvstemmingToolStripMenuItem1.Size = new System.Drawing.Size(187, 22);
            this.bestillAvstemmingToolStripMenuItem1.Text = "Bestill avstemming";
            this.bestillAvstemmingToolStripMenuItem1.Click += new System.EventHandler(this.bestillAvstemmingToolStripMenuItem_Click);
            // 
            // lastNedAvstemmingToolStripMenuItem
            // 
            this.lastNedAvstemmingToolStripMenuItem.Name = "lastNedAvstemmingToolStripMenuItem";
            this.lastNedAvstemmingToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.lastNedAvstemmingToolStripMenuItem.Text = "Last ned avstemming";
            this.lastNedAvstemmingToolStripMenuItem.Click += new System.EventHandler(this.lastNedBestiltAvstemmingToolStripMenuItem_Click);
            // 
            // cmbSpraak
            // 
            this.cmbSpraak.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSpraak.FormattingEnabled = true;
            this.cmbSpraak.Items.AddRange(new object[] {
            "Bokmål",
            "Nynorsk",
            "Engelsk"});
            this.cmbSpraak.Location = new System.Drawing.Point(143, 158);
            this.cmbSpraak.Name = "cmbSpraak";
            this.cmbSpraak.Size = new System.Drawing.Size(252, 21);
            this.cmbSpraak.TabIndex = 12;
            this.cmbSpraak.SelectedIndexChanged += new System.EventHandler(this.OnLangChange);
            // 
            // lblLang
            // 
            this.lblLang.AutoSize = true;
            this.lblLang.Location = new System.Drawing.Point(21, 161);
            this.lblLang.Name = "lblLang";
            this.lblLang.Size = new System.Drawing.Size(38, 13);
            this.lblLang.TabIndex = 11;
            this.lblLang.Text = "Språk:";
            // 
            // chkReplace
            // 
            this.chkReplace.AutoSize = true;
            this.chkReplace.Enabled = false;
            this.chkReplace.Location = new System.Drawing.Point(24, 316);
            this.chkReplace.Name = "chkReplace";
            this.chkReplace.Size = new System.Drawing.Size(202, 17);
            this.chkReplace.TabIndex = 13;
            this.chkReplace.Text = "Erstatt tidligere innsending for periode";
            this.chkReplace.UseVisualStyleBackColor = true;
            // 
            // chkRebuildAGA
            // 
            this.chkRebuildAGA.AutoSize = true;
            this.chkRebuildAGA.Enabled = false;
            this.chkRebuildAGA.Location = new System.Drawing.Point(236, 293);
            this.chkRebuildAGA.Name = "chkRebuildAGA";
            this.chkRebuildAGA.Size = new System.Drawing.Size(102, 17);
            this.chkRebuildAGA.TabIndex = 15;
            this.chkRebuildAGA.Text = "Rekalkuler AGA";
            this.chkRebuildAGA.UseVisualStyleBackColor = true;
            this.chkRebuildAGA.Visible = false;
            // 
            // ctMnu
            // 
            this.ctMnu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sendAmeldingToolStripMenuItem,
            this.hentTilbakemeldingToolStripMenuItem});
            this.ctMnu.Name = "ctMnu";
            this.ctMnu.Size = new System.Drawing.Size(220, 48);
            // 
            // sendAmeldingToolStripMenuItem
            // 
            this.sendAmeldingToolStripMenuItem.Image = global::pelbenor.edag.lps.Properties.Resources.wheel_1616;
            this.sendAmeldingToolStripMenuItem.Name = "sendAmeldingToolStripMenuItem";
            this.sendAmeldingToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.sendAmeldingToolStripMenuItem.Text = "Send A-melding";
            this.sendAmeldingToolStripMenuItem.Click += new System.EventHandler(this.sendAmeldingToolStripMenuItem_Click);
            // 
            // hentTilbakemeldingToolStripMenuItem
            // 
            this.hentTilbakemeldingToolStripMenuItem.Image = global::pelbenor.edag.lps.Properties.Resources.navigate_down1616;
            this.hentTilbakemeldingToolStripMenuItem.Name = "hentTilbakemeldingToolStripMenuItem";
            this.hentTilbakemeldingToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.hentTilbakemeldingToolStripMenuItem.Text = "Hent-/se på tilbakemelding";
            this.hentTilbakemeldingToolStripMenuItem.Click += new System.EventHandler(this.hentTilbakemeldingToolStripMenuItem_Click);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button1.Location = new System.Drawing.Point(288, 439);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(89, 22);
            this.button1.TabIndex = 16;
            this.button1.Text = "&Tilbakemelding";
            this.button1.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblPension
            // 
            this.lblPension.AutoSize = true;
            this.lblPension.Location = new System.Drawing.Point(21, 188);
            this.lblPension.Name = "lblPension";
            this.lblPension.Size = new System.Drawing.Size(96, 13);
            this.lblPension.TabIndex = 17;
            this.lblPension.Text = "Pensjonsinnretning";
            // 
            // lblPensionPart
            // 
            this.lblPensionPart.AutoSize = true;
            this.lblPensionPart.Location = new System.Drawing.Point(140, 192);
            this.lblPensionPart.Name = "lblPensionPart";
            this.lblPensionPart.Size = new System.Drawing.Size(35, 13);
            this.lblPensionPart.TabIndex = 18;
            this.lblPensionPart.Text = "label1";
            // 
            // cmdPension
            // 
            this.cmdPension.Location = new System.Drawing.Point(399, 188);
            this.cmdPension.Name = "cmdPension";
            this.cmdPension.Size = new System.Drawing.Size(33, 26);
            this.cmdPension.TabIndex = 19;
            this.cmdPension.Text = "+";
            this.cmdPension.UseVisualStyleBackColor = true;
            this.cmdPension.Click += new System.EventHandler(this.cmdPension_Click);
            // 
            // Choice
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(583, 471);
            this.Controls.Add(this.cmdPension);
            this.Controls.Add(this.lblPensionPart);
            this.Controls.Add(this.lblPension);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.chkRebuildAGA);
            this.Controls.Add(this.chkReplace);
            this.Controls.Add(this.cmbSpraak);
            this.Controls.Add(this.lblLang);
            this.Controls.Add(this.chkIntegrityTest);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.cmbPeriode);
            this.Controls.Add(this.lblPer);
            this.Controls.Add(this.grpSender);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.chkPreView);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.mnu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.mnu;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Choice";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "A-ordningen";
            this.grpSender.ResumeLayout(false);
            this.grpSender.PerformLayout();
            this.mnu.ResumeLayout(false);
            this.mnu.PerformLayout();
            this.ctMnu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.GroupBox grpSender;
        private System.Windows.Forms.Label lblOrg;
        private System.Windows.Forms.Label lblPer;
        /// <summary>
        /// Items are the strings "1" to "12", so SelectedIndex is the period minus one and the text
        /// parses to the period number.
        /// </summary>
        public System.Windows.Forms.ComboBox cmbPeriode;
        public System.Windows.Forms.CheckBox chkPreView;
        /// <summary>
        /// After SetupTexts, SelectedValue is the int key from the layout list; with the default
        /// layout, 1 is the full message and 2 the partial one.
        /// </summary>
        public System.Windows.Forms.ComboBox cmbType;
        public System.Windows.Forms.TextBox txtInnNr;
        private System.Windows.Forms.Button btnTest;
        public System.Windows.Forms.CheckBox chkIntegrityTest;
        private System.Windows.Forms.MenuStrip mnu;
        private System.Windows.Forms.ToolStripMenuItem mnuValg;
        private System.Windows.Forms.ToolStripMenuItem prefixToolStripMenuItem;
        public System.Windows.Forms.ComboBox cmbSpraak;
        private System.Windows.Forms.Label lblLang;
        /// <summary>
        /// Enabled and checked state is controlled by ReplaceCheckBox each time the period or year
        /// changes.
        /// </summary>
        public System.Windows.Forms.CheckBox chkReplace;
        private System.Windows.Forms.ToolStripMenuItem nullstillMeldingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem altInnToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hentTilbakemeldingFraAltInnToolStripMenuItem;
        public System.Windows.Forms.CheckBox chkRebuildAGA;
        private System.Windows.Forms.ToolStripMenuItem sendManueltToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem doNotZipToolStripMenu;
        private System.Windows.Forms.ToolStripSeparator tsep;
        private System.Windows.Forms.ToolStripMenuItem mnuLukk;
        private System.Windows.Forms.ToolTip tt;
        private System.Windows.Forms.ContextMenuStrip ctMnu;
        private System.Windows.Forms.ToolStripMenuItem sendAmeldingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hentTilbakemeldingToolStripMenuItem;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ToolStripMenuItem mnuTest;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem resetAgaAvrundingToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatoragar;
        private System.Windows.Forms.ToolStripMenuItem avstemmingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bestillAvstemmingToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem lastNedAvstemmingToolStripMenuItem;
        /// <summary>
        /// Backs the bSkipLastCheck property.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem bNoPrevCheck;
        private System.Windows.Forms.Label lblPension;
        private System.Windows.Forms.Label lblPensionPart;
        private System.Windows.Forms.Button cmdPension;
		#endregion

        /// <summary>
        /// Hands the parent's m_pension to the Pension dialog and, after it closes, rebuilds the
        /// label from m_pension so the form shows its current state.
        /// </summary>
        private void cmdPension_Click(object sender, EventArgs e)
        {
            Pension p = new Pension();
            p.PensionPart = m_parent.m_pension;
            p.ShowDialog();
            this.lblPensionPart.Text = m_parent.m_pension.ReadableResult(true);

        }
    }
}
