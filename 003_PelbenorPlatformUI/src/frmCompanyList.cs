/*
 * A company picker that runs either as a standalone dialog or as a page in a wizard. Used alone,
 * the caller fills CompanyList before the form is shown, and a double-click or the Select button
 * sets DialogResult to OK. In wizard mode the Shown handler reuses the cached company list, or
 * shows a busy panel and starts a timer that fetches the companies from the session, stores them
 * back and binds the grid. A choice in wizard mode passes through CheckUpdateLinkedClientCompany,
 * which compares it with the web company key held by the context singleton and may ask before
 * changing that link. ValidateMoveNext then writes the confirmed company into the session and the
 * wizard selections.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.UI.Properties;
using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.UI
{
    /// <summary>
    /// Acts as both the page shell (IPage) and its visible content (IPageContent), so GetContent
    /// returns the form itself.
    /// </summary>
    public class frmCompanyList : Form, IPageContent, IPage
    {
        private IFlowControl _flowCtrl;
        private IWizardSelections _wizardSelections;

        private IContainer components;
        private RadGridView grid;
        private Panel pnlFooter;
        private Button btnClose;
        private Button btnSelect;
        private Timer tmrDelayedLoad;
        private Panel pnlCenterInfo;
        private Label lblWelcome;
        private PictureBox pictureBox1;

        public int Index { get; set; }
        public string Description { get { return "Velg firma"; } }

        public List<Company> CompanyList { get; set; }
        public Pelbenor.Platform.Models.Company SelectedCompany { get; private set; }
        
        /// <summary>
        /// Wizard mode means selections were passed in. It turns off double-click confirmation and
        /// turns on the linked-company check.
        /// </summary>
        bool _isInWizardMode => _wizardSelections != null;

        /// <summary>
        /// Chains to the parameterless constructor, so the grid and its columns exist before the
        /// selections are stored.
        /// </summary>
        public frmCompanyList(WizardSelections wizardSelections): this()
        {
            _wizardSelections = wizardSelections;
        }

        public frmCompanyList()
        {
            InitializeComponent();
            this.Icon = PELBENORHelper.GetIconFromID("voucher", new Size(16, 16));
            SetupGrid();
            // Centers the busy panel horizontally inside the grid, using the designer width of the
            // form.
            this.pnlCenterInfo.Left = this.Width/2 - this.pnlCenterInfo.Width/2;
        }

        public void SetFooterVisability(bool visible)
        {
            pnlFooter.Visible = visible;
        }
        private void SetupGrid()
        {
            grid.AllowAddNewRow = false;
            grid.AllowDeleteRow = false;
            grid.AllowColumnChooser = true;
            grid.AllowEditRow = false;
            grid.AllowCellContextMenu = false;

            grid.EnableAlternatingRowColor = true;
            grid.TableElement.AlternatingRowColor = ControlPaint.Light(Color.Gray, 50);
            grid.EnableFiltering = true;
            grid.EnterKeyMode = RadGridViewEnterKeyMode.EnterMovesToNextCell;
            grid.AllowColumnChooser = false;
            grid.AllowColumnHeaderContextMenu = false;
            grid.AllowCellContextMenu = false;
            grid.EnableGrouping = false;
            grid.EnableSorting = true;
            // Starts with no empty-grid text, so no message shows until SetGridDataSource or the
            // load error handler sets one.
            grid.TableElement.Text = string.Empty;

            var colCName = new GridViewTextBoxColumn();
            colCName.Name = "name";
            colCName.FieldName = "Name";
            colCName.HeaderText = "Navn";
            colCName.Width = 200;
            grid.Columns.Add(colCName);

            var colCOrgNo = new GridViewTextBoxColumn();
            colCOrgNo.Name = "orgno";
            colCOrgNo.FieldName = "OrganizationNumber";
            colCOrgNo.HeaderText = "Org. nummer";
            colCOrgNo.Width = 200;
            grid.Columns.Add(colCOrgNo);

            var colCKey = new GridViewTextBoxColumn();
            colCKey.Name = "key";
            colCKey.FieldName = "Key";
            colCKey.HeaderText = "Company key";
            colCKey.Width = 250;
            grid.Columns.Add(colCKey);

            var colIsTestClient = new GridViewCheckBoxColumn();
            colIsTestClient.Name = "istest";
            colIsTestClient.FieldName = "IsTest";
            colIsTestClient.HeaderText = "Testklient";
            colIsTestClient.Width = 80;
            // Bound but hidden. Because the column chooser is off, users cannot show it.
            colIsTestClient.IsVisible = false;
            grid.Columns.Add(colIsTestClient);
        }

        private void frmClientList_Shown(object sender, EventArgs e)
        {
            // Without cached companies the method returns before binding, leaving the timer to
            // load and bind later. In standalone mode whatever CompanyList the caller set is bound
            // directly.
            if (_wizardSelections != null)
            {
                if (_wizardSelections.AvaliableCompanies is null)
                {
                    pnlCenterInfo.Visible = true;
                    tmrDelayedLoad.Enabled = true;
                    return;
                }
                else
                    CompanyList = _wizardSelections.AvaliableCompanies;
            }
            
            SetGridDataSource();
        }

        private void SetGridDataSource()
        {
            try
            {
                // Paired with ResumeDrawing in finally, so the grid draws again even if binding
                // throws.
                grid.SuspendDrawing();
                grid.DataSource = CompanyList;
                // A null or empty list shows its message in the grid's empty area instead of rows.
                if (CompanyList.IsNullOrEmplty())
                {
                    grid.TableElement.Text = "Ingen selskap funnet. Kontroller brukerens tilganger i Alridor";
                }
                else if (_wizardSelections?.SelectedCompany != null)
                {
                    // When the user comes back to this page, this restores the earlier choice by
                    // matching Key. The first matching row becomes current.
                    foreach (GridViewRowInfo row in grid.Rows)
                    {
                        if (row.DataBoundItem is Company company && company.Key == _wizardSelections.SelectedCompany.Key)
                        {
                            grid.CurrentRow = row;
                            break;
                        }                          
                    }
                }
                pnlCenterInfo.Visible = false;
            }
            finally
            {
                grid.ResumeDrawing();
            }

        }

        private void grid_CellDoubleClick(object sender, GridViewCellEventArgs e)
        {
            // In wizard mode a double-click does nothing. The wizard moves on only through
            // ValidateMoveNext.
            if (_isInWizardMode)
                return;

            Company co = GetSelectedCompany();
            if (co != null)
            {
                SelectedCompany = CheckUpdateLinkedClientCompany(co);              
            }
            if (SelectedCompany != null)
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        private Company GetSelectedCompany()
        {
            try
            {
                // An empty selection makes First throw, and that exception, like any other here,
                // is swallowed so the method returns null.
                var gridRow = grid.SelectedRows?.First();
                return gridRow.DataBoundItem as Company;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Null input shows an error and returns null. Standalone mode returns the company
        /// unchanged. In wizard mode with no stored key, the new key is stored. With the same key,
        /// the company is returned and nothing is written. With a different key, the user is asked:
        /// Yes stores the new key, No keeps the linked company, and Cancel returns null. Callers
        /// treat null as staying on the page.
        /// </summary>
        private Company CheckUpdateLinkedClientCompany(Company useCompany)
        {
            try
            {
                if (useCompany == null)
                    throw new ArgumentException("Ingen firma/selskap angitt");

                if (!_isInWizardMode)
                    return useCompany;

                // Cleared in finally on every path, including the early standalone return and
                // exceptions.
                Application.UseWaitCursor = true;
                Company linkedCompany = GetLinkedClientCompany();

                if (linkedCompany == null)
                {
                    PelbenorContextSingleton.Get().SetWebCompanyKey(useCompany.Key);                
                }
                else if (useCompany.Key != linkedCompany.Key)
                {
                    // Falls back to showing the key when the linked company has no name, as with
                    // the key-only placeholder from GetLinkedClientCompany.
                    string androidCompanyName = string.IsNullOrWhiteSpace(linkedCompany.Name) ? "firma med selskapsnøkkel " + linkedCompany.Key : linkedCompany.Name;
                    var dialogResult = MessageBox.Show("V3 klienten er allerede koblet mot " + androidCompanyName + ". Er du sikker på at du ønsker du å endre denne koblingen til å gå mot " + useCompany.Name + " med selskapsnøkkel " + useCompany.Key + " ?", "Endre selskap", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                    if (dialogResult == DialogResult.No)
                    {
                        // A linked company with ID 0, such as the key-only placeholder that sets
                        // no ID, cannot be used as a selection, so null is returned.
                        return linkedCompany.ID == 0 ? null : linkedCompany;
                    }

                    else if (dialogResult == DialogResult.Cancel)
                        return null;

                    else if (dialogResult == DialogResult.Yes)
                    {
                        PelbenorContextSingleton.Get().SetWebCompanyKey(useCompany.Key);
                        return useCompany;
                    }
                }

                // Reached when the keys match, or when a new key has just been stored because none
                // was linked.
                return useCompany;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetRootMessage(), "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            finally
            {
                Application.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Looks up the stored key in CompanyList. A key that is set but not found there still
        /// yields a Company carrying only that key, so the caller notices an existing link. An
        /// empty or whitespace key returns null.
        /// </summary>
        private Company GetLinkedClientCompany()
        {
            Company linkedCompany = null;
            string linkedKey = PelbenorContextSingleton.Get().GetWebCompanyKey();

            if (!string.IsNullOrWhiteSpace(linkedKey))
            {
                linkedCompany = CompanyList?.FirstOrDefault(c => c.Key == linkedKey);
            }

            if (linkedCompany == null && !string.IsNullOrWhiteSpace(linkedKey))
            {
                linkedCompany = new Company() { Key = linkedKey };
            }

            return linkedCompany;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it.
            this.DialogResult = DialogResult.Cancel;
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            Company co = GetSelectedCompany();

            if (co != null)
            {
                SelectedCompany = CheckUpdateLinkedClientCompany(co);

                if (SelectedCompany != null)
                {
                    this.DialogResult = DialogResult.OK;
                }
            }
            else
            {
                MessageBox.Show("Ingen firma valgt i listen", "Informasjon", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }

        #region IPage imp 

        public void AttachFlowControl(IFlowControl flowControl)
        {
            _flowCtrl = flowControl;
        }

        public IPageContent GetContent()
        {
            return this;
        }

        /// <summary>
        /// The wizard's Next check needs a selected row, a passed link check and, in wizard mode, a
        /// session. Only after all three does it write the key into the session and the selections.
        /// </summary>
        public bool ValidateMoveNext()
        {
            Company co = GetSelectedCompany();
            if (co == null)
            {
                MessageBox.Show("Inge firma valgt. Marker firma i listen for å gå videre", "Ingen firma valgt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            co = CheckUpdateLinkedClientCompany(co);
            if (co == null)
                return false;

            if (_wizardSelections != null)
            {
                if (_wizardSelections.Session == null)
                {
                    MessageBox.Show("Sesjon for pålogging mot webklient mangler", "Sesjon mangler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                _wizardSelections.Session.CurrentCompanyKey = co.Key;
                _wizardSelections.SelectedCompany = co;
            }

            return true;
        }


        public bool ValidateMovePrevious()
        {
            return true; // No more previous steps in wizard from here
        }

        public bool ValidateClose()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// The timer works as a one-shot: it is disabled first so it does not tick again during the
        /// await. The 300 ms interval lets the form paint its busy panel first. The continuation
        /// resumes on the UI thread, where the grid is updated.
        /// </summary>
        private async void tmrDelayedLoad_Tick(object sender, EventArgs e)
        {
            tmrDelayedLoad.Enabled = false;
            try
            {
                // A null Session raises an exception here, which the catch below reports in the
                // grid.
                var companies = await _wizardSelections.Session.GetCompanies();
                
                CompanyList = companies;
                if (_wizardSelections != null)
                    _wizardSelections.AvaliableCompanies = companies;

                SetGridDataSource();
            }
            catch (Exception ex)
            {
                // On failure the busy panel is hidden and the error shows as the grid's empty
                // text, with CompanyList left unchanged.
                PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), ex);
                pnlCenterInfo.Visible = false;
                grid.TableElement.Text = "Feil oppstod. " + ex.GetRootMessage();
            }

        }

        /// <summary>
        /// components owns the load timer, so disposing it also stops and releases the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The busy panel is a child of the grid and starts hidden. The timer is
        /// registered with components, and the Shown and click handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            grid = new RadGridView();
            pnlCenterInfo = new Panel();
            lblWelcome = new Label();
            pictureBox1 = new PictureBox();
            pnlFooter = new Panel();
            btnSelect = new Button();
            btnClose = new Button();
            tmrDelayedLoad = new Timer(components);
            ((ISupportInitialize)grid).BeginInit();
            ((ISupportInitialize)grid.MasterTemplate).BeginInit();
            grid.SuspendLayout();
            pnlCenterInfo.SuspendLayout();
            ((ISupportInitialize)pictureBox1).BeginInit();
            pnlFooter.SuspendLayout();
            SuspendLayout();
            // 
            // grid
            // 
            grid.Controls.Add(pnlCenterInfo);
            grid.Dock = DockStyle.Fill;
            grid.Location = new Point(0, 0);
            grid.Name = "grid";
            grid.Size = new Size(746, 461);
            grid.TabIndex = 0;
            grid.Text = "radGridView1";
            grid.CellDoubleClick += grid_CellDoubleClick;
            // 
            // pnlCenterInfo
            // 
            pnlCenterInfo.Anchor = AnchorStyles.Top;
            pnlCenterInfo.BackColor = Color.White;
            pnlCenterInfo.Controls.Add(lblWelcome);
            pnlCenterInfo.Controls.Add(pictureBox1);
            pnlCenterInfo.Location = new Point(143, 94);
            pnlCenterInfo.Name = "pnlCenterInfo";
            pnlCenterInfo.Size = new Size(438, 107);
            pnlCenterInfo.TabIndex = 1;
            pnlCenterInfo.Visible = false;
            // 
            // lblWelcome
            // 
            lblWelcome.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblWelcome.AutoEllipsis = true;
            lblWelcome.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblWelcome.Location = new Point(80, 21);
            lblWelcome.Name = "lblWelcome";
            lblWelcome.Size = new Size(333, 72);
            lblWelcome.TabIndex = 5;
            lblWelcome.Text = "Henter liste over tilgjengelige selskap.. ";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Resources.GIF_Busy;
            pictureBox1.Location = new Point(48, 20);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(33, 43);
            pictureBox1.TabIndex = 1;
            pictureBox1.TabStop = false;
            // 
            // pnlFooter
            // 
            pnlFooter.Controls.Add(btnSelect);
            pnlFooter.Controls.Add(btnClose);
            pnlFooter.Dock = DockStyle.Bottom;
            pnlFooter.Location = new Point(0, 412);
            pnlFooter.Name = "pnlFooter";
            pnlFooter.Size = new Size(746, 49);
            pnlFooter.TabIndex = 1;
            // 
            // btnSelect
            // 
            btnSelect.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnSelect.Location = new Point(578, 14);
            btnSelect.Name = "btnSelect";
            btnSelect.Size = new Size(75, 23);
            btnSelect.TabIndex = 1;
            btnSelect.Text = "&Velg";
            btnSelect.UseVisualStyleBackColor = true;
            btnSelect.Click += btnSelect_Click;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.Location = new Point(659, 14);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(75, 23);
            btnClose.TabIndex = 0;
            btnClose.Text = "&Avbryt";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            // 
            // tmrDelayedLoad
            // 
            tmrDelayedLoad.Interval = 300;
            tmrDelayedLoad.Tick += tmrDelayedLoad_Tick;
            // 
            // frmCompanyList
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(746, 461);
            Controls.Add(pnlFooter);
            Controls.Add(grid);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmCompanyList";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Velg selskap";
            Shown += frmClientList_Shown;
            ((ISupportInitialize)grid.MasterTemplate).EndInit();
            ((ISupportInitialize)grid).EndInit();
            grid.ResumeLayout(false);
            pnlCenterInfo.ResumeLayout(false);
            ((ISupportInitialize)pictureBox1).EndInit();
            pnlFooter.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// The explicit interface members forward to the Form's own size, so the wizard host can
        /// resize the page.
        /// </summary>
        int IPageContent.Width
        {
            get
            {
                return this.Width;
            }

            set
            {
                this.Width = value;
            }
        }

        int IPageContent.Height
        {
            get
            {
                return this.Height;
            }

            set
            {
                this.Height = value;
            }
        }

        void IPageContent.Close()
        {
            this.Close();
        }

        /// <summary>
        /// Returns the Form's Name, which is set to "frmCompanyList" during initialization.
        /// </summary>
        string IPage.Name
        {
            get
            {
                return this.Name;
            }
        }

        void IPage.Hide()
        {
            this.Hide();
        }

        void IPage.Close()
        {
            this.Close();
        }
    }

}
