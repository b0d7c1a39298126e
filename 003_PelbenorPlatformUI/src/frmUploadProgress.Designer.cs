namespace Pelbenor.Platform.UI
{
  partial class frmUploadProgress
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUploadProgress));
      this.pnlFooter = new System.Windows.Forms.Panel();
      this.pBar = new Telerik.WinControls.UI.RadProgressBar();
      this.lblCurrentWork = new System.Windows.Forms.Label();
      this.grid = new Telerik.WinControls.UI.RadGridView();
      this.theToolStrip = new System.Windows.Forms.ToolStrip();
      this.btnShowFilters = new System.Windows.Forms.ToolStripButton();
      this.btnFilterErrors = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.btnCancel = new System.Windows.Forms.ToolStripButton();
      this.lblCountSummary = new System.Windows.Forms.ToolStripLabel();
      this.pnlFooter.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pBar)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.grid.MasterTemplate)).BeginInit();
      this.theToolStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // pnlFooter
      // 
      this.pnlFooter.Controls.Add(this.pBar);
      this.pnlFooter.Controls.Add(this.lblCurrentWork);
      this.pnlFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pnlFooter.Location = new System.Drawing.Point(0, 457);
      this.pnlFooter.Name = "pnlFooter";
      this.pnlFooter.Size = new System.Drawing.Size(1046, 62);
      this.pnlFooter.TabIndex = 0;
      // 
      // pBar
      // 
      this.pBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.pBar.Location = new System.Drawing.Point(18, 27);
      this.pBar.Name = "pBar";
      this.pBar.Size = new System.Drawing.Size(1014, 24);
      this.pBar.TabIndex = 4;
      // 
      // lblCurrentWork
      // 
      this.lblCurrentWork.AutoSize = true;
      this.lblCurrentWork.Location = new System.Drawing.Point(15, 11);
      this.lblCurrentWork.Name = "lblCurrentWork";
      this.lblCurrentWork.Size = new System.Drawing.Size(89, 13);
      this.lblCurrentWork.TabIndex = 2;
      this.lblCurrentWork.Text = "Laster opp entitet";
      // 
      // grid
      // 
      this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.grid.Location = new System.Drawing.Point(0, 31);
      this.grid.Name = "grid";
      this.grid.Size = new System.Drawing.Size(1046, 426);
      this.grid.TabIndex = 1;
      this.grid.Text = "radGridView1";
      // 
      // theToolStrip
      // 
      this.theToolStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
      this.theToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnShowFilters,
            this.btnFilterErrors,
            this.toolStripSeparator1,
            this.btnCancel,
            this.lblCountSummary});
      this.theToolStrip.Location = new System.Drawing.Point(0, 0);
      this.theToolStrip.Name = "theToolStrip";
      this.theToolStrip.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
      this.theToolStrip.Size = new System.Drawing.Size(1046, 31);
      this.theToolStrip.TabIndex = 2;
      this.theToolStrip.Text = "toolStrip1";
      // 
      // btnShowFilters
      // 
      this.btnShowFilters.CheckOnClick = true;
      this.btnShowFilters.Enabled = false;
      this.btnShowFilters.Image = global::Pelbenor.Platform.UI.Properties.Resources.filter_16;
      this.btnShowFilters.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnShowFilters.Name = "btnShowFilters";
      this.btnShowFilters.Size = new System.Drawing.Size(77, 28);
      this.btnShowFilters.Text = "Vis filter";
      this.btnShowFilters.Click += new System.EventHandler(this.btnShowFilters_Click);
      // 
      // btnFilterErrors
      // 
      this.btnFilterErrors.CheckOnClick = true;
      this.btnFilterErrors.Enabled = false;
      this.btnFilterErrors.Image = global::Pelbenor.Platform.UI.Properties.Resources.filter_warn_16;
      this.btnFilterErrors.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnFilterErrors.Name = "btnFilterErrors";
      this.btnFilterErrors.Size = new System.Drawing.Size(160, 28);
      this.btnFilterErrors.Text = "Vis sendinger som feilet";
      this.btnFilterErrors.Click += new System.EventHandler(this.btnFilterErrors_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
      // 
      // btnCancel
      // 
      this.btnCancel.Enabled = false;
      this.btnCancel.Image = global::Pelbenor.Platform.UI.Properties.Resources.stop_16;
      this.btnCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(70, 28);
      this.btnCancel.Text = "Avbryt";
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // lblCountSummary
      // 
      this.lblCountSummary.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.lblCountSummary.Name = "lblCountSummary";
      this.lblCountSummary.Size = new System.Drawing.Size(13, 28);
      this.lblCountSummary.Text = "..";
      // 
      // frmUploadProgress
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1046, 519);
      this.Controls.Add(this.grid);
      this.Controls.Add(this.theToolStrip);
      this.Controls.Add(this.pnlFooter);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "frmUploadProgress";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Laster opp";
      this.pnlFooter.ResumeLayout(false);
      this.pnlFooter.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pBar)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.grid.MasterTemplate)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
      this.theToolStrip.ResumeLayout(false);
      this.theToolStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    private System.Windows.Forms.Panel pnlFooter;
    private Telerik.WinControls.UI.RadGridView grid;
    private System.Windows.Forms.Label lblCurrentWork;
    private Telerik.WinControls.UI.RadProgressBar pBar;
    private System.Windows.Forms.ToolStrip theToolStrip;
    private System.Windows.Forms.ToolStripButton btnShowFilters;
    private System.Windows.Forms.ToolStripButton btnFilterErrors;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripButton btnCancel;
    private System.Windows.Forms.ToolStripLabel lblCountSummary;
  }
}
