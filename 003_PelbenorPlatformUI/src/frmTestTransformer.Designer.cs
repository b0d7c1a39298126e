namespace Pelbenor.Platform.UI
{
    partial class frmTestTransformer
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            radDock1 = new Telerik.WinControls.UI.Docking.RadDock();
            toolWindow3 = new Telerik.WinControls.UI.Docking.ToolWindow();
            panel1 = new System.Windows.Forms.Panel();
            btnSearch = new System.Windows.Forms.Button();
            txtToOrderNo = new System.Windows.Forms.TextBox();
            lblTo = new System.Windows.Forms.Label();
            txtFromOrderNo = new System.Windows.Forms.TextBox();
            lblFrom = new System.Windows.Forms.Label();
            toolTabStrip3 = new Telerik.WinControls.UI.Docking.ToolTabStrip();
            radSplitContainer1 = new Telerik.WinControls.UI.RadSplitContainer();
            documentContainer1 = new Telerik.WinControls.UI.Docking.DocumentContainer();
            documentTabStrip1 = new Telerik.WinControls.UI.Docking.DocumentTabStrip();
            documentWindow1 = new Telerik.WinControls.UI.Docking.DocumentWindow();
            gridEntity = new Telerik.WinControls.UI.RadGridView();
            toolTabStrip1 = new Telerik.WinControls.UI.Docking.ToolTabStrip();
            toolWindow1 = new Telerik.WinControls.UI.Docking.ToolWindow();
            gridSubEntity = new Telerik.WinControls.UI.RadGridView();
            ((System.ComponentModel.ISupportInitialize)radDock1).BeginInit();
            radDock1.SuspendLayout();
            toolWindow3.SuspendLayout();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)toolTabStrip3).BeginInit();
            toolTabStrip3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)radSplitContainer1).BeginInit();
            radSplitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)documentContainer1).BeginInit();
            documentContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)documentTabStrip1).BeginInit();
            documentTabStrip1.SuspendLayout();
            documentWindow1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridEntity).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridEntity.MasterTemplate).BeginInit();
            ((System.ComponentModel.ISupportInitialize)toolTabStrip1).BeginInit();
            toolTabStrip1.SuspendLayout();
            toolWindow1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridSubEntity).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridSubEntity.MasterTemplate).BeginInit();
            SuspendLayout();
            // 
            // radDock1
            // 
            radDock1.ActiveWindow = toolWindow1;
            radDock1.Controls.Add(toolTabStrip3);
            radDock1.Controls.Add(radSplitContainer1);
            radDock1.Dock = System.Windows.Forms.DockStyle.Fill;
            radDock1.IsCleanUpTarget = true;
            radDock1.Location = new System.Drawing.Point(0, 0);
            radDock1.MainDocumentContainer = documentContainer1;
            radDock1.Name = "radDock1";
            radDock1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // 
            // 
            radDock1.RootElement.MinSize = new System.Drawing.Size(25, 25);
            radDock1.Size = new System.Drawing.Size(1619, 727);
            radDock1.TabIndex = 1;
            radDock1.TabStop = false;
            radDock1.Text = "radDock1";
            // 
            // toolWindow3
            // 
            toolWindow3.Caption = null;
            toolWindow3.Controls.Add(panel1);
            toolWindow3.Location = new System.Drawing.Point(1, 24);
            toolWindow3.Name = "toolWindow3";
            toolWindow3.PreviousDockState = Telerik.WinControls.UI.Docking.DockState.Docked;
            toolWindow3.Size = new System.Drawing.Size(1607, 127);
            toolWindow3.Text = "toolWindow3";
            // 
            // panel1
            // 
            panel1.Controls.Add(btnSearch);
            panel1.Controls.Add(txtToOrderNo);
            panel1.Controls.Add(lblTo);
            panel1.Controls.Add(txtFromOrderNo);
            panel1.Controls.Add(lblFrom);
            panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(1607, 127);
            panel1.TabIndex = 0;
            // 
            // btnSearch
            // 
            btnSearch.Location = new System.Drawing.Point(221, 79);
            btnSearch.Name = "btnSearch";
            btnSearch.Size = new System.Drawing.Size(114, 27);
            btnSearch.TabIndex = 4;
            btnSearch.Text = "Søk";
            btnSearch.UseVisualStyleBackColor = true;
            btnSearch.Click += btnSearch_Click;
            // 
            // txtToOrderNo
            // 
            txtToOrderNo.Location = new System.Drawing.Point(16, 83);
            txtToOrderNo.Name = "txtToOrderNo";
            txtToOrderNo.Size = new System.Drawing.Size(189, 20);
            txtToOrderNo.TabIndex = 3;
            // 
            // lblTo
            // 
            lblTo.AutoSize = true;
            lblTo.Location = new System.Drawing.Point(13, 67);
            lblTo.Name = "lblTo";
            lblTo.Size = new System.Drawing.Size(34, 13);
            lblTo.TabIndex = 2;
            lblTo.Text = "Til PK";
            // 
            // txtFromOrderNo
            // 
            txtFromOrderNo.Location = new System.Drawing.Point(16, 33);
            txtFromOrderNo.Name = "txtFromOrderNo";
            txtFromOrderNo.Size = new System.Drawing.Size(189, 20);
            txtFromOrderNo.TabIndex = 1;
            // 
            // lblFrom
            // 
            lblFrom.AutoSize = true;
            lblFrom.Location = new System.Drawing.Point(13, 17);
            lblFrom.Name = "lblFrom";
            lblFrom.Size = new System.Drawing.Size(38, 13);
            lblFrom.TabIndex = 0;
            lblFrom.Text = "Fra PK";
            // 
            // toolTabStrip3
            // 
            toolTabStrip3.CanUpdateChildIndex = true;
            toolTabStrip3.Controls.Add(toolWindow3);
            toolTabStrip3.Location = new System.Drawing.Point(5, 5);
            toolTabStrip3.Name = "toolTabStrip3";
            // 
            // 
            // 
            toolTabStrip3.RootElement.MinSize = new System.Drawing.Size(25, 25);
            toolTabStrip3.SelectedIndex = 0;
            toolTabStrip3.Size = new System.Drawing.Size(1609, 153);
            toolTabStrip3.SizeInfo.AbsoluteSize = new System.Drawing.Size(200, 153);
            toolTabStrip3.SizeInfo.SplitterCorrection = new System.Drawing.Size(0, -47);
            toolTabStrip3.TabIndex = 1;
            toolTabStrip3.TabStop = false;
            toolTabStrip3.Text = "Utvalg";
            // 
            // radSplitContainer1
            // 
            radSplitContainer1.Controls.Add(documentContainer1);
            radSplitContainer1.Controls.Add(toolTabStrip1);
            radSplitContainer1.IsCleanUpTarget = true;
            radSplitContainer1.Location = new System.Drawing.Point(5, 162);
            radSplitContainer1.Name = "radSplitContainer1";
            radSplitContainer1.Padding = new System.Windows.Forms.Padding(5);
            // 
            // 
            // 
            radSplitContainer1.RootElement.MinSize = new System.Drawing.Size(25, 25);
            radSplitContainer1.Size = new System.Drawing.Size(1609, 560);
            radSplitContainer1.SizeInfo.AbsoluteSize = new System.Drawing.Size(200, 423);
            radSplitContainer1.SizeInfo.SplitterCorrection = new System.Drawing.Size(0, 47);
            radSplitContainer1.SplitterWidth = 4;
            radSplitContainer1.TabIndex = 0;
            radSplitContainer1.TabStop = false;
            // 
            // documentContainer1
            // 
            documentContainer1.Controls.Add(documentTabStrip1);
            documentContainer1.Name = "documentContainer1";
            // 
            // 
            // 
            documentContainer1.RootElement.MinSize = new System.Drawing.Size(25, 25);
            documentContainer1.SizeInfo.AbsoluteSize = new System.Drawing.Size(1086, 200);
            documentContainer1.SizeInfo.SizeMode = Telerik.WinControls.UI.Docking.SplitPanelSizeMode.Fill;
            documentContainer1.SizeInfo.SplitterCorrection = new System.Drawing.Size(-321, 0);
            // 
            // documentTabStrip1
            // 
            documentTabStrip1.CanUpdateChildIndex = true;
            documentTabStrip1.Controls.Add(documentWindow1);
            documentTabStrip1.Location = new System.Drawing.Point(0, 0);
            documentTabStrip1.Name = "documentTabStrip1";
            // 
            // 
            // 
            documentTabStrip1.RootElement.MinSize = new System.Drawing.Size(25, 25);
            documentTabStrip1.SelectedIndex = 0;
            documentTabStrip1.Size = new System.Drawing.Size(1084, 560);
            documentTabStrip1.TabIndex = 0;
            documentTabStrip1.TabStop = false;
            // 
            // documentWindow1
            // 
            documentWindow1.Controls.Add(gridEntity);
            documentWindow1.Location = new System.Drawing.Point(6, 29);
            documentWindow1.Name = "documentWindow1";
            documentWindow1.PreviousDockState = Telerik.WinControls.UI.Docking.DockState.TabbedDocument;
            documentWindow1.Size = new System.Drawing.Size(1072, 525);
            documentWindow1.Text = "documentWindow1";
            // 
            // gridEntity
            // 
            gridEntity.Dock = System.Windows.Forms.DockStyle.Fill;
            gridEntity.Location = new System.Drawing.Point(0, 0);
            gridEntity.Name = "gridEntity";
            gridEntity.Size = new System.Drawing.Size(1072, 525);
            gridEntity.TabIndex = 1;
            gridEntity.Text = "radGridView1";
            // 
            // toolTabStrip1
            // 
            toolTabStrip1.CanUpdateChildIndex = true;
            toolTabStrip1.Controls.Add(toolWindow1);
            toolTabStrip1.Location = new System.Drawing.Point(1088, 0);
            toolTabStrip1.Name = "toolTabStrip1";
            // 
            // 
            // 
            toolTabStrip1.RootElement.MinSize = new System.Drawing.Size(25, 25);
            toolTabStrip1.SelectedIndex = 0;
            toolTabStrip1.Size = new System.Drawing.Size(521, 560);
            toolTabStrip1.SizeInfo.AbsoluteSize = new System.Drawing.Size(521, 200);
            toolTabStrip1.SizeInfo.SplitterCorrection = new System.Drawing.Size(321, 0);
            toolTabStrip1.TabIndex = 1;
            toolTabStrip1.TabStop = false;
            // 
            // toolWindow1
            // 
            toolWindow1.Caption = null;
            toolWindow1.Controls.Add(gridSubEntity);
            toolWindow1.Location = new System.Drawing.Point(1, 24);
            toolWindow1.Name = "toolWindow1";
            toolWindow1.PreviousDockState = Telerik.WinControls.UI.Docking.DockState.Docked;
            toolWindow1.Size = new System.Drawing.Size(519, 534);
            toolWindow1.Text = "toolWindow1";
            // 
            // gridSubEntity
            // 
            gridSubEntity.Dock = System.Windows.Forms.DockStyle.Fill;
            gridSubEntity.Location = new System.Drawing.Point(0, 0);
            gridSubEntity.Name = "gridSubEntity";
            gridSubEntity.Size = new System.Drawing.Size(519, 534);
            gridSubEntity.TabIndex = 2;
            gridSubEntity.Text = "radGridView1";
            // 
            // frmTestTransformer
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1619, 727);
            Controls.Add(radDock1);
            Name = "frmTestTransformer";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Transformer debug";
            Load += frmTestTransformer_Load;
            ((System.ComponentModel.ISupportInitialize)radDock1).EndInit();
            radDock1.ResumeLayout(false);
            toolWindow3.ResumeLayout(false);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)toolTabStrip3).EndInit();
            toolTabStrip3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)radSplitContainer1).EndInit();
            radSplitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)documentContainer1).EndInit();
            documentContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)documentTabStrip1).EndInit();
            documentTabStrip1.ResumeLayout(false);
            documentWindow1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridEntity.MasterTemplate).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridEntity).EndInit();
            ((System.ComponentModel.ISupportInitialize)toolTabStrip1).EndInit();
            toolTabStrip1.ResumeLayout(false);
            toolWindow1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridSubEntity.MasterTemplate).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridSubEntity).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private Telerik.WinControls.UI.Docking.RadDock radDock1;
        private Telerik.WinControls.UI.Docking.ToolWindow toolWindow3;
        private Telerik.WinControls.UI.Docking.ToolTabStrip toolTabStrip3;
        private Telerik.WinControls.UI.RadSplitContainer radSplitContainer1;
        private Telerik.WinControls.UI.Docking.DocumentContainer documentContainer1;
        private Telerik.WinControls.UI.Docking.DocumentTabStrip documentTabStrip1;
        private Telerik.WinControls.UI.Docking.DocumentWindow documentWindow1;
        private Telerik.WinControls.UI.RadGridView gridEntity;
        private Telerik.WinControls.UI.Docking.ToolTabStrip toolTabStrip1;
        private Telerik.WinControls.UI.Docking.ToolWindow toolWindow1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.TextBox txtToOrderNo;
        private System.Windows.Forms.Label lblTo;
        private System.Windows.Forms.TextBox txtFromOrderNo;
        private System.Windows.Forms.Label lblFrom;
        private Telerik.WinControls.UI.RadGridView gridSubEntity;
    }
}
