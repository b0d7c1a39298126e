namespace Pelbenor.Platform.PayrollExport
{
	partial class SalaryTransactionForm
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
			Telerik.WinControls.UI.RadListDataItem radListDataItem1 = new Telerik.WinControls.UI.RadListDataItem();
			Telerik.WinControls.UI.RadListDataItem radListDataItem2 = new Telerik.WinControls.UI.RadListDataItem();
			Telerik.WinControls.UI.RadListDataItem radListDataItem3 = new Telerik.WinControls.UI.RadListDataItem();
			Telerik.WinControls.UI.RadListDataItem radListDataItem4 = new Telerik.WinControls.UI.RadListDataItem();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.errorFilter = new Telerik.WinControls.UI.RadDropDownList();
			this.errorFilterLabel = new Telerik.WinControls.UI.RadLabel();
			this.hideTransferred = new Telerik.WinControls.UI.RadCheckBox();
			this.listFilter = new Telerik.WinControls.UI.RadDropDownList();
			this.listFilterLabel = new Telerik.WinControls.UI.RadLabel();
			this.listGrid = new Telerik.WinControls.UI.RadGridView();
			this.messageGrid = new Telerik.WinControls.UI.RadGridView();
			this.showAllValidations = new Telerik.WinControls.UI.RadCheckBox();
			this.detailsGrid = new Telerik.WinControls.UI.RadGridView();
			this.transferButton = new Telerik.WinControls.UI.RadButton();
			this.unselectButton = new Telerik.WinControls.UI.RadButton();
			this.selectButton = new Telerik.WinControls.UI.RadButton();
			this.excelExportButton = new Telerik.WinControls.UI.RadButton();
			this.unselectAllButton = new Telerik.WinControls.UI.RadButton();
			this.abortTransferButton = new Telerik.WinControls.UI.RadButton();
			this.transferProgress = new Telerik.WinControls.UI.RadProgressBar();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorFilter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorFilterLabel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.hideTransferred)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.listFilter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.listFilterLabel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.listGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.listGrid.MasterTemplate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.messageGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.messageGrid.MasterTemplate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.showAllValidations)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.detailsGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.detailsGrid.MasterTemplate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.transferButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.unselectButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.selectButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.excelExportButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.unselectAllButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.abortTransferButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.transferProgress)).BeginInit();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer1.Location = new System.Drawing.Point(12, 12);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.detailsGrid);
			this.splitContainer1.Size = new System.Drawing.Size(1328, 719);
			this.splitContainer1.SplitterDistance = 888;
			this.splitContainer1.TabIndex = 7;
			// 
			// splitContainer2
			// 
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Margin = new System.Windows.Forms.Padding(10);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.Controls.Add(this.errorFilter);
			this.splitContainer2.Panel1.Controls.Add(this.errorFilterLabel);
			this.splitContainer2.Panel1.Controls.Add(this.hideTransferred);
			this.splitContainer2.Panel1.Controls.Add(this.listFilter);
			this.splitContainer2.Panel1.Controls.Add(this.listFilterLabel);
			this.splitContainer2.Panel1.Controls.Add(this.listGrid);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.messageGrid);
			this.splitContainer2.Panel2.Controls.Add(this.showAllValidations);
			this.splitContainer2.Size = new System.Drawing.Size(888, 719);
			this.splitContainer2.SplitterDistance = 467;
			this.splitContainer2.TabIndex = 2;
			// 
			// errorFilter
			// 
			this.errorFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.errorFilter.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			this.errorFilter.Location = new System.Drawing.Point(351, 438);
			this.errorFilter.Name = "errorFilter";
			this.errorFilter.Size = new System.Drawing.Size(212, 20);
			this.errorFilter.TabIndex = 30;
			this.errorFilter.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.errorFilter_SelectedIndexChanged);
			// 
			// errorFilterLabel
			// 
			this.errorFilterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.errorFilterLabel.Location = new System.Drawing.Point(299, 440);
			this.errorFilterLabel.Name = "errorFilterLabel";
			this.errorFilterLabel.Size = new System.Drawing.Size(46, 18);
			this.errorFilterLabel.TabIndex = 29;
			this.errorFilterLabel.Text = "Feilfilter";
			// 
			// hideTransferred
			// 
			this.hideTransferred.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.hideTransferred.CheckAlignment = System.Drawing.ContentAlignment.MiddleRight;
			this.hideTransferred.Location = new System.Drawing.Point(738, 440);
			this.hideTransferred.Name = "hideTransferred";
			this.hideTransferred.Size = new System.Drawing.Size(138, 18);
			this.hideTransferred.TabIndex = 28;
			this.hideTransferred.Text = "Skjul allerede overførte ";
			this.hideTransferred.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.hideTransferred_ToggleStateChanged);
			// 
			// listFilter
			// 
			this.listFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.listFilter.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			radListDataItem1.Text = "Alle poster";
			radListDataItem1.TextWrap = true;
			radListDataItem2.Text = "Poster med feil";
			radListDataItem2.TextWrap = true;
			radListDataItem3.Text = "Poster med advarsler";
			radListDataItem3.TextWrap = true;
			radListDataItem4.Text = "Poster med feil eller advarsler";
			radListDataItem4.TextWrap = true;
			this.listFilter.Items.Add(radListDataItem1);
			this.listFilter.Items.Add(radListDataItem2);
			this.listFilter.Items.Add(radListDataItem3);
			this.listFilter.Items.Add(radListDataItem4);
			this.listFilter.Location = new System.Drawing.Point(75, 438);
			this.listFilter.Name = "listFilter";
			this.listFilter.Size = new System.Drawing.Size(206, 20);
			this.listFilter.TabIndex = 15;
			this.listFilter.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.listFilter_SelectedIndexChanged);
			// 
			// listFilterLabel
			// 
			this.listFilterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.listFilterLabel.Location = new System.Drawing.Point(3, 440);
			this.listFilterLabel.Name = "listFilterLabel";
			this.listFilterLabel.Size = new System.Drawing.Size(66, 18);
			this.listFilterLabel.TabIndex = 14;
			this.listFilterLabel.Text = "Filter poster";
			// 
			// listGrid
			// 
			this.listGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.listGrid.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.listGrid.Location = new System.Drawing.Point(0, 0);
			// 
			// 
			// 
			this.listGrid.MasterTemplate.AllowAddNewRow = false;
			this.listGrid.MasterTemplate.AllowColumnReorder = false;
			this.listGrid.MasterTemplate.AllowDeleteRow = false;
			this.listGrid.MasterTemplate.AllowDragToGroup = false;
			this.listGrid.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
			this.listGrid.Name = "listGrid";
			this.listGrid.Padding = new System.Windows.Forms.Padding(3);
			this.listGrid.ShowGroupPanel = false;
			this.listGrid.ShowNoDataText = false;
			this.listGrid.Size = new System.Drawing.Size(888, 434);
			this.listGrid.TabIndex = 0;
			this.listGrid.Text = "radGridView1";
			this.listGrid.CellFormatting += new Telerik.WinControls.UI.CellFormattingEventHandler(this.listGrid_CellFormatting);
			this.listGrid.CurrentRowChanged += new Telerik.WinControls.UI.CurrentRowChangedEventHandler(this.listGrid_CurrentRowChanged);
			// 
			// messageGrid
			// 
			this.messageGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.messageGrid.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.messageGrid.Location = new System.Drawing.Point(0, 0);
			// 
			// 
			// 
			this.messageGrid.MasterTemplate.AllowAddNewRow = false;
			this.messageGrid.MasterTemplate.AllowDragToGroup = false;
			this.messageGrid.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
			this.messageGrid.Name = "messageGrid";
			this.messageGrid.ShowGroupPanel = false;
			this.messageGrid.ShowNoDataText = false;
			this.messageGrid.Size = new System.Drawing.Size(888, 217);
			this.messageGrid.TabIndex = 1;
			this.messageGrid.Text = "radGridView1";
			this.messageGrid.CellFormatting += new Telerik.WinControls.UI.CellFormattingEventHandler(this.messageGrid_CellFormatting);
			// 
			// showAllValidations
			// 
			this.showAllValidations.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.showAllValidations.CheckAlignment = System.Drawing.ContentAlignment.MiddleRight;
			this.showAllValidations.DisplayStyle = Telerik.WinControls.DisplayStyle.Text;
			this.showAllValidations.Location = new System.Drawing.Point(3, 223);
			this.showAllValidations.Name = "showAllValidations";
			this.showAllValidations.Size = new System.Drawing.Size(112, 18);
			this.showAllValidations.TabIndex = 11;
			this.showAllValidations.Text = "Vis alle meldinger ";
			this.showAllValidations.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.showAllValidations_ToggleStateChanged);
			// 
			// detailsGrid
			// 
			this.detailsGrid.AllowShowFocusCues = true;
			this.detailsGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.detailsGrid.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.detailsGrid.Location = new System.Drawing.Point(0, 0);
			// 
			// 
			// 
			this.detailsGrid.MasterTemplate.AllowAddNewRow = false;
			this.detailsGrid.MasterTemplate.AllowDragToGroup = false;
			this.detailsGrid.MasterTemplate.AllowEditRow = false;
			this.detailsGrid.MasterTemplate.AllowRowResize = false;
			this.detailsGrid.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
			this.detailsGrid.MasterTemplate.ShowColumnHeaders = false;
			this.detailsGrid.MasterTemplate.ShowRowHeaderColumn = false;
			this.detailsGrid.Name = "detailsGrid";
			this.detailsGrid.ShowGroupPanel = false;
			this.detailsGrid.ShowNoDataText = false;
			this.detailsGrid.Size = new System.Drawing.Size(436, 688);
			this.detailsGrid.TabIndex = 2;
			this.detailsGrid.Text = "radGridView2";
			this.detailsGrid.RowFormatting += new Telerik.WinControls.UI.RowFormattingEventHandler(this.detailsGrid_RowFormatting);
			this.detailsGrid.CellFormatting += new Telerik.WinControls.UI.CellFormattingEventHandler(this.detailsGrid_CellFormatting);
			// 
			// transferButton
			// 
			this.transferButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.transferButton.Location = new System.Drawing.Point(1370, 127);
			this.transferButton.Name = "transferButton";
			this.transferButton.Size = new System.Drawing.Size(142, 24);
			this.transferButton.TabIndex = 8;
			this.transferButton.Text = "Overfør til Alridor lønn";
			this.transferButton.Click += new System.EventHandler(this.transferButton_Click);
			// 
			// unselectButton
			// 
			this.unselectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.unselectButton.Location = new System.Drawing.Point(1370, 42);
			this.unselectButton.Name = "unselectButton";
			this.unselectButton.Size = new System.Drawing.Size(142, 24);
			this.unselectButton.TabIndex = 17;
			this.unselectButton.Text = "Opphev valgte i listen";
			this.unselectButton.ToolTipTextNeeded += new Telerik.WinControls.ToolTipTextNeededEventHandler(this.unselectButton_ToolTipTextNeeded);
			this.unselectButton.Click += new System.EventHandler(this.unselectButton_Click);
			// 
			// selectButton
			// 
			this.selectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.selectButton.Location = new System.Drawing.Point(1370, 12);
			this.selectButton.Name = "selectButton";
			this.selectButton.Size = new System.Drawing.Size(142, 24);
			this.selectButton.TabIndex = 16;
			this.selectButton.Text = "Velg alle gyldige i listen";
			this.selectButton.ToolTipTextNeeded += new Telerik.WinControls.ToolTipTextNeededEventHandler(this.selectButton_ToolTipTextNeeded);
			this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
			// 
			// excelExportButton
			// 
			this.excelExportButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.excelExportButton.Location = new System.Drawing.Point(1370, 250);
			this.excelExportButton.Name = "excelExportButton";
			this.excelExportButton.Size = new System.Drawing.Size(142, 24);
			this.excelExportButton.TabIndex = 18;
			this.excelExportButton.Text = "Eksporter liste til Excel";
			this.excelExportButton.Click += new System.EventHandler(this.excelExportButton_Click);
			// 
			// unselectAllButton
			// 
			this.unselectAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.unselectAllButton.Location = new System.Drawing.Point(1370, 72);
			this.unselectAllButton.Name = "unselectAllButton";
			this.unselectAllButton.Size = new System.Drawing.Size(142, 24);
			this.unselectAllButton.TabIndex = 19;
			this.unselectAllButton.Text = "Opphev alle valgte";
			this.unselectAllButton.ToolTipTextNeeded += new Telerik.WinControls.ToolTipTextNeededEventHandler(this.unselectAllButton_ToolTipTextNeeded);
			this.unselectAllButton.Click += new System.EventHandler(this.unselectAllButton_Click);
			// 
			// abortTransferButton
			// 
			this.abortTransferButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.abortTransferButton.Location = new System.Drawing.Point(1370, 187);
			this.abortTransferButton.Name = "abortTransferButton";
			this.abortTransferButton.Size = new System.Drawing.Size(142, 24);
			this.abortTransferButton.TabIndex = 20;
			this.abortTransferButton.Text = "Avbryt overføring";
			this.abortTransferButton.Visible = false;
			this.abortTransferButton.Click += new System.EventHandler(this.abortTransferButton_Click);
			// 
			// transferProgress
			// 
			this.transferProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.transferProgress.Location = new System.Drawing.Point(1370, 157);
			this.transferProgress.Name = "transferProgress";
			this.transferProgress.Size = new System.Drawing.Size(142, 24);
			this.transferProgress.TabIndex = 21;
			this.transferProgress.Text = "@percent";
			this.transferProgress.Visible = false;
			// 
			// SalaryTransactionForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1533, 743);
			this.Controls.Add(this.abortTransferButton);
			this.Controls.Add(this.transferProgress);
			this.Controls.Add(this.unselectAllButton);
			this.Controls.Add(this.excelExportButton);
			this.Controls.Add(this.unselectButton);
			this.Controls.Add(this.selectButton);
			this.Controls.Add(this.transferButton);
			this.Controls.Add(this.splitContainer1);
			this.Name = "SalaryTransactionForm";
			this.Text = "Faste lønnsposter";
			this.Shown += new System.EventHandler(this.salaryTransactionForm_Shown);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel1.PerformLayout();
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
			this.splitContainer2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.errorFilter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorFilterLabel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.hideTransferred)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.listFilter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.listFilterLabel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.listGrid.MasterTemplate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.listGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.messageGrid.MasterTemplate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.messageGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.showAllValidations)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.detailsGrid.MasterTemplate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.detailsGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.transferButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.unselectButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.selectButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.excelExportButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.unselectAllButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.abortTransferButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.transferProgress)).EndInit();
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private Telerik.WinControls.UI.RadGridView listGrid;
		private Telerik.WinControls.UI.RadGridView messageGrid;
		private Telerik.WinControls.UI.RadGridView detailsGrid;
		private Telerik.WinControls.UI.RadButton transferButton;
		private Telerik.WinControls.UI.RadCheckBox showAllValidations;
		private Telerik.WinControls.UI.RadButton unselectButton;
		private Telerik.WinControls.UI.RadButton selectButton;
		private Telerik.WinControls.UI.RadButton excelExportButton;
		private Telerik.WinControls.UI.RadDropDownList listFilter;
		private Telerik.WinControls.UI.RadLabel listFilterLabel;
		private Telerik.WinControls.UI.RadButton unselectAllButton;
		private Telerik.WinControls.UI.RadDropDownList errorFilter;
		private Telerik.WinControls.UI.RadLabel errorFilterLabel;
		private Telerik.WinControls.UI.RadCheckBox hideTransferred;
		private Telerik.WinControls.UI.RadButton abortTransferButton;
		private Telerik.WinControls.UI.RadProgressBar transferProgress;
	}
}
