/*
 * A Windows Forms dialog that loads records from a V3 client through an entity transformer and
 * uploads them to a company on the Pelbenor platform. Each upload result appears as a row in a
 * grid. The constructor checks the transformer and session, then builds the form and grid. When
 * the form is first shown, it finds the target company from the session's company key and, for
 * number-series transformers, fills the number-series choice. Pressing send asks for confirmation
 * and runs SendEntities, which loads the records on a worker task, hands them to EntitySender and
 * collects each reported log element into a list bound to the grid. Progress events update a
 * footer bar, a shared cancellation source lets the cancel button stop a run, and selecting a row
 * after a run shows its validation results.
 */
#nullable disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;
using Pelbenor.Common;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.Settings;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.UI.Properties;
using Pelbenor.Platform.UI.UserControls;

namespace Pelbenor.Platform.UI
{
    public class frmUpload : Form
    {
        /// <summary>
        /// Loads the records from V3 and supplies display names and the key column type; SetupForm
        /// and SetupGrid read it, so it must be assigned before they run.
        /// </summary>
        public IV3EntityTransformer Transformer;

        /// <summary>
        /// Keys of the records to send, passed unchanged to LoadFromV3; when null or empty the
        /// confirmation speaks of sending "alle".
        /// </summary>
        public List<string> Keys;

        public PlatformSession Session;

        /// <summary>
        /// Company whose key matches the session's current key, found in FrmUpload_Shown; it stays
        /// null when that lookup fails or throws, and btnSend_Click refuses to send while it is
        /// null.
        /// </summary>
        private Company _company;

        /// <summary>
        /// Created anew for each run in SendEntities and null before the first run, which is why
        /// btnCancel_Click uses a null-conditional call.
        /// </summary>
        private CancellationTokenSource _cancellationSource;

        /// <summary>
        /// Log elements reported by EntitySender, bound to the grid on the first run; elements are
        /// only added, so the grid keeps rows from earlier runs in the same form.
        /// </summary>
        private BindingList<PlatformAPILogElement> _log;

        private IContainer components;

        private ToolStrip theToolStrip;

        private ToolStripLabel lblNumberSeries;

        private ToolStripComboBox comboNumberSeries;

        private ToolStripButton btnSend;

        private ToolStripButton btnCancel;

        private ToolStripButton btnShowFilters;

        private ToolStripButton btnFilterErrors;

        private ToolStripSeparator toolStripSeparator1;

        private Panel pnlMain;

        private RadGridView grid;

        private Panel pnlFooterInfo;

        private Label txtInfo;

        private PictureBox picFooter;

        private Panel pnlSubViewDetails;

        private RadPageView pageViewFooter;

        private RadPageViewPage pageValidation;

        private RadPageViewPage pageProgress;

        private Label lblProgressInfo;

        private ProgressBar pBarTest;

        private Panel pnlCenterInfo;

        private Label lblWelcome;

        private PictureBox pictureBox1;

        private ToolStripButton btnSettings;

        public frmUpload(IV3EntityTransformer useTransformer, List<string> keyList, PlatformSession session)
        {
            InitializeComponent();
            // Each check throws ArgumentException, so no form is created unless the session holds
            // an access token and a non-blank company key.
            if (useTransformer == null)
            {
                throw new ArgumentException("useTransformer");
            }
            if (session == null)
            {
                throw new ArgumentException("session");
            }
            if (!session.HasAccessToken)
            {
                throw new ArgumentException("Ikke logget inn i webklient. Kontroller innstillinger for pålogging");
            }
            if (string.IsNullOrWhiteSpace(session.CurrentCompanyKey))
            {
                throw new ArgumentException("Webklient er ikke satt. Firmanøkkel / Company key må settes i innstillinger for pålogging");
            }
            Transformer = useTransformer;
            Keys = keyList;
            Session = session;
            // Transformers that report load progress drive the progress bar through this event;
            // with others the bar moves only when the sender reports.
            IProgressReportingEntityTansformer progressReportingEntityTansformer = Transformer as IProgressReportingEntityTansformer;
            if (progressReportingEntityTansformer != null)
            {
                progressReportingEntityTansformer.TransformProgressChanged += ProgressReporter_TransformProgressChanged;
            }
            SetupForm();
            SetupGrid();
            _log = new BindingList<PlatformAPILogElement>();
            Shown += FrmUpload_Shown;
        }

        private void SetupForm()
        {
            base.Text = "Send " + Transformer.EntityDisplayName.ToLower();
            base.Icon = PELBENORHelper.GetPelbenorIcon();
            // Both footer tab headers are collapsed, so the footer changes pages only where code
            // sets SelectedPage.
            pageProgress.Item.Visibility = ElementVisibility.Collapsed;
            pageValidation.Item.Visibility = ElementVisibility.Collapsed;
            // ShowValidationMessages reaches this control as pageValidation.Controls[0], so it
            // must stay the first control on that page.
            ucTransformValidation control = new ucTransformValidation
            {
                Dock = DockStyle.Fill
            };
            pageValidation.Controls.Add(control);
            pageViewFooter.SelectedPage = pageProgress;
            pnlSubViewDetails.Visible = false;
            lblWelcome.Text = "Henter klientinformasjon...";
        }

        private async void FrmUpload_Shown(object sender, EventArgs e)
        {
            try
            {
                // The finally block clears the wait cursor on every path, including the early
                // return for transformers without number series.
                Application.UseWaitCursor = true;
                List<Company> companies = await Session.GetCompanies();
                // Company keys are compared ignoring case, and the first match is used.
                _company = companies.FirstOrDefault((Company c) => c.Key.Equals(Session.CurrentCompanyKey, StringComparison.OrdinalIgnoreCase));
                if (_company == null)
                {
                    throw new Exception("Ingen firma med angitt firmanøkkel ble funnet");
                }
                string text = null;
                // Fewer than 10 keys are listed; for example, keys A, B and C give the key display
                // name followed by "A, B, C". Ten or more give only the count. With no keys the
                // summary stays null and adds nothing to the message.
                if (!PelbenorExtensions.IsNullOrEmplty(Keys))
                {
                    if (Keys?.Count < 10)
                    {
                        text = Transformer.V3KeyDisplayName + " " + string.Join(", ", Keys);
                    }
                    else
                    {
                        text = $"Gjelder {Keys.Count} {Transformer.EntityDisplayName.ToLower()}";
                    }
                }
                text = "Klart for sending av " + Transformer.EntityDisplayName.ToLower() + " fra V3 klient \"" + PELBENORHelper.GetClientName() + "\" til Pelbenor Micro klient \"" + _company.Name + "\". " + text + Environment.NewLine + Environment.NewLine + "Trykk \"" + btnSend.Text + "\" for å starte sending..";
                lblWelcome.Text = text;
                txtInfo.Text = "Klar for sending";
                // Without number series the choice is hidden, and GetSelectedNumberSerie and
                // GetSelectedNumberSerieID then return null and 0.
                if (!(Transformer is IV3NumberSeriesEntityTransformer numberSeriesEntityTransformer))
                {
                    comboNumberSeries.Visible = false;
                    lblNumberSeries.Visible = false;
                    return;
                }
                List<NumberSeries> numberSeries = await Session.GetNumberSeries(numberSeriesEntityTransformer.NumberSeriesType);
                // This ID 0 entry comes first and is selected by default; 0 is also what
                // GetSelectedNumberSerieID returns when the choice is hidden or empty, so all
                // three cases reach SendToPlatform as 0.
                NumberSeries useV3IdEntry = new NumberSeries();
                useV3IdEntry.ID = 0;
                useV3IdEntry.Name = "Bruk id fra V3";
                comboNumberSeries.Items.Add(useV3IdEntry);
                comboNumberSeries.Items.AddRange(numberSeries.ToArray());
                comboNumberSeries.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Feil oppstod. " + ex.GetRootMessage(), "Advarsel", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                Application.UseWaitCursor = false;
            }
        }

        private async void btnSend_Click(object sender, EventArgs e)
        {
            if (_company == null)
            {
                MessageBox.Show("Ingen firma med angitt firmanøkkel ble funnet", "Advarsel", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            string countText = (Keys.IsNullOrEmplty() ? "alle" : Keys.Count.ToString());
            string question = "Ønsker du å starte sending av " + countText + " " + Transformer.EntityDisplayName.ToLower() + " til klient " + _company.Name + " ?";
            // The ID 0 entry is returned here too, so its name appears in the confirmation
            // whenever the choice is visible.
            var selectedNumberSerie = GetSelectedNumberSerie();
            if (selectedNumberSerie != null)
            {
                question += Environment.NewLine + Environment.NewLine + "Valgt nummerserie: " + selectedNumberSerie.Name;
            }

            if (MessageBox.Show(question, "Bekreft sending", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Hides the welcome panel that sits over the grid so the log rows become visible.
                pnlCenterInfo.Visible = false;
                await SendEntities();
            }
        }

        private async Task SendEntities()
        {
            try
            {
                btnCancel.Enabled = true;
                btnSend.Enabled = false;
                // Detached so that rows appended to the log while sending do not call
                // ShowValidationMessages; the finally block attaches it again.
                grid.CurrentRowChanged -= Grid_CurrentRowChanged;
                // A fresh source per run, so a cancel from an earlier run does not carry into this
                // one.
                _cancellationSource = new CancellationTokenSource();
                EntitySender entitySender = new EntitySender();
                entitySender.LogElementAdded += Sender_LogElementAdded;
                InitProgressView();
                lblProgressInfo.Text = "Laster " + Transformer.EntityName.ToLower();
                // LoadFromV3 returns a Task<IList>, so StartNew yields a nested task and Unwrap
                // gives the inner one. Starting on the thread pool keeps the load's synchronous
                // part off the UI thread. Only progress-reporting transformers receive the
                // cancellation token.
                Task<IList> task = ((!(Transformer is IProgressReportingEntityTansformer progressTransformer)) ? Task.Factory.StartNew(()=> Transformer.LoadFromV3(Keys, Session)).Unwrap() : Task.Factory.StartNew(()=> progressTransformer.LoadFromV3(Keys, Session, _cancellationSource.Token)).Unwrap());
                IList entityList = await task;
                // A cancel during loading surfaces here as UserCancelException, and the sender is
                // never called.
                if (_cancellationSource.IsCancellationRequested)
                {
                    throw new UserCancelException();
                }
                int selectedNumberSerieID = GetSelectedNumberSerieID();
                // Bound on the first run only; later runs append to the same bound list.
                if (grid.DataSource == null)
                {
                    grid.DataSource = _log;
                }
                // The sender raises LogElementAdded per element, and Sender_LogElementAdded
                // appends each one to _log.
                await entitySender.SendToPlatform(Session, entityList, Transformer, _cancellationSource.Token, selectedNumberSerieID);
                if (_cancellationSource.IsCancellationRequested)
                {
                    throw new UserCancelException();
                }
                // When any logged element is an error, the result text adds the error count and a
                // hint to use the error filter.
                int errorCount = _log.Count((PlatformAPILogElement l) => l.IsError);
                string resultText = $"Sending av {entityList.Count} {Transformer.EntityDisplayName.ToLower()} fullført";
                if (errorCount > 0)
                {
                    resultText += $". Totalt har {errorCount} feil oppstått ved sending. Du kan filtrere listen for å kun vise sendinger som feilet";
                }
                pnlSubViewDetails.Visible = false;
                txtInfo.Text = resultText;
                MessageBox.Show(resultText, "Ferdig", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (UserCancelException)
            {
                MessageBox.Show("Opplasting ble avbrutt av bruker", "Avbrutt", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Feil oppstod. " + ex.GetRootMessage(), "Advarsel", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Runs after success, cancel or failure. The filter buttons start disabled and are
                // enabled here.
                btnCancel.Enabled = false;
                btnSend.Enabled = true;
                btnFilterErrors.Enabled = true;
                btnShowFilters.Enabled = true;
                pnlSubViewDetails.Visible = false;
                grid.CurrentRowChanged += Grid_CurrentRowChanged;
                // The details panel was just hidden, so ShowValidationMessages switches the footer
                // to the validation page and shows the panel again for the current row.
                if (_log.Any())
                {
                    PlatformAPILogElement platformAPILogElement = grid.CurrentRow?.DataBoundItem as PlatformAPILogElement;
                    if (platformAPILogElement != null)
                    {
                        ShowValidationMessages(platformAPILogElement);
                    }
                }
            }
        }

        private void ShowValidationMessages(PlatformAPILogElement logElement)
        {
            try
            {
                // The page switches only while the panel is hidden; when InitProgressView has
                // shown it, the progress page stays selected.
                if (!pnlSubViewDetails.Visible)
                {
                    pageViewFooter.SelectedPage = pageValidation;
                    pnlSubViewDetails.Visible = true;
                }
                ((ucTransformValidation)pageValidation.Controls[0]).DisplayValidationResults(logElement.CurrentValidationResults);
            }
            catch (Exception ex)
            {
                // Failures are only logged, not shown to the user.
                PELBENORHelper.LogException(new StackFrame(), ex);
            }
        }

        private void InitProgressView()
        {
            pageViewFooter.SelectedPage = pageProgress;
            pBarTest.Value = 0;
            if (!pnlSubViewDetails.Visible)
            {
                pnlSubViewDetails.Visible = true;
            }
        }

        private void Grid_CurrentRowChanged(object sender, CurrentRowChangedEventArgs e)
        {
            if (e.CurrentRow?.DataBoundItem is PlatformAPILogElement logElement)
            {
                ShowValidationMessages(logElement);
            }
        }

        private void ProgressReporter_TransformProgressChanged(object sender, TransformProgressEventArgs e)
        {
            try
            {
                // The event can arrive from the load task off the UI thread, so the update goes
                // through UIUtils.InvokeIfRequired with the bar as target. A Progress outside the
                // bar's default range of 0 to 100 makes the Value setter throw, and the catch logs
                // it.
                UIUtils.InvokeIfRequired(pBarTest, delegate
                {
                    lblProgressInfo.Text = $"{e.CurrentOperation} ({e.Progress} %)";
                    pBarTest.Value = e.Progress;
                });
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
            }
        }

        private void Sender_LogElementAdded(object sender, LogElementsChangedEventArgs e)
        {
            try
            {
                // Appending to the bound list changes the grid, so it goes through the grid's
                // InvokeIfRequired; the label and bar are updated in a separate call.
                UIUtils.InvokeIfRequired(grid, delegate
                {
                    _log.Add(e.NewElement);
                });
                UIUtils.InvokeIfRequired(pBarTest, delegate
                {
                    lblProgressInfo.Text = $"{e.NewElement.Message} ({e.Progress} %)";
                    pBarTest.Value = e.Progress;
                });
            }
            catch (Exception ex)
            {
                // The failure is reported in the footer label, which is also updated through
                // InvokeIfRequired.
                UIUtils.InvokeIfRequired(txtInfo, delegate
                {
                    txtInfo.Text = "Feil ved oppdatering av liste: " + ex.GetRootMessage();
                });
                PELBENORHelper.LogException(new StackFrame(), ex);
            }
        }

        private NumberSeries GetSelectedNumberSerie()
        {
            if (!comboNumberSeries.Visible)
            {
                return null;
            }
            return comboNumberSeries.SelectedItem as NumberSeries;
        }

        /// <summary>
        /// Returns 0 when the choice is hidden, nothing is selected, or the V3 id entry is
        /// selected.
        /// </summary>
        private int GetSelectedNumberSerieID()
        {
            if (!comboNumberSeries.Visible)
            {
                return 0;
            }
            if (!(comboNumberSeries.SelectedItem is NumberSeries numberSeries))
            {
                return 0;
            }
            return numberSeries.ID;
        }

        private void SetupGrid()
        {
            grid.AllowAddNewRow = false;
            grid.AllowDeleteRow = false;
            grid.AllowEditRow = false;
            grid.EnableAlternatingRowColor = true;
            grid.TableElement.AlternatingRowColor = ControlPaint.Light(Color.Gray, 50f);
            grid.EnterKeyMode = RadGridViewEnterKeyMode.EnterMovesToNextCell;
            grid.AllowColumnChooser = false;
            grid.AllowColumnHeaderContextMenu = false;
            grid.AllowCellContextMenu = false;
            grid.ShowGroupPanel = false;
            // Filtering is on, but the filter row stays hidden until the show-filters button is
            // checked; btnFilterErrors adds its descriptor directly.
            grid.EnableFiltering = true;
            grid.ShowFilteringRow = false;
            grid.CellFormatting += Grid_CellFormatting;
            grid.TableElement.Text = null;
            bool isNumericKey;
            // Called with null only to read isNumericKey; the returned key is discarded.
            Transformer.GetV3Key(null, out isNumericKey);
            // Columns name PlatformAPILogElement properties; rows arrive once SendEntities binds
            // _log.
            GridViewDateTimeColumn gridViewDateTimeColumn = new GridViewDateTimeColumn();
            gridViewDateTimeColumn.HeaderText = "Dato";
            gridViewDateTimeColumn.Name = "date";
            gridViewDateTimeColumn.FieldName = "LogTime";
            gridViewDateTimeColumn.Width = 110;
            grid.Columns.Add(gridViewDateTimeColumn);
            GridViewTextBoxColumn gridViewTextBoxColumn = new GridViewTextBoxColumn();
            gridViewTextBoxColumn.HeaderText = Transformer.V3KeyDisplayName;
            gridViewTextBoxColumn.Name = "entitykey";
            // Numeric keys bind LocalID aligned right; other keys bind LocalStringID aligned left.
            gridViewTextBoxColumn.FieldName = isNumericKey ? "LocalID" : "LocalStringID";
            gridViewTextBoxColumn.TextAlignment = ((!isNumericKey) ? ContentAlignment.MiddleLeft : ContentAlignment.MiddleRight);
            gridViewTextBoxColumn.Width = 110;
            grid.Columns.Add(gridViewTextBoxColumn);
            GridViewTextBoxColumn gridViewTextBoxColumn2 = new GridViewTextBoxColumn();
            gridViewTextBoxColumn2.HeaderText = "Web ID";
            gridViewTextBoxColumn2.Name = "WebID";
            gridViewTextBoxColumn2.FieldName = "PlatformID";
            gridViewTextBoxColumn2.Width = 100;
            gridViewTextBoxColumn2.TextAlignment = ContentAlignment.MiddleRight;
            grid.Columns.Add(gridViewTextBoxColumn2);
            GridViewCheckBoxColumn gridViewCheckBoxColumn = new GridViewCheckBoxColumn();
            gridViewCheckBoxColumn.HeaderText = "Feil oppstod";
            gridViewCheckBoxColumn.Name = "IsError";
            gridViewCheckBoxColumn.FieldName = "IsError";
            gridViewCheckBoxColumn.Width = 100;
            grid.Columns.Add(gridViewCheckBoxColumn);
            GridViewTextBoxColumn gridViewTextBoxColumn3 = new GridViewTextBoxColumn();
            gridViewTextBoxColumn3.HeaderText = "Melding";
            gridViewTextBoxColumn3.Name = "message";
            gridViewTextBoxColumn3.FieldName = "Message";
            gridViewTextBoxColumn3.Width = 600;
            grid.Columns.Add(gridViewTextBoxColumn3);
        }

        private void Grid_CellFormatting(object sender, CellFormattingEventArgs e)
        {
            try
            {
                if (e.CellElement == null)
                {
                    return;
                }
                // The grid reuses cell elements as it scrolls, so each cell's image is cleared
                // first; otherwise an icon set for the message column could reappear in other
                // columns.
                e.CellElement.Image = null;
                if (e.Column?.Name == "message" && e.Row != null)
                {
                    if (e.Row.DataBoundItem is PlatformAPILogElement platformAPILogElement)
                    {
                        // Error rows get the warning icon and all other log rows the ok icon.
                        e.CellElement.Image = platformAPILogElement.IsError ? Resources.warning_16 : Resources.ok_16;
                        e.CellElement.ImageAlignment = ContentAlignment.MiddleLeft;
                        e.CellElement.TextImageRelation = TextImageRelation.ImageBeforeText;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only signals the token; SendEntities reacts through the token it passes on and its
            // checks after loading and after sending.
            _cancellationSource?.Cancel();
        }

        private void btnShowFilters_Click(object sender, EventArgs e)
        {
            // With CheckOnClick the button toggles Checked before Click is raised, so the filter
            // row shows exactly while the button is checked.
            grid.ShowFilteringRow = btnShowFilters.Checked;
        }

        private void btnFilterErrors_Click(object sender, EventArgs e)
        {
            try
            {
                // All descriptors are cleared and the IsError filter is added back only when
                // checked, so unchecking shows every row.
                grid.FilterDescriptors.Clear();
                if (btnFilterErrors.Checked)
                {
                    grid.FilterDescriptors.Add("IsError", FilterOperator.IsEqualTo, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Feil oppstod: " + ex.GetRootMessage(), "Feil", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            try
            {
                // The setting name is null when the session has no settings, and it is passed to
                // Load as is.
                string settingName = Session.SessionSettings?.SettingName;
                string currentCompanyKey = Session.CurrentCompanyKey;
                using (frmSettings frmSettings = new frmSettings())
                {
                    frmSettings.Settings = PlatformSettings.Load(settingName);
                    frmSettings.ShowDialog(this);
                }
                // Settings are reloaded after the dialog closes and compared with the key captured
                // before it opened. A different key closes the form, because this form's company
                // was resolved for the old key.
                if (PlatformSettings.Load(settingName).CompanyKey != currentCompanyKey)
                {
                    MessageBox.Show("Du har endret firma. Grensesnittet vil lukkes. Du kan åpne det på nytt for å sende data til det nye firmaet", "Nytt firma", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Feil oppstod: " + ex.GetRootMessage(), "Feil", MessageBoxButtons.OK, MessageBoxIcon.Hand);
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

        /// <summary>
        /// Designer layout. The filter buttons and the cancel button start disabled until
        /// SendEntities enables them, and SetupForm overrides the initial validation page
        /// selection.
        /// </summary>
        protected void InitializeComponent()
        {
            theToolStrip = new ToolStrip();
            btnShowFilters = new ToolStripButton();
            btnFilterErrors = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            lblNumberSeries = new ToolStripLabel();
            comboNumberSeries = new ToolStripComboBox();
            btnSend = new ToolStripButton();
            btnCancel = new ToolStripButton();
            btnSettings = new ToolStripButton();
            pnlMain = new Panel();
            grid = new RadGridView();
            pnlCenterInfo = new Panel();
            lblWelcome = new Label();
            pictureBox1 = new PictureBox();
            pnlSubViewDetails = new Panel();
            pageViewFooter = new RadPageView();
            pageValidation = new RadPageViewPage();
            pageProgress = new RadPageViewPage();
            lblProgressInfo = new Label();
            pBarTest = new ProgressBar();
            pnlFooterInfo = new Panel();
            txtInfo = new Label();
            picFooter = new PictureBox();
            theToolStrip.SuspendLayout();
            pnlMain.SuspendLayout();
            ((ISupportInitialize)grid).BeginInit();
            ((ISupportInitialize)grid.MasterTemplate).BeginInit();
            grid.SuspendLayout();
            pnlCenterInfo.SuspendLayout();
            ((ISupportInitialize)pictureBox1).BeginInit();
            pnlSubViewDetails.SuspendLayout();
            ((ISupportInitialize)pageViewFooter).BeginInit();
            pageViewFooter.SuspendLayout();
            pageProgress.SuspendLayout();
            pnlFooterInfo.SuspendLayout();
            ((ISupportInitialize)picFooter).BeginInit();
            SuspendLayout();
            // 
            // theToolStrip
            // 
            theToolStrip.ImageScalingSize = new Size(24, 24);
            theToolStrip.Items.AddRange(new ToolStripItem[] { btnShowFilters, btnFilterErrors, toolStripSeparator1, lblNumberSeries, comboNumberSeries, btnSend, btnCancel, btnSettings });
            theToolStrip.Location = new Point(0, 0);
            theToolStrip.Name = "theToolStrip";
            theToolStrip.Padding = new Padding(0, 0, 3, 0);
            theToolStrip.Size = new Size(2687, 57);
            theToolStrip.TabIndex = 0;
            theToolStrip.Text = "toolStrip1";
            // 
            // btnShowFilters
            // 
            btnShowFilters.CheckOnClick = true;
            btnShowFilters.Enabled = false;
            btnShowFilters.Image = Resources.filter_16;
            btnShowFilters.ImageTransparentColor = Color.Magenta;
            btnShowFilters.Name = "btnShowFilters";
            btnShowFilters.Size = new Size(103, 52);
            btnShowFilters.Text = "Vis filter";
            btnShowFilters.Click += btnShowFilters_Click;
            // 
            // btnFilterErrors
            // 
            btnFilterErrors.CheckOnClick = true;
            btnFilterErrors.Enabled = false;
            btnFilterErrors.Image = Resources.filter_warn_16;
            btnFilterErrors.ImageTransparentColor = Color.Magenta;
            btnFilterErrors.Name = "btnFilterErrors";
            btnFilterErrors.Size = new Size(229, 52);
            btnFilterErrors.Text = "Vis sendinger som feilet";
            btnFilterErrors.Click += btnFilterErrors_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(6, 57);
            // 
            // lblNumberSeries
            // 
            lblNumberSeries.Name = "lblNumberSeries";
            lblNumberSeries.Size = new Size(118, 52);
            lblNumberSeries.Text = "Nummerserie";
            // 
            // comboNumberSeries
            // 
            comboNumberSeries.DropDownStyle = ComboBoxStyle.DropDownList;
            comboNumberSeries.DropDownWidth = 200;
            comboNumberSeries.Font = new Font("Segoe UI", 9f);
            comboNumberSeries.Name = "comboNumberSeries";
            comboNumberSeries.Size = new Size(298, 57);
            // 
            // btnSend
            // 
            btnSend.Image = Resources.arrow_upload;
            btnSend.ImageTransparentColor = Color.Magenta;
            btnSend.Name = "btnSend";
            btnSend.Size = new Size(109, 52);
            btnSend.Text = "Last opp";
            btnSend.Click += btnSend_Click;
            // 
            // btnCancel
            // 
            btnCancel.Enabled = false;
            btnCancel.Image = Resources.stop_16;
            btnCancel.ImageTransparentColor = Color.Magenta;
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(93, 52);
            btnCancel.Text = "Avbryt";
            btnCancel.Click += btnCancel_Click;
            // 
            // btnSettings
            // 
            btnSettings.Alignment = ToolStripItemAlignment.Right;
            btnSettings.Image = Resources.application_option;
            btnSettings.ImageTransparentColor = Color.Magenta;
            btnSettings.Name = "btnSettings";
            btnSettings.Size = new Size(131, 52);
            btnSettings.Text = "Innstillinger";
            btnSettings.Click += btnSettings_Click;
            // 
            // pnlMain
            // 
            pnlMain.Controls.Add(grid);
            pnlMain.Controls.Add(pnlSubViewDetails);
            pnlMain.Dock = DockStyle.Fill;
            pnlMain.Location = new Point(0, 86);
            pnlMain.Margin = new Padding(4, 5, 4, 5);
            pnlMain.Name = "pnlMain";
            pnlMain.Size = new Size(2687, 1439);
            pnlMain.TabIndex = 3;
            // 
            // grid
            // 
            grid.Controls.Add(pnlCenterInfo);
            grid.Dock = DockStyle.Fill;
            grid.Location = new Point(0, 0);
            grid.Margin = new Padding(4, 5, 4, 5);
            grid.Name = "grid";
            grid.Size = new Size(2687, 1254);
            grid.TabIndex = 3;
            grid.Text = "radGridView1";
            // 
            // pnlCenterInfo
            // 
            pnlCenterInfo.Anchor = AnchorStyles.Top;
            pnlCenterInfo.BackColor = Color.White;
            pnlCenterInfo.Controls.Add(lblWelcome);
            pnlCenterInfo.Controls.Add(pictureBox1);
            pnlCenterInfo.Location = new Point(830, 97);
            pnlCenterInfo.Margin = new Padding(4, 5, 4, 5);
            pnlCenterInfo.Name = "pnlCenterInfo";
            pnlCenterInfo.Size = new Size(1024, 335);
            pnlCenterInfo.TabIndex = 0;
            // 
            // lblWelcome
            // 
            lblWelcome.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblWelcome.AutoEllipsis = true;
            lblWelcome.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblWelcome.Location = new Point(84, 28);
            lblWelcome.Margin = new Padding(4, 0, 4, 0);
            lblWelcome.Name = "lblWelcome";
            lblWelcome.Size = new Size(872, 240);
            lblWelcome.TabIndex = 5;
            lblWelcome.Text = "Informasjon";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Resources.info_32;
            pictureBox1.Location = new Point(26, 26);
            pictureBox1.Margin = new Padding(4, 5, 4, 5);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(50, 66);
            pictureBox1.TabIndex = 1;
            pictureBox1.TabStop = false;
            // 
            // pnlSubViewDetails
            // 
            pnlSubViewDetails.Controls.Add(pageViewFooter);
            pnlSubViewDetails.Dock = DockStyle.Bottom;
            pnlSubViewDetails.Location = new Point(0, 1254);
            pnlSubViewDetails.Margin = new Padding(4, 5, 4, 5);
            pnlSubViewDetails.Name = "pnlSubViewDetails";
            pnlSubViewDetails.Size = new Size(2687, 185);
            pnlSubViewDetails.TabIndex = 8;
            // 
            // pageViewFooter
            // 
            pageViewFooter.Controls.Add(pageValidation);
            pageViewFooter.Controls.Add(pageProgress);
            pageViewFooter.Dock = DockStyle.Fill;
            pageViewFooter.Location = new Point(0, 0);
            pageViewFooter.Margin = new Padding(4, 5, 4, 5);
            pageViewFooter.Name = "pageViewFooter";
            pageViewFooter.SelectedPage = pageValidation;
            pageViewFooter.Size = new Size(2687, 185);
            pageViewFooter.TabIndex = 9;
            pageViewFooter.Text = "radPageView1";
            ((RadPageViewStripElement)pageViewFooter.GetChildAt(0)).StripButtons = ~StripViewButtons.None;
            // 
            // pageValidation
            // 
            pageValidation.Location = new Point(10, 45);
            pageValidation.Margin = new Padding(4, 5, 4, 5);
            pageValidation.Name = "pageValidation";
            pageValidation.Size = new Size(2666, 129);
            pageValidation.Text = "validation";
            // 
            // pageProgress
            // 
            pageProgress.Controls.Add(lblProgressInfo);
            pageProgress.Controls.Add(pBarTest);
            pageProgress.Location = new Point(15, 57);
            pageProgress.Margin = new Padding(4, 5, 4, 5);
            pageProgress.Name = "pageProgress";
            pageProgress.Size = new Size(1760, 111);
            pageProgress.Text = "progress";
            // 
            // lblProgressInfo
            // 
            lblProgressInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblProgressInfo.AutoEllipsis = true;
            lblProgressInfo.Font = new Font("Microsoft Sans Serif", 8.25f);
            lblProgressInfo.Location = new Point(4, 2);
            lblProgressInfo.Margin = new Padding(4, 0, 4, 0);
            lblProgressInfo.Name = "lblProgressInfo";
            lblProgressInfo.Size = new Size(1724, 31);
            lblProgressInfo.TabIndex = 10;
            lblProgressInfo.Text = "Progressinfo";
            // 
            // pBarTest
            // 
            pBarTest.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pBarTest.Location = new Point(9, 35);
            pBarTest.Margin = new Padding(4, 5, 4, 5);
            pBarTest.Name = "pBarTest";
            pBarTest.Size = new Size(1719, 35);
            pBarTest.Style = ProgressBarStyle.Continuous;
            pBarTest.TabIndex = 9;
            // 
            // pnlFooterInfo
            // 
            pnlFooterInfo.Controls.Add(txtInfo);
            pnlFooterInfo.Controls.Add(picFooter);
            pnlFooterInfo.Dock = DockStyle.Bottom;
            pnlFooterInfo.Location = new Point(0, 1016);
            pnlFooterInfo.Margin = new Padding(4, 5, 4, 5);
            pnlFooterInfo.Name = "pnlFooterInfo";
            pnlFooterInfo.Size = new Size(1791, 49);
            pnlFooterInfo.TabIndex = 5;
            // 
            // txtInfo
            // 
            txtInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtInfo.AutoEllipsis = true;
            txtInfo.Location = new Point(33, 14);
            txtInfo.Margin = new Padding(4, 0, 4, 0);
            txtInfo.Name = "txtInfo";
            txtInfo.Size = new Size(1734, 37);
            txtInfo.TabIndex = 3;
            txtInfo.Text = "Informasjon";
            // 
            // picFooter
            // 
            picFooter.Image = Resources.info_16x16;
            picFooter.Location = new Point(8, 12);
            picFooter.Margin = new Padding(4, 5, 4, 5);
            picFooter.Name = "picFooter";
            picFooter.Size = new Size(38, 43);
            picFooter.TabIndex = 2;
            picFooter.TabStop = false;
            // 
            // frmUpload
            // 
            AutoScaleDimensions = new SizeF(9f, 20f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1791, 1065);
            Controls.Add(pnlMain);
            Controls.Add(pnlFooterInfo);
            Controls.Add(theToolStrip);
            Margin = new Padding(4, 5, 4, 5);
            Name = "frmUpload";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Send entitet";
            theToolStrip.ResumeLayout(false);
            theToolStrip.PerformLayout();
            pnlMain.ResumeLayout(false);
            ((ISupportInitialize)grid.MasterTemplate).EndInit();
            ((ISupportInitialize)grid).EndInit();
            grid.ResumeLayout(false);
            pnlCenterInfo.ResumeLayout(false);
            ((ISupportInitialize)pictureBox1).EndInit();
            pnlSubViewDetails.ResumeLayout(false);
            ((ISupportInitialize)pageViewFooter).EndInit();
            pageViewFooter.ResumeLayout(false);
            pageProgress.ResumeLayout(false);
            pnlFooterInfo.ResumeLayout(false);
            ((ISupportInitialize)picFooter).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
