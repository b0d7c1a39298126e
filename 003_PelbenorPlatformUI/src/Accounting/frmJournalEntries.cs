/*
 * A window hosting a journal entries control that starts loading only after it is first shown. It
 * loads the entry lines and the session's companies in parallel. It then titles itself with the
 * name of the company whose key matches the session's current company key, plus the context year.
 * If the key is blank or matches no company, it shows a warning naming the case and disables the
 * control. Any exception during loading is shown, logged, and also disables the control.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pelbenor.BizFactory;
using Pelbenor.Common.Settings;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform;

namespace Pelbenor.Platform.UI.Accounting
{
    public class frmJournalEntries : Form
    {
       
        /// <summary>
        /// Kept from the constructor so the Shown handler can read the companies and the current
        /// company key.
        /// </summary>
        PlatformSession _session;

        private System.ComponentModel.IContainer components;
        private ucJournalEntries ucEntries;

        public frmJournalEntries(PlatformSession session)
        {
            InitializeComponent();

            this.Icon = PELBENORHelper.GetPelbenorIcon();

            _session = session;

            this.Shown += FrmJournalEntries_Shown;

            if (this.IsOutOfBounds())
            {
                this.AdjustToBounds();
            }
        }

        private async void FrmJournalEntries_Shown(object sender, EventArgs e)
        {
            try
            {
                // Started before Task.WhenAll so both loads run together; reading Result
                // afterwards does not block because the task has already completed.
                var loadCompaniesTask =  _session.GetCompanies();
                // If either task faults, the await throws and the catch block disables the
                // control.
                await Task.WhenAll(new Task[] { ucEntries.LoadLinesFromPlatform(_session), loadCompaniesTask});

                var matchedCompany = loadCompaniesTask.Result.FirstOrDefault(c => c.Key == _session.CurrentCompanyKey);
                if (matchedCompany != null)
                {
                    Text = $"Bilag - {matchedCompany.Name} ({PelbenorContextSingleton.Get().Year})";
                }
                else
                {
                    string problemDetails = null;
                    // A blank key means the client was never linked; a non-blank key means it
                    // points to a company not in the returned list.
                    if (string.IsNullOrWhiteSpace(_session.CurrentCompanyKey))
                    {
                        Text = "Bilag - Ingen kobling til web-selskap";
                        problemDetails = "V3 klienter er ikke koblet til web-selskap. Dette kan du gjøre i klient/system";
                    }
                    else
                    {
                        Text = "Bilag - Firma ikke funnet";

                        problemDetails = "V3 klienter er koblet til ugyldig selskapsnøkkel. Eller et selskap din bruker ikke har tilgang til";
                    }

                    MessageBox.Show($"Kan ikke hente bilagsliste. {problemDetails}", "Mangler kobling", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    // The lines may already be loaded, but the control stays unusable without a
                    // matching company.
                    ucEntries.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Feil under lasting av grensesnitt. {ex.GetBaseException().Message}", "Advarsel", MessageBoxButtons.OK, MessageBoxIcon.Error);
                PELBENORHelper.LogException(ex);

                ucEntries.Enabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ucEntries = new ucJournalEntries();
            this.SuspendLayout();
            // 
            // ucEntries
            // 
            this.ucEntries.Dock = DockStyle.Fill;
            this.ucEntries.Location = new System.Drawing.Point(0, 0);
            this.ucEntries.Name = "ucEntries";
            this.ucEntries.Size = new System.Drawing.Size(1494, 541);
            this.ucEntries.TabIndex = 0;
            // 
            // frmJournalEntries
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1494, 541);
            this.Controls.Add(this.ucEntries);
            this.Name = "frmJournalEntries";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Bilag";
            this.ResumeLayout(false);
        }
    }
}
