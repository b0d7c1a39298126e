using Pelbenor.Platform.PayRollImport.UI.Layouts;

namespace Pelbenor.Platform.PayRollImport.UI
{
    partial class frmMapView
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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMapView));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.RadGridViewMap = new Telerik.WinControls.UI.RadGridView();
            this.btnSave = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.RadGridViewMap)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RadGridViewMap.MasterTemplate)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.RadGridViewMap);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.btnSave);
            this.splitContainer1.Size = new System.Drawing.Size(881, 450);
            this.splitContainer1.SplitterDistance = 411;
            this.splitContainer1.TabIndex = 3;
            // 
            // RadGridViewMap
            // 
            this.RadGridViewMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RadGridViewMap.Location = new System.Drawing.Point(0, 0);
            // 
            // RadGridViewMap
            // 
            this.RadGridViewMap.MasterTemplate.AllowAddNewRow = false;
            this.RadGridViewMap.MasterTemplate.AllowDragToGroup = false;
            this.RadGridViewMap.Name = "RadGridViewMap";
            this.RadGridViewMap.RootElement.Alignment = System.Drawing.ContentAlignment.TopCenter;
            this.RadGridViewMap.RootElement.AutoSizeMode = Telerik.WinControls.RadAutoSizeMode.FitToAvailableSize;
            this.RadGridViewMap.Size = new System.Drawing.Size(881, 411);
            this.RadGridViewMap.TabIndex = 5;
            this.RadGridViewMap.Text = "radGridView1";
            this.RadGridViewMap.ThemeName = "ControlDefault";
            this.RadGridViewMap.CellFormatting += new Telerik.WinControls.UI.CellFormattingEventHandler(this.RadGridViewMap_CellFormatting);
            this.RadGridViewMap.CellBeginEdit += new Telerik.WinControls.UI.GridViewCellCancelEventHandler(this.RadGridViewMap_CellBeginEdit);
            this.RadGridViewMap.CellValueChanged += new Telerik.WinControls.UI.GridViewCellEventHandler(this.RadGridViewMap_CellValueChanged);
            // 
            // btnSave
            // 
            this.btnSave.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSave.Location = new System.Drawing.Point(735, 0);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(146, 35);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Lukk";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // frmMapView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(881, 450);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmMapView";
            this.Text = "Konto kobling";
            this.Load += new System.EventHandler(this.frmMapView_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.RadGridViewMap.MasterTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RadGridViewMap)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private Telerik.WinControls.UI.RadGridView RadGridViewMap;
        private System.Windows.Forms.Button btnSave;
    }
}
