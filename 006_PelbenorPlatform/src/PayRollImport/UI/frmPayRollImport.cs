/*
 * Loads the web platform's payroll runs into one grid on load and on refresh, and for the selected
 * row fetches its journal entry and lists what V3 is missing in a second grid. payRollErrors is
 * the state the handlers share: p_getErrors replaces it, the error grid's buttons use their row
 * index into it to run a fix, and the import button refuses while it holds any entry. Each fix,
 * and each close of the map view, calls p_getErrors again, so the list and the import check follow
 * what is still missing. The load handler starts the session that every later call goes through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Telerik.WinControls.UI;

using Pelbenor.Platform.Accounting;
using Pelbenor.Platform.ExtensionsPayRoll;
using Pelbenor.Platform.Models.Statistics;
using Pelbenor.Platform.PayRollImport.UI.Layouts;


namespace Pelbenor.Platform.PayRollImport.UI
{
    /// <summary>
    /// The web platform's payroll runs with their journal entries: the errors found when the selected
    /// run's journal entry is checked against V3, their fixes, the account mapping, and the import of
    /// the journal entry into the V3 ledger.
    /// </summary>
    public partial class frmPayRollImport : System.Windows.Forms.Form
    {
        /// <summary>
        /// Null until the load handler has started it; every handler below that reaches the
        /// platform or V3 goes through it.
        /// </summary>
        PlatformSession session;
        PayRollLayouts layouts = new PayRollLayouts();
        /// <summary>
        /// Errors of the selected run, in the same order as the rows of the error grid, because a
        /// grid row index is used directly as an index into this list; p_getErrors therefore
        /// rebuilds both together.
        /// </summary>
        List<PayRollErrors2> payRollErrors = new List<PayRollErrors2>();

        public frmPayRollImport()
        {
            InitializeComponent();
        }

        private void frmPayRollImport_Load(object sender, EventArgs e)
        {
            try
            {
                var settings = PlatformSettings.Load();
                // The asynchronous start is run synchronously on the UI thread, so the number
                // series and the runs are loaded only once the session is up.
                session = AsyncHelpers.RunSync(() => PlatformSession.StartNew(settings));
                session.makeSureDimTypeMatchingColumnExists();

                // DisplayMember and ValueMember are set before DataSource so the combo binds to
                // these columns from the start; SelectedValue, the Navn column, is what the import
                // passes as the number series.
                cmbNumberSerie.DisplayMember = "Beskrivelse";
                cmbNumberSerie.ValueMember = "Navn";
                cmbNumberSerie.DataSource = session.GetV3SerieNumberAccounting();

                p_getPayRolls();
            }
            catch (Exception ex)
            {
                // One message box covers any failure in setup, including loading the runs.
                MessageBox.Show(ex.Message, "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Lists the runs, each with the V3 voucher its journal entry was imported as.</summary>
        private void p_getPayRolls()
        {
            // Log of earlier imports, matched to each run by its platform journal entry number to
            // show the V3 voucher number.
            var imported = new JournalEntryImportLogRepository().GetImportLog();
            var table = new DataTable();
            foreach (var name in new[] { "ID", "Description", "FromDate", "ToDate", "StatusCode", "StatusMessage", "JournalEntryNumber", "V3PostJournalNr" })
                table.Columns.Add(name);

            // A null result from the platform gives an empty grid rather than an exception.
            foreach (var payRoll in AsyncHelpers.RunSync(() => session.GetPayRollData()) ?? new PayRoll[0])
            {
                // Runs without a journal entry number are never matched, so an empty number in the
                // log can't attach a voucher to them; if several log rows share a number, the
                // first is shown.
                var log = imported.FirstOrDefault(l => !string.IsNullOrEmpty(payRoll.JournalEntryNumber) && l.PlatformJournalEntryNumber == payRoll.JournalEntryNumber);
                // Dates are shown as short date text; a null status code is passed to the status
                // translation as -1, and the raw code stays in StatusCode beside its text.
                table.Rows.Add(payRoll.ID, payRoll.Description, payRoll.FromDate?.ToShortDateString(), payRoll.ToDate?.ToShortDateString(), payRoll.StatusCode,
                               layouts.TranslateStatus(payRoll.StatusCode ?? -1), payRoll.JournalEntryNumber, log?.V3JournalEntryNumber);
            }
            RadGridViewPayRoll.DataSource = table;
            // Headers are translated after binding, because the grid generates its columns from
            // the table's column names.
            p_translateHeaders(RadGridViewPayRoll);
        }

        /// <summary>Checks the selected run's journal entry against V3 and lists what is missing.</summary>
        private void p_getErrors()
        {
            // Reset first, so a selected row without a journal entry number shows an empty list
            // instead of the previous run's errors.
            payRollErrors = new List<PayRollErrors2>();
            var payRoll = RadGridViewPayRoll.CurrentRow?.DataBoundItem as DataRowView;
            string journalEntryNumber = payRoll?["JournalEntryNumber"].ToString();
            if (!string.IsNullOrWhiteSpace(journalEntryNumber))
            {
                // The ID is parsed from the bound row's text; the fetched journal carries the
                // error list, and a null list keeps the empty one.
                var journal = AsyncHelpers.RunSync(() => session.GetJounalEntry(int.Parse(payRoll["ID"].ToString()), journalEntryNumber));
                payRollErrors = journal.PayRollErrorList2 ?? payRollErrors;
            }

            var table = new DataTable();
            // FixItObject and MapItObject stay empty in the table; their cells get buttons in the
            // CellFormatting handler.
            foreach (var name in new[] { "PayRollID", "JournalEntryNumber", "Description", "FixItObject", "MapItObject" })
                table.Columns.Add(name);
            foreach (var error in payRollErrors)
                table.Rows.Add(error.PayRollID, error.JournalEntryNumber, error.Description, "", "");
            RadGridViewErrors.DataSource = table;
            p_translateHeaders(RadGridViewErrors);
        }

        private void p_translateHeaders(RadGridView grid)
        {
            foreach (GridViewDataColumn col in grid.Columns)
                col.HeaderText = layouts.TranslatePayRollHeader(col.Name);
        }

        /// <summary>
        /// Each change of the selected run fetches its errors again.
        /// </summary>
        private void RadGridViewPayRoll_CurrentRowChanged(object sender, CurrentRowChangedEventArgs e)
        {
            try
            {
                p_getErrors();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>"Opprett ny" creates what is missing in V3; "Koble til nr." maps a missing account to a V3 account.</summary>
        private void RadGridViewErrors_CellFormatting(object sender, CellFormattingEventArgs e)
        {
            bool useMapping = e.Column.Name == "MapItObject";
            // Every FixItObject cell gets a button, and a MapItObject cell only when that error's
            // fix object is a MissingAccountInfo: a row for a missing account gets both buttons, a
            // row of any other kind only the first.
            if (e.Column.Name == "FixItObject" || (useMapping && payRollErrors[e.RowIndex].FixItObject is MissingAccountInfo))
            {
                // The button text is the translated column name.
                RadButtonElement btnFix = new RadButtonElement(layouts.TranslatePayRollHeader(e.Column.Name));
                // The lambda captures the row index and this column's choice, so a click fixes the
                // error at that position in payRollErrors.
                btnFix.Click += (sender2, e2) =>
                {
                    FixError_Click(e.RowIndex, useMapping);
                };
                e.CellElement.Children.Add(btnFix);
            }
        }

        private void FixError_Click(int row, bool useMapping)
        {
            try
            {
                // useMapping chooses between creating the missing item and mapping it; the list is
                // fetched again afterwards so a fixed error drops out.
                new PayrollImportProblemSolver().ExecuteFix(payRollErrors[row], useMapping);
                p_getErrors();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnMapView_Click(object sender, EventArgs e)
        {
            // ShowDialog blocks, so the errors are fetched again only after the mapping window
            // closes, picking up any mappings made there.
            new frmMapView(session).ShowDialog(this);
            p_getErrors();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            p_getPayRolls();
        }

        /// <summary>Imports the selected run's journal entry once its errors are fixed.</summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            var payRoll = RadGridViewPayRoll.CurrentRow?.DataBoundItem as DataRowView;
            if (payRoll == null)
                return;
            // The import is held back while the selected run still has listed errors.
            if (payRollErrors.Count > 0)
            {
                MessageBox.Show("Rett feilene i listen før bilaget importeres.", "Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var helper = new PayrollJournalHelper();
            // The number series is the combo's SelectedValue, which becomes null if it isn't a
            // string; CancellationToken.None means the import can't be cancelled from here.
            var result = AsyncHelpers.RunSync(() => helper.ImportToV3(session, int.Parse(payRoll["ID"].ToString()), payRoll["JournalEntryNumber"].ToString(),
                                                                      cmbNumberSerie.SelectedValue as string, CancellationToken.None, null));
            if (!result.IsSuccess)
            {
                MessageBox.Show(result.Error.Message, "Import feilet", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The new V3 voucher number is read from the helper after the import has succeeded.
            lblStatus.Text = $"Lønnsavregning {payRoll["ID"]} er importert som V3 bilag {helper.LastCreatedJournalEntryNumber}";
            // Reloading the runs shows the new voucher number from the import log.
            p_getPayRolls();
        }
    }
}
