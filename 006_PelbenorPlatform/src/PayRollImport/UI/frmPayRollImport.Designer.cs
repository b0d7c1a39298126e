namespace Pelbenor.Platform.PayRollImport.UI
{
    partial class frmPayRollImport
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panelTop = new System.Windows.Forms.FlowLayoutPanel();
            this.lblNumberSerie = new System.Windows.Forms.Label();
            this.cmbNumberSerie = new System.Windows.Forms.ComboBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnMapView = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.RadGridViewPayRoll = new Telerik.WinControls.UI.RadGridView();
            this.RadGridViewErrors = new Telerik.WinControls.UI.RadGridView();
            this.lblStatus = new System.Windows.Forms.Label();
            this.panelTop.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.lblNumberSerie);
            this.panelTop.Controls.Add(this.cmbNumberSerie);
            this.panelTop.Controls.Add(this.btnImport);
            this.panelTop.Controls.Add(this.btnMapView);
            this.panelTop.Controls.Add(this.btnRefresh);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Height = 33;
            this.panelTop.Name = "panelTop";
            // 
            // lblNumberSerie
            // 
            this.lblNumberSerie.AutoSize = true;
            this.lblNumberSerie.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblNumberSerie.Name = "lblNumberSerie";
            this.lblNumberSerie.Text = "Nummerserie";
            // 
            // cmbNumberSerie
            // 
            this.cmbNumberSerie.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbNumberSerie.Name = "cmbNumberSerie";
            this.cmbNumberSerie.Width = 200;
            // 
            // btnImport
            // 
            this.btnImport.Name = "btnImport";
            this.btnImport.Text = "Importer bilag";
            this.btnImport.Width = 120;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnMapView
            // 
            this.btnMapView.Name = "btnMapView";
            this.btnMapView.Text = "Konto kobling";
            this.btnMapView.Width = 120;
            this.btnMapView.Click += new System.EventHandler(this.btnMapView_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Text = "Oppdater";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.RadGridViewPayRoll);
            this.splitContainer1.Panel2.Controls.Add(this.RadGridViewErrors);
            this.splitContainer1.Size = new System.Drawing.Size(1000, 540);
            this.splitContainer1.SplitterDistance = 300;
            // 
            // RadGridViewPayRoll
            // 
            this.RadGridViewPayRoll.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RadGridViewPayRoll.MasterTemplate.AllowAddNewRow = false;
            this.RadGridViewPayRoll.MasterTemplate.AllowEditRow = false;
            this.RadGridViewPayRoll.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
            this.RadGridViewPayRoll.Name = "RadGridViewPayRoll";
            this.RadGridViewPayRoll.CurrentRowChanged += new Telerik.WinControls.UI.CurrentRowChangedEventHandler(this.RadGridViewPayRoll_CurrentRowChanged);
            // 
            // RadGridViewErrors
            // 
            this.RadGridViewErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RadGridViewErrors.MasterTemplate.AllowAddNewRow = false;
            this.RadGridViewErrors.MasterTemplate.AllowEditRow = false;
            this.RadGridViewErrors.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
            this.RadGridViewErrors.Name = "RadGridViewErrors";
            this.RadGridViewErrors.CellFormatting += new Telerik.WinControls.UI.CellFormattingEventHandler(this.RadGridViewErrors_CellFormatting);
            // 
            // lblStatus
            // 
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblStatus.Height = 22;
            this.lblStatus.Name = "lblStatus";
            // 
            // frmPayRollImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.panelTop);
            this.Name = "frmPayRollImport";
            this.Text = "Import av lønnsbilag fra Alridor";
            this.Load += new System.EventHandler(this.frmPayRollImport_Load);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel panelTop;
        private System.Windows.Forms.Label lblNumberSerie;
        private System.Windows.Forms.ComboBox cmbNumberSerie;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnMapView;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private Telerik.WinControls.UI.RadGridView RadGridViewPayRoll;
        private Telerik.WinControls.UI.RadGridView RadGridViewErrors;
        private System.Windows.Forms.Label lblStatus;
    }
}
