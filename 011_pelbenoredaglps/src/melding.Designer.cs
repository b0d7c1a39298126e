namespace pelbenor.edag.lps
{
    partial class melding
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
            this.dgw = new System.Windows.Forms.DataGridView();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.filToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuReadFromFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuSaveChanges = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClose = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSaveToDisk = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuShow = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.stLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.btnLagre = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgw)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgw
            // 
            this.dgw.AllowUserToAddRows = false;
            this.dgw.AllowUserToDeleteRows = false;
            this.dgw.AllowUserToResizeRows = false;
            this.dgw.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgw.BackgroundColor = System.Drawing.SystemColors.ButtonFace;
            this.dgw.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgw.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgw.Location = new System.Drawing.Point(0, 27);
            this.dgw.Name = "dgw";
            this.dgw.RowHeadersVisible = false;
            this.dgw.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgw.Size = new System.Drawing.Size(684, 243);
            this.dgw.TabIndex = 0;
            this.dgw.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.CellEditStart);
            this.dgw.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.CellContentClicked);
            this.dgw.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.CellEndEdit);
            this.dgw.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgw_CellValueChanged);
            this.dgw.CurrentCellDirtyStateChanged += new System.EventHandler(this.dgw_CurrentCellDirty);
            this.dgw.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.OnBindComplete);
            this.dgw.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgw_EditControlShowing);
            this.dgw.SelectionChanged += new System.EventHandler(this.listSelChange);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.filToolStripMenuItem,
            this.editToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(684, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // filToolStripMenuItem
            // 
            this.filToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuReadFromFile,
            this.toolStripSeparator1,
            this.mnuSaveChanges,
            this.mnuClose});
            this.filToolStripMenuItem.Name = "filToolStripMenuItem";
            this.filToolStripMenuItem.Size = new System.Drawing.Size(31, 20);
            this.filToolStripMenuItem.Text = "&Fil";
            // 
            // mnuReadFromFile
            // 
            this.mnuReadFromFile.Name = "mnuReadFromFile";
            this.mnuReadFromFile.Size = new System.Drawing.Size(122, 22);
            this.mnuReadFromFile.Text = "Les fra fil";
            this.mnuReadFromFile.Visible = false;
            this.mnuReadFromFile.Click += new System.EventHandler(this.lesInnFraFilToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(119, 6);
            // 
            // mnuSaveChanges
            // 
            this.mnuSaveChanges.Name = "mnuSaveChanges";
            this.mnuSaveChanges.ShortcutKeys = System.Windows.Forms.Keys.F7;
            this.mnuSaveChanges.Size = new System.Drawing.Size(122, 22);
            this.mnuSaveChanges.Text = "Lagre";
            this.mnuSaveChanges.Click += new System.EventHandler(this.SaveChanges);
            // 
            // mnuClose
            // 
            this.mnuClose.Name = "mnuClose";
            this.mnuClose.Size = new System.Drawing.Size(122, 22);
            this.mnuClose.Text = "L&ukk";
            this.mnuClose.Click += new System.EventHandler(this.lukkToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSaveToDisk,
            this.mnuShow});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(42, 20);
            this.editToolStripMenuItem.Text = "&Valg";
            // 
            // mnuSaveToDisk
            // 
            this.mnuSaveToDisk.Enabled = false;
            this.mnuSaveToDisk.Name = "mnuSaveToDisk";
            this.mnuSaveToDisk.Size = new System.Drawing.Size(236, 22);
            this.mnuSaveToDisk.Text = "&Lagre innsendt melding til disk";
            this.mnuSaveToDisk.Click += new System.EventHandler(this.mnuSaveToDisk_Click);
            // 
            // mnuShow
            // 
            this.mnuShow.Name = "mnuShow";
            this.mnuShow.Size = new System.Drawing.Size(236, 22);
            this.mnuShow.Text = "V&is A-melding";
            this.mnuShow.Click += new System.EventHandler(this.mnuShow_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 300);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(684, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // stLabel
            // 
            this.stLabel.Name = "stLabel";
            this.stLabel.Size = new System.Drawing.Size(44, 17);
            this.stLabel.Text = "stLabel";
            // 
            // btnLagre
            // 
            this.btnLagre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnLagre.Location = new System.Drawing.Point(12, 276);
            this.btnLagre.Name = "btnLagre";
            this.btnLagre.Size = new System.Drawing.Size(90, 22);
            this.btnLagre.TabIndex = 3;
            this.btnLagre.Text = "&Lagre";
            this.btnLagre.UseVisualStyleBackColor = true;
            this.btnLagre.Click += new System.EventHandler(this.btnLagre_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(582, 275);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(90, 22);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "L&ukk";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // melding
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(684, 322);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnLagre);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.dgw);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "melding";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "melding";
            ((System.ComponentModel.ISupportInitialize)(this.dgw)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.DataGridView dgw;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem filToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuSaveToDisk;
        private System.Windows.Forms.ToolStripMenuItem mnuClose;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel stLabel;
        private System.Windows.Forms.Button btnLagre;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.ToolStripMenuItem mnuShow;
        private System.Windows.Forms.ToolStripMenuItem mnuReadFromFile;
        private System.Windows.Forms.ToolStripMenuItem mnuSaveChanges;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    }
}
