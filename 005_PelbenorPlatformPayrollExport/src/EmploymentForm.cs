/*
 * Lets the user review employment summaries, tick some, and transfer them through the mapper, with
 * validation feedback. loadDataAsync fills the full list `_list` and the filter drop-downs, but
 * never builds the grid itself. Filter and checkbox changes run refreshGrids, which rebuilds
 * `_filteredList` and the grid and then the message and details panes for the current row. A
 * transfer reads ticks from `_filteredList`, reports progress, can be cancelled, and then reloads.
 * AttachFlowControl must run before the form is shown, because loading and transferring call
 * `_flowControl` without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.PayrollExport
{
	public class EmploymentForm : Form, IPageContent
	{
		readonly EmploymentMapper _mapper;
		/// <summary>
		/// Full list from the last load, replaced on each reload; lookups by V3Id for the current
		/// row and for cell icons search this list, not the filtered one.
		/// </summary>
		List<EmploymentSummary> _list = new List<EmploymentSummary>();
		/// <summary>
		/// Subset bound to listGrid; transfer, Excel export and the select buttons work only on
		/// this list.
		/// </summary>
		List<EmploymentSummary> _filteredList = new List<EmploymentSummary>();
		IFlowControl _flowControl;
		/// <summary>
		/// Set while fillListGrid resets errorFilter, so errorFilter_SelectedIndexChanged does not
		/// start a nested refresh.
		/// </summary>
		bool _ignoreErrorFiltering = false;
		/// <summary>
		/// An instance exists from construction so Cancel never meets null before the first
		/// transfer.
		/// </summary>
		System.Threading.CancellationTokenSource _pendingTransfer = new System.Threading.CancellationTokenSource();

		public EmploymentForm(EmploymentMapper mapper)
		{
			InitializeComponent();
			_mapper = mapper;
		}

		/// <summary>
		/// Buttons stay disabled and the flow stays suspended until loadDataAsync runs at the end;
		/// except on the empty-selection path, only that reload turns them back on.
		/// </summary>
		async void transferButton_Click(object sender, EventArgs e)
		{
			disableButtons();

			// Only rows in the current filtered list count, so ticks on rows the filter hides are
			// not transferred.
			var checkedIds = _filteredList.Where(y => y.IsSelected).Select(y => y.V3Id).ToList();

			if (checkedIds.Count == 0)
			{
				MessageBox.Show("Hak av for ansettelsesforhold som skal overføres.",
					"Ingen ansettelsesforhold valgt", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				enableButtons();
				return;
			}

			// Not resumed here; the ResumeFlow in loadDataAsync at the end of this method undoes
			// it.
			_flowControl.SuspendFlow();

			transferProgress.Value1 = 0;
			transferProgress.Text = "";
			transferProgress.Visible = true;
			abortTransferButton.Visible = true;
			// A new source per transfer, because a source that was cancelled stays cancelled.
			_pendingTransfer = new System.Threading.CancellationTokenSource();

			// Progress<int> built on the UI thread posts its callbacks back to that thread, so the
			// bar can be set directly.
			var progress = new Progress<int>(percent =>
			{
				transferProgress.Value1 = percent;
				transferProgress.Text = percent.ToString() + "%";
			});

			APIResponse result = await _mapper.TransferEmploymentsAsync(checkedIds, progress, _pendingTransfer.Token);

			transferProgress.Visible = false;
			abortTransferButton.Visible = false;

			// Success, abort and error are checked in that order; an abort with no message shows
			// an empty text.
			if (result.IsSuccess)
				MessageBox.Show("Valgte ansettelsesforhold er overført.",
					"Overføring ferdig", MessageBoxButtons.OK, MessageBoxIcon.Information);
			else if (result.IsAborted)
				MessageBox.Show(result.AbortMessage ?? "", "Overførsel avbrutt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else
				MessageBox.Show("Feil ved overføring av ansettelsesforhold: " + result.ErrorMessage,
					"Overførsel avbrutt", MessageBoxButtons.OK, MessageBoxIcon.Stop);

			// Reloads `_list` so that transferred rows and their validations are fresh.
			await loadDataAsync();
		}

		void disableButtons()
		{
			selectButton.Enabled = false;
			unselectButton.Enabled = false;
			unselectAllButton.Enabled = false;
			transferButton.Enabled = false;
			excelExportButton.Enabled = false;
		}

		void enableButtons()
		{
			selectButton.Enabled = true;
			unselectButton.Enabled = true;
			unselectAllButton.Enabled = true;
			transferButton.Enabled = true;
			excelExportButton.Enabled = true;
		}

		/// <summary>
		/// Rebuilds the grid from scratch. Column order is a contract: the tick box must stay at
		/// index 0 (validateSelect) and V3Id at index 1 (getCurrentSummary, listGrid_CellFormatting
		/// and RefreshGrid calls).
		/// </summary>
		void fillListGrid()
		{
			listGrid.Columns.Clear();
			listGrid.AutoGenerateColumns = false;

			listGrid.Columns.Add(new GridViewCheckBoxColumn { Name = "EmployeeIsSelected", HeaderText = "Overfør", FieldName = "IsSelected", Width = 7 });
			listGrid.Columns.Add(new GridViewTextBoxColumn { Name = "V3Id", HeaderText = "V3 Stillingsid", FieldName = "V3Id", Width = 15, ReadOnly = true });
			listGrid.Columns.Add(new GridViewTextBoxColumn { Name = "EmployeeNumber", HeaderText = "Ansattnr", FieldName = "EmployeeNumber", Width = 15, ReadOnly = true });
			listGrid.Columns.Add(new GridViewCheckBoxColumn { Name = "StandardEmployment", HeaderText = "Standard", FieldName = "Standard", Width = 7, ReadOnly = true });
			listGrid.Columns.Add(new GridViewTextBoxColumn { Name = "EmployeeName", HeaderText = "Ansatt", FieldName = "EmployeeName", Width = 25, ReadOnly = true });
			listGrid.Columns.Add(new GridViewTextBoxColumn { Name = "JobName", HeaderText = "Stilling", FieldName = "JobName", Width = 30, ReadOnly = true });
			listGrid.Columns.Add(new GridViewTextBoxColumn { Name = "SubEntityName", HeaderText = "Virksomhet", FieldName = "SubEntityName", Width = 20, ReadOnly = true });

			// Every rebuild clears all ticks on the full list, so changing any filter drops
			// earlier selections.
			ValidationFilter.UnselectAllItems(_list);
			if (!ValidationFilter.IsErrorFilterApplicable(listFilter.SelectedIndex))
			{
				_ignoreErrorFiltering = true;
				errorFilter.SelectedIndex = 0;
				_ignoreErrorFiltering = false;
			}
			// Category filter first, then transferred rows removed only when the hide box is not
			// Off.
			_filteredList = ValidationFilter.ApplyFilter(_list, listFilter.SelectedIndex, errorFilter.Text);
			_filteredList = hideTransferred.ToggleState == Telerik.WinControls.Enumerations.ToggleState.Off
				? _filteredList
				: ValidationFilter.HideAlreadyTransferred(_filteredList);
			listGrid.DataSource = _filteredList;
		}

		void listGrid_CurrentRowChanged(object sender, CurrentRowChangedEventArgs e)
		{
			updateDetails();
		}

		void updateDetails()
		{
			validateSelect(getCurrentSummary());
			fillMessageGrid(getCurrentSummary());
			fillDetailsGrid(getCurrentSummary());
		}

		/// <summary>
		/// Returns null when there is no current row or no summary in `_list` has the V3Id from
		/// cell 1.
		/// </summary>
		EmploymentSummary getCurrentSummary()
		{
			if (listGrid.CurrentRow == null)
				return null;

			return _list
				.FirstOrDefault(x => x.V3Id == (int)listGrid.CurrentRow.Cells[1].Value);
		}

		/// <summary>
		/// Locks the tick cell of a row that has any Error validation, so such rows cannot be
		/// ticked by hand.
		/// </summary>
		void validateSelect(EmploymentSummary summary)
		{
			if (summary == null)
				return;

			listGrid.CurrentRow.Cells[0].ReadOnly = summary.Validations.Any(x => x.Type == ValidationResultType.Error);
		}

		/// <summary>
		/// The hidden Type column stays at index 0 because messageGrid_CellFormatting reads it to
		/// pick the icon.
		/// </summary>
		void fillMessageGrid(EmploymentSummary summary)
		{
			messageGrid.Columns.Clear();

			messageGrid.Columns.Add(new GridViewTextBoxColumn
			{
				HeaderText = "Flagg",
				FieldName = "Type",
				ReadOnly = true,
				TextAlignment = System.Drawing.ContentAlignment.MiddleRight,
				TextImageRelation = TextImageRelation.ImageBeforeText,
				IsVisible = false,
				Width = 20
			});

			messageGrid.Columns.Add(new GridViewTextBoxColumn
			{
				HeaderText = "Meldinger",
				FieldName = "Message",
				ReadOnly = true,
				TextAlignment = System.Drawing.ContentAlignment.MiddleLeft,
				TextImageRelation = TextImageRelation.ImageBeforeText,
				Width = 400
			});

			// Ok results are shown only when the box is checked; higher types sort first. A null
			// summary sets the source to null and empties the grid.
			messageGrid.DataSource = summary?.Validations
				.Where(x => showAllValidations.Checked || x.Type != ValidationResultType.Ok)
				.OrderByDescending(x => x.Type);
		}

		void fillDetailsGrid(EmploymentSummary summary)
		{
			detailsGrid.Columns.Clear();

			detailsGrid.Columns.Add(new GridViewTextBoxColumn
			{
				HeaderText = "Felt",
				FieldName = "Key",
				ReadOnly = true,
				Width = 30
			});

			detailsGrid.Columns.Add(new GridViewTextBoxColumn
			{
				HeaderText = "Feltverdi",
				FieldName = "Value",
				ReadOnly = true,
				Width = 70
			});

			// The summary is passed even when null; the mapper builds the Key/Value rows.
			detailsGrid.DataSource = _mapper.GetEmploymentDetails(summary);
		}

		void messageGrid_CellFormatting(object sender, CellFormattingEventArgs e)
		{
			// The Type value from hidden column 0 chooses the icon shown on the Message cell.
			GridViewHelper.SetGridCellValidationImage(e, "Message", (ValidationResultType)e.Row.Cells[0].Value);
		}

		void detailsGrid_CellFormatting(object sender, CellFormattingEventArgs e)
		{
			// With no border or fill, cells and rows read as a plain field list.
			e.CellElement.DrawBorder = false;
			e.CellElement.DrawFill = false;
		}

		void detailsGrid_RowFormatting(object sender, RowFormattingEventArgs e)
		{
			e.RowElement.DrawFill = false;
			e.RowElement.DrawBorder = false;
		}

		/// <summary>
		/// Only the V3Id column gets an icon, taken from the validation with the highest Type, so
		/// an error outranks a warning if Error sorts higher.
		/// </summary>
		void listGrid_CellFormatting(object sender, CellFormattingEventArgs e)
		{
			if (e.Column.Name != "V3Id")
				return;

			var summary = _list.First(x => x.V3Id == (int)e.Row.Cells[1].Value);
			if (summary != null)
				GridViewHelper.SetGridCellValidationImage(e, "V3Id", summary.Validations.OrderByDescending(x => x.Type).First().Type);
		}

		async void employmentForm_Shown(object sender, EventArgs e)
		{
			await loadDataAsync();
		}

		/// <summary>
		/// Suspends the flow and buttons while fetching; both are restored only after the await
		/// completes.
		/// </summary>
		async System.Threading.Tasks.Task loadDataAsync()
		{
			_flowControl.SuspendFlow();
			disableButtons();

			listFilter.DataSource = ValidationFilter.Categories;
			_list = await _mapper.GetSummaryListAsync();
			// Error descriptions are built from the freshly loaded list, so they follow each
			// reload.
			errorFilter.DataSource = ValidationFilter.GetErrorDescriptions(_list);

			enableButtons();
			_flowControl.ResumeFlow();
		}

		void showAllValidations_ToggleStateChanged(object sender, StateChangedEventArgs args)
		{
			// Only the message pane depends on this box; the list and details are left as they
			// are.
			fillMessageGrid(getCurrentSummary());
		}

		public void AttachFlowControl(IFlowControl flowControl)
		{
			_flowControl = flowControl;
		}

		/// <summary>
		/// The IPageContent size and Close members forward to the Form's own.
		/// </summary>
		int IPageContent.Width
		{
			get => Width;
			set => Width = value;
		}

		int IPageContent.Height
		{
			get => Height;
			set => Height = value;
		}

		void IPageContent.Close()
		{
			Close();
		}

		void selectButton_Click(object sender, EventArgs e)
		{
			// Ticks valid items among visible rows only; the grid is then refreshed against column
			// 1.
			ValidationFilter.SelectValidItems(_filteredList);
			GridViewHelper.RefreshGrid(listGrid, _filteredList, 1);
		}

		void unselectButton_Click(object sender, EventArgs e)
		{
			ValidationFilter.UnselectAllItems(_filteredList);
			GridViewHelper.RefreshGrid(listGrid, _filteredList, 1);
		}

		/// <summary>
		/// Drives Excel by late-bound COM: title and date in rows 1 and 2, headers in row 4 (A to
		/// H), one row per filtered summary from row 5.
		/// </summary>
		void excelExportButton_Click(object sender, EventArgs e)
		{
			dynamic excel = ComFactory.Create("Excel.Application");
			excel.Visible = true;

			dynamic workbook = excel.Workbooks.Add();
			dynamic sheet = workbook.Sheets(1);

			sheet.Cells[1, 1] = "Overføring av stillingsdata til Alridor selskapet " + _mapper.CompanyName;
			sheet.Cells[2, 1] = "Dato: " + DateTime.Now.ToString("g");

			int rowIdx = 4;
			sheet.Cells[rowIdx, 1] = "V3 Stillings id";
			sheet.Cells[rowIdx, 2] = "V3 Ansattnr";
			sheet.Cells[rowIdx, 3] = "Standard stilling?";
			sheet.Cells[rowIdx, 4] = "Ansattnavn";
			sheet.Cells[rowIdx, 5] = "Stilling";
			sheet.Cells[rowIdx, 6] = "Virksomhet";
			sheet.Cells[rowIdx, 7] = "Feil?";
			sheet.Cells[rowIdx, 8] = "Advarsler?";
			rowIdx++;

			foreach (EmploymentSummary summary in _filteredList)
			{
				sheet.Cells[rowIdx, 1] = summary.V3Id;
				sheet.Cells[rowIdx, 2] = summary.EmployeeNumber;
				sheet.Cells[rowIdx, 3] = summary.Standard ? "Ja" : "Nei";
				sheet.Cells[rowIdx, 4] = summary.EmployeeName;
				sheet.Cells[rowIdx, 5] = summary.JobName;
				sheet.Cells[rowIdx, 6] = summary.SubEntityName;
				// "Ja" when at least one result of that type exists, otherwise "Nei".
				sheet.Cells[rowIdx, 7] = summary.Validations.Count(x => x.Type == ValidationResultType.Error) > 0 ? "Ja" : "Nei";
				sheet.Cells[rowIdx, 8] = summary.Validations.Count(x => x.Type == ValidationResultType.Warning) > 0 ? "Ja" : "Nei";
				rowIdx++;
			}

			var helper = new ExcelSheetHelper(sheet);
			helper.SetFont("Calibri");
			helper.MakeBold("A1:A2");
			helper.UnderlineRange("A4:H4");
			helper.SetColumnWidth("A:A", 15);
			helper.AutoFitColumns("B:H");
			// Setting UserControl last leaves the open workbook in the user's hands after the
			// export.
			excel.UserControl = true;
		}

		void listFilter_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
		{
			// errorFilter is enabled only for categories where the error filter applies;
			// fillListGrid resets it otherwise.
			errorFilter.Enabled = ValidationFilter.IsErrorFilterApplicable(listFilter.SelectedIndex);
			refreshGrids();
		}

		void errorFilter_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
		{
			if (_ignoreErrorFiltering)
				return;

			refreshGrids();
		}
		void hideTransferred_ToggleStateChanged(object sender, StateChangedEventArgs args)
		{
			refreshGrids();
		}

		/// <summary>
		/// The list is rebuilt before the details because updateDetails reads the grid's current
		/// row.
		/// </summary>
		void refreshGrids()
		{
			fillListGrid();
			updateDetails();
		}

		void unselectAllButton_Click(object sender, EventArgs e)
		{
			// Clears ticks on the whole list, including hidden rows, but only the visible list is
			// rebound.
			ValidationFilter.UnselectAllItems(_list);
			GridViewHelper.RefreshGrid(listGrid, _filteredList, 1);
		}

		void selectButton_ToolTipTextNeeded(object sender, Telerik.WinControls.ToolTipTextNeededEventArgs e)
		{
			e.ToolTipText = "Setter hake i Overfør-kolonnen for alle gyldige stillinger (grønne og gule) som viser i listen";
		}

		void unselectButton_ToolTipTextNeeded(object sender, Telerik.WinControls.ToolTipTextNeededEventArgs e)
		{
			e.ToolTipText = "Fjerner hake i Overfør-kolonnen for alle stillinger som viser i listen";
		}

		void unselectAllButton_ToolTipTextNeeded(object sender, Telerik.WinControls.ToolTipTextNeededEventArgs e)
		{
			e.ToolTipText = "Fjerner hake i Overfør-kolonne for alle stillinger, enten de viser i filtert liste eller ei";
		}

		void abortTransferButton_Click(object sender, EventArgs e)
		{
			// Only signals the token given to TransferEmploymentsAsync; the awaiting click handler
			// reports the outcome.
			_pendingTransfer.Cancel();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls and wires every handler above; the abort button and progress bar
		/// start hidden and are shown only during a transfer.
		/// </summary>
		void InitializeComponent()
		{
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
			this.selectButton = new Telerik.WinControls.UI.RadButton();
			this.unselectButton = new Telerik.WinControls.UI.RadButton();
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
			((System.ComponentModel.ISupportInitialize)(this.selectButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.unselectButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.excelExportButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.unselectAllButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.abortTransferButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.transferProgress)).BeginInit();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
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
			this.splitContainer1.Size = new System.Drawing.Size(1227, 633);
			this.splitContainer1.SplitterDistance = 726;
			this.splitContainer1.TabIndex = 6;
			// 
			// splitContainer2
			// 
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Margin = new System.Windows.Forms.Padding(10, 10, 10, 10);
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
			this.splitContainer2.Size = new System.Drawing.Size(726, 633);
			this.splitContainer2.SplitterDistance = 411;
			this.splitContainer2.TabIndex = 2;
			// 
			// errorFilter
			// 
			this.errorFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.errorFilter.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			this.errorFilter.Location = new System.Drawing.Point(343, 383);
			this.errorFilter.Name = "errorFilter";
			this.errorFilter.Size = new System.Drawing.Size(212, 20);
			this.errorFilter.TabIndex = 27;
			this.errorFilter.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.errorFilter_SelectedIndexChanged);
			// 
			// errorFilterLabel
			// 
			this.errorFilterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.errorFilterLabel.Location = new System.Drawing.Point(291, 385);
			this.errorFilterLabel.Name = "errorFilterLabel";
			this.errorFilterLabel.Size = new System.Drawing.Size(46, 18);
			this.errorFilterLabel.TabIndex = 26;
			this.errorFilterLabel.Text = "Feilfilter";
			// 
			// hideTransferred
			// 
			this.hideTransferred.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.hideTransferred.CheckAlignment = System.Drawing.ContentAlignment.MiddleRight;
			this.hideTransferred.Location = new System.Drawing.Point(577, 385);
			this.hideTransferred.Name = "hideTransferred";
			this.hideTransferred.Size = new System.Drawing.Size(138, 18);
			this.hideTransferred.TabIndex = 25;
			this.hideTransferred.Text = "Skjul allerede overførte ";
			this.hideTransferred.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.hideTransferred_ToggleStateChanged);
			// 
			// listFilter
			// 
			this.listFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.listFilter.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			this.listFilter.Location = new System.Drawing.Point(86, 383);
			this.listFilter.Name = "listFilter";
			this.listFilter.Size = new System.Drawing.Size(199, 20);
			this.listFilter.TabIndex = 4;
			this.listFilter.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.listFilter_SelectedIndexChanged);
			// 
			// listFilterLabel
			// 
			this.listFilterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.listFilterLabel.Location = new System.Drawing.Point(3, 385);
			this.listFilterLabel.Name = "listFilterLabel";
			this.listFilterLabel.Size = new System.Drawing.Size(77, 18);
			this.listFilterLabel.TabIndex = 3;
			this.listFilterLabel.Text = "Filter stillinger";
			// 
			// listGrid
			// 
			this.listGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.listGrid.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.listGrid.Location = new System.Drawing.Point(0, 0);
			this.listGrid.MasterTemplate.AllowAddNewRow = false;
			this.listGrid.MasterTemplate.AllowColumnReorder = false;
			this.listGrid.MasterTemplate.AllowDeleteRow = false;
			this.listGrid.MasterTemplate.AllowDragToGroup = false;
			this.listGrid.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
			this.listGrid.Name = "listGrid";
			this.listGrid.Padding = new System.Windows.Forms.Padding(3);
			this.listGrid.ShowGroupPanel = false;
			this.listGrid.ShowNoDataText = false;
			this.listGrid.Size = new System.Drawing.Size(726, 379);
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
			this.messageGrid.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.messageGrid.Location = new System.Drawing.Point(0, 0);
			this.messageGrid.MasterTemplate.AllowAddNewRow = false;
			this.messageGrid.MasterTemplate.AllowDragToGroup = false;
			this.messageGrid.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
			this.messageGrid.Name = "messageGrid";
			this.messageGrid.ShowGroupPanel = false;
			this.messageGrid.ShowNoDataText = false;
			this.messageGrid.Size = new System.Drawing.Size(726, 180);
			this.messageGrid.TabIndex = 1;
			this.messageGrid.Text = "radGridView1";
			this.messageGrid.CellFormatting += new Telerik.WinControls.UI.CellFormattingEventHandler(this.messageGrid_CellFormatting);
			// 
			// showAllValidations
			// 
			this.showAllValidations.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.showAllValidations.CheckAlignment = System.Drawing.ContentAlignment.MiddleRight;
			this.showAllValidations.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
			this.showAllValidations.Location = new System.Drawing.Point(3, 186);
			this.showAllValidations.Name = "showAllValidations";
			this.showAllValidations.Size = new System.Drawing.Size(112, 18);
			this.showAllValidations.TabIndex = 9;
			this.showAllValidations.Text = "Vis alle meldinger ";
			this.showAllValidations.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.showAllValidations_ToggleStateChanged);
			// 
			// detailsGrid
			// 
			this.detailsGrid.AllowShowFocusCues = true;
			this.detailsGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.detailsGrid.Font = new System.Drawing.Font("Segoe UI", 9.75F);
			this.detailsGrid.Location = new System.Drawing.Point(0, 0);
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
			this.detailsGrid.Size = new System.Drawing.Size(497, 595);
			this.detailsGrid.TabIndex = 2;
			this.detailsGrid.Text = "radGridView2";
			this.detailsGrid.RowFormatting += new Telerik.WinControls.UI.RowFormattingEventHandler(this.detailsGrid_RowFormatting);
			this.detailsGrid.CellFormatting += new Telerik.WinControls.UI.CellFormattingEventHandler(this.detailsGrid_CellFormatting);
			// 
			// transferButton
			// 
			this.transferButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.transferButton.Location = new System.Drawing.Point(1263, 120);
			this.transferButton.Name = "transferButton";
			this.transferButton.Size = new System.Drawing.Size(142, 24);
			this.transferButton.TabIndex = 8;
			this.transferButton.Text = "Overfør til Alridor lønn";
			this.transferButton.Click += new System.EventHandler(this.transferButton_Click);
			// 
			// selectButton
			// 
			this.selectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.selectButton.Location = new System.Drawing.Point(1263, 12);
			this.selectButton.Name = "selectButton";
			this.selectButton.Size = new System.Drawing.Size(142, 24);
			this.selectButton.TabIndex = 10;
			this.selectButton.Text = "Velg alle gyldige i listen";
			this.selectButton.ToolTipTextNeeded += new Telerik.WinControls.ToolTipTextNeededEventHandler(this.selectButton_ToolTipTextNeeded);
			this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
			// 
			// unselectButton
			// 
			this.unselectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.unselectButton.Location = new System.Drawing.Point(1263, 42);
			this.unselectButton.Name = "unselectButton";
			this.unselectButton.Size = new System.Drawing.Size(142, 24);
			this.unselectButton.TabIndex = 11;
			this.unselectButton.Text = "Opphev valgte i listen";
			this.unselectButton.ToolTipTextNeeded += new Telerik.WinControls.ToolTipTextNeededEventHandler(this.unselectButton_ToolTipTextNeeded);
			this.unselectButton.Click += new System.EventHandler(this.unselectButton_Click);
			// 
			// excelExportButton
			// 
			this.excelExportButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.excelExportButton.Location = new System.Drawing.Point(1263, 250);
			this.excelExportButton.Name = "excelExportButton";
			this.excelExportButton.Size = new System.Drawing.Size(142, 24);
			this.excelExportButton.TabIndex = 12;
			this.excelExportButton.Text = "Eksporter liste til Excel";
			this.excelExportButton.Click += new System.EventHandler(this.excelExportButton_Click);
			// 
			// unselectAllButton
			// 
			this.unselectAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.unselectAllButton.Location = new System.Drawing.Point(1263, 72);
			this.unselectAllButton.Name = "unselectAllButton";
			this.unselectAllButton.Size = new System.Drawing.Size(142, 24);
			this.unselectAllButton.TabIndex = 17;
			this.unselectAllButton.Text = "Opphev alle valgte";
			this.unselectAllButton.ToolTipTextNeeded += new Telerik.WinControls.ToolTipTextNeededEventHandler(this.unselectAllButton_ToolTipTextNeeded);
			this.unselectAllButton.Click += new System.EventHandler(this.unselectAllButton_Click);
			// 
			// abortTransferButton
			// 
			this.abortTransferButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.abortTransferButton.Location = new System.Drawing.Point(1263, 180);
			this.abortTransferButton.Name = "abortTransferButton";
			this.abortTransferButton.Size = new System.Drawing.Size(142, 24);
			this.abortTransferButton.TabIndex = 18;
			this.abortTransferButton.Text = "Avbryt overføring";
			this.abortTransferButton.Visible = false;
			this.abortTransferButton.Click += new System.EventHandler(this.abortTransferButton_Click);
			// 
			// transferProgress
			// 
			this.transferProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.transferProgress.Location = new System.Drawing.Point(1263, 150);
			this.transferProgress.Name = "transferProgress";
			this.transferProgress.Size = new System.Drawing.Size(142, 24);
			this.transferProgress.TabIndex = 19;
			this.transferProgress.Text = "@percent";
			this.transferProgress.Visible = false;
			// 
			// EmploymentForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1426, 657);
			this.Controls.Add(this.abortTransferButton);
			this.Controls.Add(this.transferProgress);
			this.Controls.Add(this.unselectAllButton);
			this.Controls.Add(this.excelExportButton);
			this.Controls.Add(this.unselectButton);
			this.Controls.Add(this.selectButton);
			this.Controls.Add(this.transferButton);
			this.Controls.Add(this.splitContainer1);
			this.Name = "EmploymentForm";
			this.Text = "EmploymentForm";
			this.Shown += new System.EventHandler(this.employmentForm_Shown);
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
			((System.ComponentModel.ISupportInitialize)(this.selectButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.unselectButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.excelExportButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.unselectAllButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.abortTransferButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.transferProgress)).EndInit();
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private RadGridView listGrid;
		private RadGridView messageGrid;
		private RadGridView detailsGrid;
		private Telerik.WinControls.UI.RadButton transferButton;
		private Telerik.WinControls.UI.RadCheckBox showAllValidations;
		private RadButton selectButton;
		private RadButton unselectButton;
		private RadButton excelExportButton;
		private RadDropDownList listFilter;
		private RadLabel listFilterLabel;
		private RadDropDownList errorFilter;
		private RadLabel errorFilterLabel;
		private RadCheckBox hideTransferred;
		private RadButton unselectAllButton;
		private RadButton abortTransferButton;
		private RadProgressBar transferProgress;
	}
}
