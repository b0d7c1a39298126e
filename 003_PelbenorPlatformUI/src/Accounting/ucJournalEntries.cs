/*
 * Shows journal entry lines from the platform in a read-only grid and lets the user post the
 * selected entry into V3, open a posted entry in the V3 entry view, and map accounts.
 * LoadLinesFromPlatform must be called once after construction. It stores the session, fetches the
 * lines, loads the saved settings and only then wires the toolbar toggles. Each toggle changes the
 * grid's filter or group descriptors and writes its state back to the settings store. Importing
 * gathers every line that shares the current row's entry number and hands them to the importer
 * with the chosen number series. A result dialog can then open the created entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.Settings;
using Pelbenor.Platform.Accounting;
using Pelbenor.Platform.Accounting.Models;
using Pelbenor.Platform.UI.Accounting;
using Pelbenor.Platform.UI.Properties;

namespace Pelbenor.Platform.UI.Accounting
{
    public partial class ucJournalEntries : UserControl
    {
        /// <summary>
        /// Created in LoadLinesFromPlatform and reused by every import. It also carries the chosen
        /// number series name and the last created entry number between calls.
        /// </summary>
        JournalEntryImporter _journalEntryImporter;
        /// <summary>
        /// The grid's data source. The import button selects the lines of one entry from this list,
        /// not from the filtered grid view.
        /// </summary>
        List<JournalEntryLine> _journalEntryLines;
        PlatformSession _session;
        /// <summary>
        /// Replaced with a new source on each import; its token is passed to ImportToV3.
        /// </summary>
        CancellationTokenSource _tokenSrc;
        /// <summary>
        /// Late-bound COM object kept between openings so the previous instance can be released
        /// before the next one is created.
        /// </summary>
        dynamic _transView;
        /// <summary>
        /// Holds the keys NumberSeries, ShowFilters, FilterImported and GroupByBilag; each toggle
        /// handler saves it right away.
        /// </summary>
        GSettings _settings;

        public ucJournalEntries()
        {
            InitializeComponent();
            // Columns are built here, before any data source exists, so the column names used by
            // filters and formatting are available once settings are applied.
            SetupGrid();

            topMenu.Renderer = new PelbenorToolStripRenderer();
        }

        /// <summary>
        /// Loads the data for this control. The loading panel is visible until this finishes; any
        /// exception still goes to the caller after the finally block hides the panel.
        /// </summary>
        public async Task LoadLinesFromPlatform(PlatformSession session)
        {
            try
            {
                // A second call throws, because the session, importer and handler wiring are meant
                // to be set up only once.
                if (_session != null)
                    throw new Exception("Session already set");

                _session = session;
                _journalEntryImporter = new JournalEntryImporter();
                _journalEntryLines = await _journalEntryImporter.GetEntities(_session, true);

                _settings = GSettings.Get("PlatformJournalEntries", "ClientSettings");
                // Runs before the data source is bound, so restored filters and groups are already
                // on the grid when the rows arrive.
                SetupToolStripControls();

                grid.DataSource = _journalEntryLines;
                // With no lines, the empty table shows a message naming the current context's
                // fiscal year instead of a blank grid.
                if (!_journalEntryLines.Any())
                {
                    grid.TableElement.Text = string.Format("Ingen bilag funnet for regnskapsår {0}",
                        PelbenorContextSingleton.Get().Year);
                }
            }
            finally
            {
                pnlLoading.Visible = false;
            }
        }

        /// <summary>
        /// Precondition: _settings must already be loaded, otherwise this throws before touching
        /// any control.
        /// </summary>
        private void SetupToolStripControls()
        {
            if (_settings == null)
                throw new Exception("Can not setup toolstrip. Settings not loaded");

            // Get V3 Number series
            var numberSeriesRepository = new V3AccountingNumberSeriesRepository();
            var entities = numberSeriesRepository.GetAll();
            comboNumberSeries.ComboBox.DataSource = entities;

            // The saved series is matched by Name. If no entry matches, FirstOrDefault yields null
            // and that null is assigned as the selection.
            var selectedSeries = _settings.GetSetting("NumberSeries", "");
            if (!string.IsNullOrWhiteSpace(selectedSeries))
                comboNumberSeries.SelectedItem = entities.FirstOrDefault(s => s.Name == selectedSeries);

            if (_settings.GetSetting("ShowFilters", false))
            {
                btnFilter.Checked = true;
                grid.ShowFilteringRow = true;
            }
            if (_settings.GetSetting("FilterImported", false))
            {
                btnFilterImported.Checked = true;
                // Keeps only rows whose V3 entry number equals 0, i.e. lines not yet posted. The
                // column is hidden since it would show only zeros.
                grid.FilterDescriptors.Add("V3EntryNumber", FilterOperator.IsEqualTo, 0);
                grid.Columns["V3EntryNumber"].IsVisible = false;
            }
            if (_settings.GetSetting("GroupByBilag", false))
            {
                btnGroupByJournalEntryNo.Checked = true;
                // Groups by the column named EntryNumberNumeric (bound to
                // JournalEntryNumberNumeric), highest numbers first.
                grid.GroupDescriptors.Add("EntryNumberNumeric", ListSortDirection.Descending);
                grid.ShowGroupPanel = true;
                grid.ShowGroupedColumns = true;
            }

            // Handlers are attached only after Checked has been restored above, so restoring does
            // not re-save settings or add the same descriptors a second time.
            btnGroupByJournalEntryNo.CheckedChanged += btnGroupByJournalEntryNo_CheckedChanged;
            btnFilter.CheckedChanged += btnFilter_CheckedChanged;
            btnFilterImported.CheckedChanged += btnFilterImported_CheckedChanged;
        }

        /// <summary>
        /// Makes the grid read-only and defines its columns. Each column's Name (used by filters,
        /// grouping and formatting) differs from its FieldName. For example, "EntryNumberNumeric"
        /// reads JournalEntryNumberNumeric, and dotted paths like "Account.AccountNumber" read
        /// nested properties.
        /// </summary>
        private void SetupGrid()
        {
            grid.AllowAddNewRow = false;
            grid.AllowDeleteRow = false;
            grid.AllowEditRow = false;
            grid.EnableAlternatingRowColor = true;
            grid.TableElement.AlternatingRowColor = ControlPaint.Light(Color.Gray, 50);
            grid.EnterKeyMode = RadGridViewEnterKeyMode.EnterMovesToNextCell;
            grid.AllowColumnChooser = false;
            grid.AllowColumnHeaderContextMenu = false;
            grid.AllowCellContextMenu = false;
            grid.ShowGroupPanel = false;
            grid.EnableFiltering = true;
            grid.ShowFilteringRow = false;
            grid.CellFormatting += Grid_CellFormatting;

            GridViewTextBoxColumn billagsNum = new GridViewTextBoxColumn();
            billagsNum.HeaderText = "Bilag nr";
            billagsNum.Name = "EntryNumberNumeric";
            billagsNum.FieldName = "JournalEntryNumberNumeric";
            billagsNum.Width = 110;
            grid.Columns.Add(billagsNum);

            GridViewTextBoxColumn v3EntryNumCol = new GridViewTextBoxColumn();
            v3EntryNumCol.HeaderText = "V3 Bilag nr";
            v3EntryNumCol.Name = "V3EntryNumber";
            v3EntryNumCol.FieldName = "V3JournalEntryNumber";
            v3EntryNumCol.Width = 110;
            grid.Columns.Add(v3EntryNumCol);

            GridViewTextBoxColumn kontoNrCol = new GridViewTextBoxColumn();
            kontoNrCol.HeaderText = "Kontonr";
            kontoNrCol.Name = "AccountNumber";
            kontoNrCol.FieldName = "Account.AccountNumber";
            kontoNrCol.Width = 110;
            grid.Columns.Add(kontoNrCol);

            GridViewTextBoxColumn kontoNavnCol = new GridViewTextBoxColumn();
            kontoNavnCol.HeaderText = "Kontonavn";
            kontoNavnCol.Name = "AccountName";
            kontoNavnCol.FieldName = "Account.AccountName";
            kontoNavnCol.Width = 250;
            grid.Columns.Add(kontoNavnCol);

            GridViewTextBoxColumn subAccountNumberCol = new GridViewTextBoxColumn();
            subAccountNumberCol.HeaderText = "Reskontro";
            subAccountNumberCol.Name = "SubAccountNumber";
            subAccountNumberCol.FieldName = "SubAccount.AccountNumber";
            subAccountNumberCol.Width = 110;
            grid.Columns.Add(subAccountNumberCol);

            GridViewDateTimeColumn finDato = new GridViewDateTimeColumn();
            finDato.HeaderText = "Regnskapsdato";
            finDato.Name = "FinancialDate";
            finDato.FieldName = "FinancialDate";
            finDato.FormatString = "{0:dd.MM.yyyy}";
            finDato.Width = 90;
            grid.Columns.Add(finDato);

            GridViewDateTimeColumn mvaDato = new GridViewDateTimeColumn();
            mvaDato.HeaderText = "Mva-dato";
            mvaDato.Name = "VatDate";
            mvaDato.FieldName = "VatDate";
            mvaDato.FormatString = "{0:dd.MM.yyyy}";
            mvaDato.Width = 80;
            grid.Columns.Add(mvaDato);

            GridViewTextBoxColumn description = new GridViewTextBoxColumn();
            description.HeaderText = "Beskrivelse";
            description.Name = "Description";
            description.FieldName = "Description";
            description.Width = 300;
            grid.Columns.Add(description);

            GridViewDecimalColumn amount = new GridViewDecimalColumn();
            amount.HeaderText = "Beløp";
            amount.Name = "Amount";
            amount.FieldName = "Amount";
            amount.Width = 100;
            amount.FormatString = "{0:N}";
            grid.Columns.Add(amount);

            GridViewTextBoxColumn momsKode = new GridViewTextBoxColumn();
            momsKode.HeaderText = "Momskode";
            momsKode.Name = "VatCode";
            momsKode.FieldName = "VatType.VatCode";
            momsKode.Width = 80;
            grid.Columns.Add(momsKode);

            GridViewTextBoxColumn invoiceNum = new GridViewTextBoxColumn();
            invoiceNum.HeaderText = "Faktura";
            invoiceNum.Name = "InvoiceNumber";
            invoiceNum.FieldName = "InvoiceNumber";
            invoiceNum.Width = 120;
            grid.Columns.Add(invoiceNum);

            grid.CellDoubleClick += Grid_CellDoubleClick;
            grid.CellBeginEdit += Grid_CellBeginEdit;
        }

        private void Grid_CellBeginEdit(object sender, GridViewCellCancelEventArgs e)
        {
            // Blocks editing of the V3 entry number column while the hide-imported filter is
            // active.
            if (e.Column?.Name == "V3EntryNumber" && btnFilterImported.Checked)
                e.Cancel = true;
        }

        /// <summary>
        /// Toggles an entry-number filter. Double-clicking a row with entry number 1042 adds
        /// EntryNumberNumeric == 1042. The next double-click on any bound row finds that filter and
        /// clears the whole filter list.
        /// </summary>
        private void Grid_CellDoubleClick(object sender, GridViewCellEventArgs e)
        {
            // Clicks on header, filter or group rows have no JournalEntryLine and are ignored.
            var line = e.Row?.DataBoundItem as JournalEntryLine;
            if (line == null)
                return;

            if (grid.FilterDescriptors != null)
            {
                if (grid.FilterDescriptors.Any(f => f.PropertyName == "EntryNumberNumeric"))
                {
                    // Clear removes every descriptor, including the hide-imported one if present,
                    // not just the entry-number filter.
                    grid.FilterDescriptors.Clear();
                    SetFooterTipText("Filter nullstillt (dobbelklikk). Du kan filtrere på bilagsnummer ved å dobbelklikke i listen");
                    return;
                }
            }

            grid.FilterDescriptors.Add("EntryNumberNumeric", FilterOperator.IsEqualTo, line.JournalEntryNumberNumeric);
            SetFooterTipText("Filter aktivert ved dobbelklikk. Du kan nullstille filtrering ved å dobbelklikke på nytt");
        }

        /// <summary>
        /// Cell elements are reused as the grid scrolls, so color and image are reset first.
        /// Otherwise a reused element would keep the red color or icon of the row it showed before.
        /// </summary>
        private void Grid_CellFormatting(object sender, CellFormattingEventArgs e)
        {
            try
            {
                if (e.CellElement == null)
                    return;

                e.CellElement.ForeColor = Color.Black;
                e.CellElement.Image = null;

                var line = e.Row.DataBoundItem as JournalEntryLine;
                if (line == null)
                    return;

                switch (e.Column.Name)
                {
                    case "EntryNumberNumeric":

                        // Marks entries already posted to V3 (V3 number above 0) with the import
                        // icon to the right of the number.
                        if (line.V3JournalEntryNumber > 0)
                        {
                            e.CellElement.Image = Resources.report_open_import;
                            e.CellElement.TextImageRelation = TextImageRelation.TextBeforeImage;
                            e.CellElement.ImageAlignment = ContentAlignment.MiddleRight;
                        }
                        break;
                    case "Amount":
                        // Negative amounts are red; zero and positive amounts are blue.
                        e.CellElement.ForeColor = PELBENORConvert.ToDecimal(e.CellElement.Value) < 0 ? Color.Red : Color.Blue;
                        break;
                }

            }
            catch (Exception exception)
            {
                // Formatting errors are logged and swallowed so one bad cell does not break
                // painting of the grid.
                PELBENORHelper.LogException(exception);
            }
        }

        private void btnFilter_CheckedChanged(object sender, EventArgs e)
        {
            // Shows or hides the filter row and stores the choice at once.
            grid.ShowFilteringRow = btnFilter.Checked;

            _settings.AddUpdateSetting("ShowFilters", btnFilter.Checked);
            _settings.Save();
        }

        private void btnFilterImported_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Clearing all descriptors also drops any entry-number filter set by double-click;
                // only the hide-imported filter is re-added when checked.
                grid.FilterDescriptors.Clear();
                if (btnFilterImported.Checked)
                {
                    grid.Columns["V3EntryNumber"].IsVisible = false;
                    grid.FilterDescriptors.Add("V3EntryNumber", FilterOperator.IsEqualTo, 0);
                }
                else
                    grid.Columns["V3EntryNumber"].IsVisible = true;

                _settings.AddUpdateSetting("FilterImported", btnFilterImported.Checked);
                _settings.Save();
            }
            catch (Exception exception)
            {
                PELBENORHelper.LogException(exception);
            }
        }

        private void btnGroupByJournalEntryNo_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Resets grouping first so checking never stacks a second group descriptor; the
                // group is re-added only when checked.
                grid.GroupDescriptors.Clear();
                grid.ShowGroupPanel = false;
                grid.ShowGroupedColumns = false;

                if (btnGroupByJournalEntryNo.Checked)
                {
                    grid.GroupDescriptors.Add("EntryNumberNumeric", ListSortDirection.Descending);
                    grid.ShowGroupPanel = true;
                    grid.ShowGroupedColumns = true;
                }
                _settings.AddUpdateSetting("GroupByBilag", btnGroupByJournalEntryNo.Checked);
                _settings.Save();
            }
            catch (Exception exception)
            {
                PELBENORHelper.LogException(exception);
            }
        }

        /// <summary>
        /// Imports the whole entry that the current row belongs to, not just that row.
        /// </summary>
        private async void btnGetEntryAndSave_Click(object sender, EventArgs e)
        {
            try
            {
                var currentLine = grid.CurrentRow?.DataBoundItem as JournalEntryLine;
                if (currentLine == null)
                {
                    MessageBox.Show(
                        "Ingen bilagslinje er markert. Du må velge en av linjene på bilaget du ønsker å importere",
                        "Velg bilag", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // Lines are matched on JournalEntryNumber from the full list, so lines hidden by a
                // grid filter are still included.
                var entryLines = _journalEntryLines.Where(l => l.JournalEntryNumber == currentLine.JournalEntryNumber);
                await ImportEntry(entryLines.ToList());
            }
            catch (Exception exception)
            {
                // Any failure is shown with the innermost exception's message and also logged.
                MessageBox.Show("Feil oppstod. " + exception.GetBaseException().Message, "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
                PELBENORHelper.LogException(exception);
            }
        }

        /// <summary>
        /// Posts one entry's lines into V3 and reports the outcome. A null or empty list returns
        /// without doing anything.
        /// </summary>
        private async Task ImportEntry(List<JournalEntryLine> entryLines)
        {
            if (entryLines.IsNullOrEmplty())
                return;

            try
            {
                var serie = comboNumberSeries.SelectedItem as V3NumberSeries;
                // The series chosen in the combo is saved as the preferred series before the
                // import runs.
                _journalEntryImporter.V3NumberSerieName = serie.Name;

                // Store selected number series number
                _settings.AddUpdateSetting("NumberSeries", serie.Name);
                _settings.Save();

                _tokenSrc = new CancellationTokenSource();
                lblWaitText.Text = $"Importerer bilagslinjer for bilagsnr {entryLines.First().JournalEntryNumberNumeric}";

                Progress<ImportProgressData> progress = null;
                // The progress overlay appears only for more than 5 lines; smaller entries import
                // without the panel or progress text. Refresh paints the overlay before the await.
                if (entryLines.Count > 5)
                {
                    // A Progress created on the UI thread posts its callbacks back to that thread,
                    // so ReportProgress can update the label directly.
                    progress = new Progress<ImportProgressData>(pData =>
                    {
                        ReportProgress(pData);
                    });

                    pnlLoading.Visible = true;
                    pnlFooter.Visible = false;
                    Refresh();
                }

                var result = await _journalEntryImporter.ImportToV3(entryLines, _session, _tokenSrc.Token, progress);
                // A failed result shows a warning and returns; the finally block still hides the
                // overlay and restores the footer.
                if (!result.IsSuccess)
                {
                    MessageBox.Show(result.Error.GetBaseException().Message, "Advarsel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Converted to int for the entry view filter, while the dialog text shows the raw
                // LastCreatedEntries value.
                var bilagsNr = PELBENORConvert.ToInt(_journalEntryImporter.LastCreatedEntries);
                // Redraws the rows so cell formatting runs again for the lines that were just
                // imported.
                grid.MasterTemplate.Refresh();

                pnlLoading.Visible = false;
                this.Refresh();

                using (var formImportResult = new frmInfoDialog())
                {
                    formImportResult.InfoText = "Bilag importert og bokført med bilagsnr " + _journalEntryImporter.LastCreatedEntries;
                    formImportResult.ShowDialog(this);

                    // The dialog reports whether the user asked to see the new entry; only then is
                    // the V3 view opened.
                    if (formImportResult.ShowJournalEntryResult)
                        OpenTransView(bilagsNr);
                }
            }
            finally
            {
                pnlLoading.Visible = false;
                pnlFooter.Visible = true;
            }
        }

        /// <summary>
        /// Opens the V3 entry view filtered to one entry number, e.g. 1042 gives the filter
        /// "bilagsnr=1042".
        /// </summary>
        void OpenTransView(int bilagsNr)
        {
            try
            {
                // Releases the COM object from the previous opening before replacing it.
                if (_transView != null)
                    Marshal.ReleaseComObject(_transView);

                _transView = COMFactory.CreateObject("uTransViewLib.uTransView");

                _transView.Us = PelbenorContextSingleton.Get().GetV3Context();
                _transView.ModalForm = true;
                _transView.FilterString = string.Format("bilagsnr={0}", bilagsNr);

                // When Activate returns false, the object's m_error text is thrown, or a default
                // message if that text is blank. The catch below shows it to the user.
                if (!_transView.Activate())
                {
                    string sError = _transView.m_error;
                    if (string.IsNullOrWhiteSpace(sError))
                        sError = "Feilmelding ble ikke spesifisert";

                    throw new Exception(sError);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Feil ved åpning av \"Forespørsel på bilag\". " + exception.GetBaseException().Message, "Advarsel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void ReportProgress(ImportProgressData progress)
        {
            // With CurrentTask "Posting lines" and Percent 40 the label reads "Posting lines
            // (40%)".
            lblWaitText.Text = $"{progress.CurrentTask} ({progress.Percent}%)";
        }

        void SetFooterTipText(string tip)
        {
            lblTip.Text = tip;
        }

        /// <summary>
        /// Opens the V3 view for the selected line's posted entry. This needs both a selected row
        /// and a nonzero V3 entry number; otherwise a message explains why it cannot open.
        /// </summary>
        private void btnOpenTransView_Click(object sender, EventArgs e)
        {
            string validationMessage = null;

            var line = grid.CurrentRow?.DataBoundItem as JournalEntryLine;
            if (line == null)
                validationMessage = "Ingen rad valgt i listen";
            else if (line.V3JournalEntryNumber == 0)
                validationMessage = "Markert bilagslinje er ikke importert/bokført i V3";

            if (!string.IsNullOrWhiteSpace(validationMessage))
            {
                MessageBox.Show(validationMessage, "Kan ikke åpne", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            OpenTransView(line.V3JournalEntryNumber);
        }

        /// <summary>
        /// Opens the account mapping dialog modally with the current session. Any error is shown to
        /// the user rather than thrown.
        /// </summary>
        private void btnAccountMapping_Click(object sender, EventArgs e)
        {
            try
            {
                using (var frmMapping = new frmAccountMapping(_session))
                {
                    frmMapping.ShowDialog(this);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.GetBaseException().Message, "Advarsel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
