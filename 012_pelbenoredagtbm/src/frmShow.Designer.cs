namespace pelbenor.edag.tbm
{
    partial class frmShow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmShow));
            this.tw = new System.Windows.Forms.TreeView();
            this.cmdOk = new System.Windows.Forms.Button();
            this.mnu = new System.Windows.Forms.MenuStrip();
            this.filToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuVisGammel = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSave = new System.Windows.Forms.ToolStripMenuItem();
            this.seToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.mnuLukk = new System.Windows.Forms.ToolStripMenuItem();
            this.infopan = new System.Windows.Forms.Panel();
            this.lblLnk = new System.Windows.Forms.LinkLabel();
            this.btnVisGammel = new System.Windows.Forms.Button();
            this.mnu.SuspendLayout();
            this.SuspendLayout();
            // 
            // tw
            // 
            this.tw.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tw.FullRowSelect = true;
            this.tw.HideSelection = false;
            this.tw.Location = new System.Drawing.Point(16, 33);
            this.tw.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tw.Name = "tw";
            this.tw.Size = new System.Drawing.Size(453, 611);
            this.tw.TabIndex = 0;
            this.tw.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tw_AfterSelect);
            this.tw.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeClick);
            this.tw.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            // 
            // cmdOk
            // 
            this.cmdOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdOk.Location = new System.Drawing.Point(826, 652);
            this.cmdOk.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new System.Drawing.Size(107, 27);
            this.cmdOk.TabIndex = 1;
            this.cmdOk.Text = "&Lukk";
            this.cmdOk.UseVisualStyleBackColor = true;
            this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
            // 
            // mnu
            // 
            this.mnu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.filToolStripMenuItem});
            this.mnu.Location = new System.Drawing.Point(0, 0);
            this.mnu.Name = "mnu";
            this.mnu.Padding = new System.Windows.Forms.Padding(8, 2, 0, 2);
            this.mnu.Size = new System.Drawing.Size(949, 24);
            this.mnu.TabIndex = 2;
            this.mnu.Text = "menuStrip1";
            this.mnu.Layout += new System.Windows.Forms.LayoutEventHandler(this.doLayout);
            this.mnu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            // 
            // filToolStripMenuItem
            // 
            this.filToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuVisGammel,
            this.mnuSave,
            this.seToolStripMenuItem,
            this.mnuLukk});
            this.filToolStripMenuItem.Name = "filToolStripMenuItem";
            this.filToolStripMenuItem.Size = new System.Drawing.Size(31, 20);
            this.filToolStripMenuItem.Text = "&Fil";
            // 
            // mnuVisGammel
            // 
            this.mnuVisGammel.Name = "mnuVisGammel";
            this.mnuVisGammel.Size = new System.Drawing.Size(155, 22);
            this.mnuVisGammel.Text = "&Utskriftsvisning";
            this.mnuVisGammel.Click += new System.EventHandler(this.mnuVisGammel_Click);
            // 
            // mnuSave
            // 
            this.mnuSave.Name = "mnuSave";
            this.mnuSave.Size = new System.Drawing.Size(155, 22);
            this.mnuSave.Text = "Lagre til fil";
            this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
            // 
            // seToolStripMenuItem
            // 
            this.seToolStripMenuItem.Name = "seToolStripMenuItem";
            this.seToolStripMenuItem.Size = new System.Drawing.Size(152, 6);
            // 
            // mnuLukk
            // 
            this.mnuLukk.Name = "mnuLukk";
            this.mnuLukk.Size = new System.Drawing.Size(155, 22);
            this.mnuLukk.Text = "&Lukk";
            this.mnuLukk.Click += new System.EventHandler(this.mnuLukk_Click);
            // 
            // infopan
            // 
            this.infopan.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.infopan.AutoScroll = true;
            this.infopan.Location = new System.Drawing.Point(483, 33);
            this.infopan.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.infopan.Name = "infopan";
            this.infopan.Size = new System.Drawing.Size(448, 610);
            this.infopan.TabIndex = 3;
            this.infopan.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            // 
            // lblLnk
            // 
            this.lblLnk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLnk.AutoSize = true;
            this.lblLnk.Location = new System.Drawing.Point(16, 659);
            this.lblLnk.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblLnk.Name = "lblLnk";
            this.lblLnk.Size = new System.Drawing.Size(83, 16);
            this.lblLnk.TabIndex = 4;
            this.lblLnk.TabStop = true;
            this.lblLnk.Text = "A-Ordningen";
            this.lblLnk.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblLnk_LinkClicked);
            // 
            // btnVisGammel
            // 
            this.btnVisGammel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnVisGammel.Location = new System.Drawing.Point(639, 652);
            this.btnVisGammel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnVisGammel.Name = "btnVisGammel";
            this.btnVisGammel.Size = new System.Drawing.Size(159, 27);
            this.btnVisGammel.TabIndex = 5;
            this.btnVisGammel.Text = "&Utskriftsvisning";
            this.btnVisGammel.UseVisualStyleBackColor = true;
            this.btnVisGammel.Click += new System.EventHandler(this.btnVisGammel_Click);
            // 
            // frmShow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(949, 690);
            this.Controls.Add(this.btnVisGammel);
            this.Controls.Add(this.lblLnk);
            this.Controls.Add(this.infopan);
            this.Controls.Add(this.cmdOk);
            this.Controls.Add(this.tw);
            this.Controls.Add(this.mnu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mnu;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "frmShow";
            this.Text = "Tilbakemelding";
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.doLayout);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.mnu.ResumeLayout(false);
            this.mnu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TreeView tw;
        private System.Windows.Forms.Button cmdOk;
        private System.Windows.Forms.MenuStrip mnu;
        private System.Windows.Forms.ToolStripMenuItem filToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuVisGammel;
        private System.Windows.Forms.ToolStripSeparator seToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuLukk;
        private System.Windows.Forms.Panel infopan;
        private System.Windows.Forms.LinkLabel lblLnk;
        private System.Windows.Forms.ToolStripMenuItem mnuSave;
        private System.Windows.Forms.Button btnVisGammel;
    }
}
