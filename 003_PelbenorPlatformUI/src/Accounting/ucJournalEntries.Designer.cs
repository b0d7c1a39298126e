namespace Pelbenor.Platform.UI.Accounting
{
    partial class ucJournalEntries
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.topMenu = new System.Windows.Forms.ToolStrip();
            this.btnFilter = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.btnFilterImported = new System.Windows.Forms.ToolStripButton();
            this.btnGroupByJournalEntryNo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAccountMapping = new System.Windows.Forms.ToolStripButton();
            this.btnGetEntryAndSave = new System.Windows.Forms.ToolStripButton();
            this.btnOpenTransView = new System.Windows.Forms.ToolStripButton();
            this.comboNumberSeries = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.grid = new Telerik.WinControls.UI.RadGridView();
            this.pnlLoading = new System.Windows.Forms.Panel();
            this.lblWaitText = new System.Windows.Forms.Label();
            this.picWait = new System.Windows.Forms.PictureBox();
            this.pnlFooter = new System.Windows.Forms.Panel();
            this.lblTip = new System.Windows.Forms.Label();
            this.picInfo = new System.Windows.Forms.PictureBox();
            this.topMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grid.MasterTemplate)).BeginInit();
            this.grid.SuspendLayout();
            this.pnlLoading.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picWait)).BeginInit();
            this.pnlFooter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // topMenu
            // 
            this.topMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnFilter,
            this.toolStripLabel2,
            this.btnFilterImported,
            this.btnGroupByJournalEntryNo,
            this.toolStripSeparator3,
            this.btnAccountMapping,
            this.btnGetEntryAndSave,
            this.btnOpenTransView,
            this.comboNumberSeries,
            this.toolStripLabel1});
            this.topMenu.Location = new System.Drawing.Point(0, 0);
            this.topMenu.Name = "topMenu";
            this.topMenu.Size = new System.Drawing.Size(1023, 25);
            this.topMenu.TabIndex = 0;
            this.topMenu.Text = "toolStrip1";
            // 
            // btnFilter
            // 
            this.btnFilter.CheckOnClick = true;
            this.btnFilter.Image = global::Pelbenor.Platform.UI.Properties.Resources.filter_16;
            this.btnFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFilter.Name = "btnFilter";
            this.btnFilter.Size = new System.Drawing.Size(69, 22);
            this.btnFilter.Text = "Vis filter";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(0, 22);
            // 
            // btnFilterImported
            // 
            this.btnFilterImported.CheckOnClick = true;
            this.btnFilterImported.Image = global::Pelbenor.Platform.UI.Properties.Resources.filter_ok_16;
            this.btnFilterImported.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFilterImported.Name = "btnFilterImported";
            this.btnFilterImported.Size = new System.Drawing.Size(140, 22);
            this.btnFilterImported.Text = "Skjul importerte linjer";
            // 
            // btnGroupByJournalEntryNo
            // 
            this.btnGroupByJournalEntryNo.CheckOnClick = true;
            this.btnGroupByJournalEntryNo.Image = global::Pelbenor.Platform.UI.Properties.Resources.relations;
            this.btnGroupByJournalEntryNo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGroupByJournalEntryNo.Name = "btnGroupByJournalEntryNo";
            this.btnGroupByJournalEntryNo.Size = new System.Drawing.Size(131, 22);
            this.btnGroupByJournalEntryNo.Text = "Grupper på bilagsnr";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // btnAccountMapping
            // 
            this.btnAccountMapping.Image = global::Pelbenor.Platform.UI.Properties.Resources.book_import;
            this.btnAccountMapping.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAccountMapping.Name = "btnAccountMapping";
            this.btnAccountMapping.Size = new System.Drawing.Size(101, 22);
            this.btnAccountMapping.Text = "Koble kontoer";
            this.btnAccountMapping.ToolTipText = "Åpne bilag i forespørsel på bilag";
            this.btnAccountMapping.Click += new System.EventHandler(this.btnAccountMapping_Click);
            // 
            // btnGetEntryAndSave
            // 
            this.btnGetEntryAndSave.Image = global::Pelbenor.Platform.UI.Properties.Resources.report_open_import;
            this.btnGetEntryAndSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGetEntryAndSave.Name = "btnGetEntryAndSave";
            this.btnGetEntryAndSave.Size = new System.Drawing.Size(108, 22);
            this.btnGetEntryAndSave.Text = "Hent og bokfør";
            this.btnGetEntryAndSave.Click += new System.EventHandler(this.btnGetEntryAndSave_Click);
            // 
            // btnOpenTransView
            // 
            this.btnOpenTransView.Image = global::Pelbenor.Platform.UI.Properties.Resources.report_open;
            this.btnOpenTransView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOpenTransView.Name = "btnOpenTransView";
            this.btnOpenTransView.Size = new System.Drawing.Size(87, 22);
            this.btnOpenTransView.Text = "Vis V3 bilag";
            this.btnOpenTransView.ToolTipText = "Åpne bilag i forespørsel på bilag";
            this.btnOpenTransView.Click += new System.EventHandler(this.btnOpenTransView_Click);
            // 
            // comboNumberSeries
            // 
            this.comboNumberSeries.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.comboNumberSeries.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboNumberSeries.Name = "comboNumberSeries";
            this.comboNumberSeries.Size = new System.Drawing.Size(200, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(79, 22);
            this.toolStripLabel1.Text = "Nummerserie";
            // 
            // grid
            // 
            this.grid.Controls.Add(this.pnlLoading);
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(0, 25);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(1023, 295);
            this.grid.TabIndex = 1;
            this.grid.Text = "radGridView1";
            // 
            // pnlLoading
            // 
            this.pnlLoading.BackColor = System.Drawing.Color.White;
            this.pnlLoading.Controls.Add(this.lblWaitText);
            this.pnlLoading.Controls.Add(this.picWait);
            this.pnlLoading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLoading.Location = new System.Drawing.Point(0, 0);
            this.pnlLoading.Name = "pnlLoading";
            this.pnlLoading.Size = new System.Drawing.Size(1023, 295);
            this.pnlLoading.TabIndex = 0;
            // 
            // lblWaitText
            // 
            this.lblWaitText.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblWaitText.AutoEllipsis = true;
            this.lblWaitText.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWaitText.Location = new System.Drawing.Point(202, 89);
            this.lblWaitText.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblWaitText.Name = "lblWaitText";
            this.lblWaitText.Size = new System.Drawing.Size(612, 64);
            this.lblWaitText.TabIndex = 2;
            this.lblWaitText.Text = "Laster..";
            this.lblWaitText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // picWait
            // 
            this.picWait.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.picWait.Image = global::Pelbenor.Platform.UI.Properties.Resources.GIF_Busy;
            this.picWait.Location = new System.Drawing.Point(490, 63);
            this.picWait.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.picWait.Name = "picWait";
            this.picWait.Size = new System.Drawing.Size(56, 34);
            this.picWait.TabIndex = 3;
            this.picWait.TabStop = false;
            // 
            // pnlFooter
            // 
            this.pnlFooter.BackColor = System.Drawing.Color.White;
            this.pnlFooter.Controls.Add(this.lblTip);
            this.pnlFooter.Controls.Add(this.picInfo);
            this.pnlFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlFooter.Location = new System.Drawing.Point(0, 320);
            this.pnlFooter.Name = "pnlFooter";
            this.pnlFooter.Size = new System.Drawing.Size(1023, 36);
            this.pnlFooter.TabIndex = 2;
            // 
            // lblTip
            // 
            this.lblTip.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTip.AutoEllipsis = true;
            this.lblTip.Location = new System.Drawing.Point(28, 11);
            this.lblTip.Name = "lblTip";
            this.lblTip.Size = new System.Drawing.Size(982, 19);
            this.lblTip.TabIndex = 1;
            this.lblTip.Text = "Du kan dobbelklikke i listen for å filtrere på bilagsnummer";
            // 
            // picInfo
            // 
            this.picInfo.Image = global::Pelbenor.Platform.UI.Properties.Resources.info_16x16;
            this.picInfo.Location = new System.Drawing.Point(7, 9);
            this.picInfo.Name = "picInfo";
            this.picInfo.Size = new System.Drawing.Size(21, 21);
            this.picInfo.TabIndex = 0;
            this.picInfo.TabStop = false;
            // 
            // ucJournalEntries
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grid);
            this.Controls.Add(this.pnlFooter);
            this.Controls.Add(this.topMenu);
            this.Name = "ucJournalEntries";
            this.Size = new System.Drawing.Size(1023, 356);
            this.topMenu.ResumeLayout(false);
            this.topMenu.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid.MasterTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.grid.ResumeLayout(false);
            this.pnlLoading.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picWait)).EndInit();
            this.pnlFooter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picInfo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip topMenu;
        private Telerik.WinControls.UI.RadGridView grid;
        private System.Windows.Forms.ToolStripButton btnFilter;
        private System.Windows.Forms.ToolStripButton btnOpenTransView;
        private System.Windows.Forms.ToolStripButton btnGetEntryAndSave;
        private System.Windows.Forms.Panel pnlLoading;
        private System.Windows.Forms.Label lblWaitText;
        private System.Windows.Forms.PictureBox picWait;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox comboNumberSeries;
        private System.Windows.Forms.Panel pnlFooter;
        private System.Windows.Forms.Label lblTip;
        private System.Windows.Forms.PictureBox picInfo;
        private System.Windows.Forms.ToolStripButton btnFilterImported;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripButton btnAccountMapping;
        private System.Windows.Forms.ToolStripButton btnGroupByJournalEntryNo;
    }
}
