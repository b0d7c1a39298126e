/*
 * A Windows Forms dialog for editing links between a web account number and a local account number
 * in a Telerik grid. On Load, the repository's records are wrapped in a BindingList and bound to
 * the grid. New appends a blank item and opens the editor. Delete only flags the current item, and
 * a grid filter hides flagged rows, so they stay in the list that Save hands to the repository.
 * Save commits any open edit, saves the whole list and reloads it, while a ListChanged handler
 * keeps the empty-grid message in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;
using Pelbenor.Platform.Accounting;
using Pelbenor.SearchHelper.TelerikGrid;

namespace Pelbenor.Platform.UI {
    public class frmAccountMapping : Form {
        private PlatformSession _session;
        /// <summary>
        /// The only source and sink for mapping data on this form: GetAll on load, Save with the
        /// full list.
        /// </summary>
        private AccountMappingRepository _repo;
        /// <summary>
        /// Replaced on every load. The ListChanged handler is moved from the old instance to the
        /// new one.
        /// </summary>
        private BindingList<AccountMapping> _mappingList;

        private System.ComponentModel.IContainer components;
        private ToolStrip toolStripTopMenu;
        private ToolStripButton btnNew;
        private ToolStripButton btnSave;
        private ToolStripButton btnDelete;
        private ToolStripSeparator toolStripSeparator1;
        private SearchHelperRadGrid grid;
        private Panel pnlFooter;
        private Label lblTip;
        private PictureBox picInfo;

        public frmAccountMapping(PlatformSession _session) {
            // InitializeComponent must run first, because SetupGrid configures the grid it
            // creates. Data is not loaded until the Load event.
            InitializeComponent();
            this._session = _session;
            _repo = new AccountMappingRepository();
            SetupGrid();
        }

        private void SetupGrid() {
            // The grid's own add and delete are turned off, so rows change only through the
            // toolbar buttons acting on the bound list.
            grid.AllowAddNewRow = false;
            grid.AllowDeleteRow = false;
            grid.AllowEditRow = true;
            grid.EnableAlternatingRowColor = true;
            grid.TableElement.AlternatingRowColor = ControlPaint.Light(Color.Gray, 50);
            grid.EnterKeyMode = RadGridViewEnterKeyMode.EnterMovesToNextCell;
            grid.AllowColumnChooser = false;
            grid.AllowColumnHeaderContextMenu = false;
            grid.AllowCellContextMenu = false;
            grid.ShowGroupPanel = false;
            grid.EnableFiltering = true;
            grid.ShowFilteringRow = false;


            // PlatformAccountNumber column (editable)
            GridViewTextBoxColumn colPlatformAccount = new GridViewTextBoxColumn();
            colPlatformAccount.HeaderText = "Kontonr web";
            colPlatformAccount.Name = "PlatformAccountNumber";
            colPlatformAccount.FieldName = "PlatformAccountNumber";
            colPlatformAccount.Width = 100;
            grid.Columns.Add(colPlatformAccount);

            // PlatformAccountName column
            GridViewTextBoxColumn colPlatformName = new GridViewTextBoxColumn();
            colPlatformName.HeaderText = "Kontnavn web";
            colPlatformName.Name = "PlatformAccountName";
            colPlatformName.FieldName = "PlatformAccountName";
            colPlatformName.Width = 300;
            grid.Columns.Add(colPlatformName);

            // LocalAccountNumber column (editable)
            GridViewTextBoxColumn colLocalAccount = new GridViewTextBoxColumn();
            colLocalAccount.HeaderText = "Kontonr V3";
            colLocalAccount.Name = "LocalAccountNumber";
            colLocalAccount.FieldName = "LocalAccountNumber";
            colLocalAccount.Width = 100;
            grid.Columns.Add(colLocalAccount);



            // LastEdit column (read-only)
            GridViewDateTimeColumn colLastEdit = new GridViewDateTimeColumn();
            colLastEdit.HeaderText = "Sist endret";
            colLastEdit.Name = "LastEdit";
            colLastEdit.FieldName = "LastEdit";
            colLastEdit.Width = 100;
            colLastEdit.FormatString = "{0:dd.MM.yyyy HH:mm}";
            colLastEdit.ReadOnly = true;
            grid.Columns.Add(colLastEdit);

            // IsMarkedForDelete column (hidden)
            GridViewCheckBoxColumn colMarkedForDelete = new GridViewCheckBoxColumn();
            colMarkedForDelete.Name = "IsMarkedForDelete";
            colMarkedForDelete.FieldName = "IsMarkedForDelete";
            colMarkedForDelete.IsVisible = false;
            grid.Columns.Add(colMarkedForDelete);

            // Rows flagged by Delete drop out of view but remain in _mappingList.
            grid.FilterDescriptors.Add("IsMarkedForDelete", FilterOperator.IsEqualTo, false);

            // Lets LocalAccountNumber cells use a search editor instead of the default text box.
            grid.EditorRequired += new EditorRequiredEventHandler(this.Grid_EditorRequired);
        }

        private void Grid_EditorRequired(object sender, EditorRequiredEventArgs e) {
            GridViewEditManager manager = sender as GridViewEditManager;
            // Any other sender returns, leaving the default editor in place.
            if (manager == null) {
                return;
            }

            // Only this column gets a SearchHelperEditor, set up for an account search by id. All
            // other columns keep the default editor.
            if (manager.GridViewElement.CurrentColumn.Name == "LocalAccountNumber") {
                SearchHelperEditor searchHelperEditor = new SearchHelperEditor();

                searchHelperEditor.SearchTag = "Account";
                searchHelperEditor.SearchIdent = "PlatformAccontMapping";
                searchHelperEditor.DisableSmartSearch = false;
                searchHelperEditor.ButtonTag = "comsearch";
                searchHelperEditor.ButtonImage = null;
                searchHelperEditor.IsIdSearch = true;

                e.Editor = searchHelperEditor;
                return;
            }
        }

        private void SaveChanges() {
            try {
                // Save changes and reload data
                _repo.Save(_mappingList.ToList());
                LoadMappingData();
            } catch (Exception ex) {
                HandleException(ex, "Feil under lagring av kobling-data", true);
            }
        }

        private void frmMapView_Load(object sender, EventArgs e) {
            LoadMappingData();
        }

        private void LoadMappingData() {
            try {
                // Detach from the old list first, so it no longer drives the empty-grid message
                // once it is replaced.
                if (_mappingList != null) {
                    _mappingList.ListChanged -= _mappingList_ListChanged;
                }

                _mappingList = new BindingList<AccountMapping>(_repo.GetAll());
                grid.DataSource = _mappingList;



                // The empty text is set here directly, because the handler is attached only after
                // binding.
                if (!_mappingList.Any()) {
                    grid.TableElement.Text = @"Ingen konto-koblinger..";
                }

                // Subscribed last, so the initial bind does not run the handler.
                _mappingList.ListChanged += _mappingList_ListChanged;
            } catch (Exception ex) {
                HandleException(ex, "Feil under lasting av data", true);
                // After a failed load the toolbar is disabled, so New, Delete and Save cannot act
                // on a list that is missing or stale.
                toolStripTopMenu.Enabled = false;
            }
        }



        /// <summary>
        /// At zero items the grid shows the empty message. Otherwise any leftover message is
        /// cleared, so the first row added with New on an empty list removes "Ingen
        /// konto-koblinger..".
        /// </summary>
        private void _mappingList_ListChanged(object sender, ListChangedEventArgs e) {
            if (_mappingList.Count == 0) {
                grid.TableElement.Text = @"Ingen konto-koblinger..";
                return;
            }

            if (!string.IsNullOrWhiteSpace(grid.TableElement.Text)) {
                grid.TableElement.Text = string.Empty;
                return;
            }
        }

        /// <summary>
        /// A null exception is ignored. Every other exception is logged, and the message box, when
        /// asked for, shows the prefix followed by " ." and the base exception's message.
        /// </summary>
        private void HandleException(Exception ex, string preExceptionInfo = "", bool showMessageBox = false) {
            if (ex == null) {
                return;
            }

            Pelbenor.Common.HelpLib.PELBENORHelper.LogException(ex);

            if (showMessageBox) {
                MessageBox.Show($"{preExceptionInfo} ." + ex.GetBaseException().Message, @"Advarsel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnNew_Click(object sender, EventArgs e) {
            try {
                // Focus and the first editable column are set before the item is added, so
                // BeginEdit opens that cell on the new row.
                grid.Select();
                grid.CurrentColumn = grid.Columns["PlatformAccountNumber"];
                _mappingList.Add(new AccountMapping());
                grid.BeginEdit();
            } catch (Exception ex) {
                // Called without a prefix or message box, so failures here are only logged.
                HandleException(ex);
            }
        }

        private void btnDelete_Click(object sender, EventArgs e) {
            // With no current row, or one not bound to an AccountMapping, nothing happens.
            var currentItem = grid.CurrentRow?.DataBoundItem as AccountMapping;
            if (currentItem == null) {
                return;
            }

            currentItem.IsMarkedForDelete = true; 
            // Refresh re-applies the filter, so the flagged row disappears at once. It is removed
            // in storage only through the next save.
            grid.MasterTemplate.Refresh();
        }

        private void btnSave_Click(object sender, EventArgs e) {
            if (grid.IsInEditMode) {
                // Ends an open edit first, so a value still in the editor is written to the bound
                // item before the list is saved.
                grid.EndEdit();
            }

            SaveChanges();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmAccountMapping));
            this.toolStripTopMenu = new System.Windows.Forms.ToolStrip();
            this.btnNew = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.grid = new Pelbenor.SearchHelper.TelerikGrid.SearchHelperRadGrid();
            this.pnlFooter = new System.Windows.Forms.Panel();
            this.lblTip = new System.Windows.Forms.Label();
            this.picInfo = new System.Windows.Forms.PictureBox();
            this.toolStripTopMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grid.MasterTemplate)).BeginInit();
            this.pnlFooter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStripTopMenu
            // 
            this.toolStripTopMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnNew,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnSave});
            this.toolStripTopMenu.Location = new System.Drawing.Point(0, 0);
            this.toolStripTopMenu.Name = "toolStripTopMenu";
            this.toolStripTopMenu.Size = new System.Drawing.Size(885, 25);
            this.toolStripTopMenu.TabIndex = 9;
            this.toolStripTopMenu.Text = "toolStrip1";
            // 
            // btnNew
            // 
            this.btnNew.Image = Pelbenor.Platform.UI.Properties.Resources.link_add2;
            this.btnNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(42, 22);
            this.btnNew.Text = "&Ny";
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = Pelbenor.Platform.UI.Properties.Resources.link_delete2;
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(50, 22);
            this.btnDelete.Text = "&Slett";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // btnSave
            // 
            this.btnSave.Image = Pelbenor.Platform.UI.Properties.Resources.save;
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(110, 22);
            this.btnSave.Text = "&Lagre endringer";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // grid
            // 
            this.grid.Autofill = false;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EnterKeyMode = Telerik.WinControls.UI.RadGridViewEnterKeyMode.EnterMovesToNextCell;
            this.grid.GridSettingsContext = "Pelbenor.SearchHelper.TelerikGrid.";
            this.grid.Location = new System.Drawing.Point(0, 25);
            // 
            // grid
            // 
            this.grid.MasterTemplate.AddNewRowPosition = Telerik.WinControls.UI.SystemRowPosition.Bottom;
            this.grid.Name = "grid";
            this.grid.NewRowEnterKeyMode = Telerik.WinControls.UI.RadGridViewNewRowEnterKeyMode.EnterMovesToNextCell;
            this.grid.SaveLayoutPerClient = false;
            this.grid.SaveLayoutPerUser = true;
            this.grid.Size = new System.Drawing.Size(885, 421);
            this.grid.TabIndex = 11;
            this.grid.Text = "searchHelperRadGrid1";
            this.grid.PELBENORLayoutName = null;
            this.grid.PELBENORLayoutType = "latList";
            // 
            // pnlFooter
            // 
            this.pnlFooter.BackColor = System.Drawing.Color.White;
            this.pnlFooter.Controls.Add(this.lblTip);
            this.pnlFooter.Controls.Add(this.picInfo);
            this.pnlFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlFooter.Location = new System.Drawing.Point(0, 446);
            this.pnlFooter.Name = "pnlFooter";
            this.pnlFooter.Size = new System.Drawing.Size(885, 36);
            this.pnlFooter.TabIndex = 12;
            // 
            // lblTip
            // 
            this.lblTip.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTip.AutoEllipsis = true;
            this.lblTip.Location = new System.Drawing.Point(28, 11);
            this.lblTip.Name = "lblTip";
            this.lblTip.Size = new System.Drawing.Size(844, 19);
            this.lblTip.TabIndex = 1;
            this.lblTip.Text = "Listen viser koblinger mellom konto på web og konto i V3. Ved import av bilag vil " +
    "føringer på kontoer angitt her blir ført mot konto angitt i \"Kontonr V3\"";
            // 
            // picInfo
            // 
            this.picInfo.Image = Pelbenor.Platform.UI.Properties.Resources.info_16x16;
            this.picInfo.Location = new System.Drawing.Point(7, 9);
            this.picInfo.Name = "picInfo";
            this.picInfo.Size = new System.Drawing.Size(21, 21);
            this.picInfo.TabIndex = 0;
            this.picInfo.TabStop = false;
            // 
            // frmAccountMapping
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(885, 482);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.pnlFooter);
            this.Controls.Add(this.toolStripTopMenu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmAccountMapping";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Konto kobling";
            this.Load += new System.EventHandler(this.frmMapView_Load);
            this.toolStripTopMenu.ResumeLayout(false);
            this.toolStripTopMenu.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid.MasterTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.pnlFooter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picInfo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
