/*
 * Shows a payroll-transaction screen inside a wizard page: once shown, it loads summaries from the
 * mapper, filters them into the list grid and shows the current row's validation messages and
 * field details beside it. `_list` holds every loaded summary and `_filteredList` the subset bound
 * to the grid; filter changes rebuild the grid from `_list`, and button actions act on one list or
 * the other. The transfer button sends the ticked visible summaries through the mapper with
 * progress and cancellation, then reloads everything. `AttachFlowControl` must run before the form
 * is shown, because loading suspends and resumes that flow control.
 */
using System;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Data;
using Pelbenor.WizardHelper;
using System.Threading;
using System.Threading.Tasks;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI.Data;

namespace Pelbenor.Platform.PayrollExport
{
	public partial class SalaryTransactionForm : Form, IPageContent
	{
		/// <summary>
		/// Every summary from the last load; filtering, lookup by V3Id and "unselect all" work
		/// against this list.
		/// </summary>
		private List<SalaryTransactionSummary> _list = new List<SalaryTransactionSummary>();
		private readonly SalaryTransactionMapper _mapper;
		/// <summary>
		/// The summaries currently bound to `listGrid`, rebuilt by `fillListGrid` from `_list` on
		/// every filter change.
		/// </summary>
		private List<SalaryTransactionSummary> _filteredList = new List<SalaryTransactionSummary>();
		private IFlowControl _flowControl;
		/// <summary>
		/// Replaced at the start of each transfer, so a cancel from an earlier run has no effect on
		/// the next one.
		/// </summary>
		private CancellationTokenSource _pendingTransfer = new CancellationTokenSource();
		/// <summary>
		/// Set only while `fillListGrid` resets the error filter, so that the resulting
		/// `errorFilter_SelectedIndexChanged` returns early instead of refilling the grid again.
		/// </summary>
		private bool _ignoreErrorFiltering;

		public SalaryTransactionForm(SalaryTransactionMapper mapper)
		{
			InitializeComponent();
			_mapper = mapper;
		}

		private async void salaryTransactionForm_Shown(object sender, EventArgs e)
		{
			await loadDataAsync();
		}

		private async Task loadDataAsync()
		{
			// Buttons and the wizard flow stay blocked across the await; both are released only
			// after the grid is refilled.
			_flowControl.SuspendFlow();
			disableButtons();
			// The categories are bound before the await, so `fillListGrid` can read
			// `listFilter.SelectedIndex` when it runs.
			listFilter.DataSource = ValidationFilter.Categories;

			_list = await _mapper.GetSummaryListAsync();
			// The error-filter choices come from the loaded summaries, so they are rebuilt on
			// every load.
			errorFilter.DataSource = ValidationFilter.GetErrorDescriptions(_list);
			fillListGrid();
			
			enableButtons();
			_flowControl.ResumeFlow();
	   }

		private void disableButtons()
		{
			selectButton.Enabled = false;
			unselectButton.Enabled = false;
			unselectAllButton.Enabled = false;
			transferButton.Enabled = false;
			excelExportButton.Enabled = false;
		}

		private void enableButtons()
		{
			selectButton.Enabled = true;
			unselectButton.Enabled = true;
			unselectAllButton.Enabled = true;
			transferButton.Enabled = true;
			excelExportButton.Enabled = true;
		}

		private void fillListGrid()
		{
			// Columns are rebuilt on every call; column order matters, because other handlers read
			// `Cells[0]` as the transfer checkbox and `Cells[1]` as V3Id.
			listGrid.Columns.Clear();
			listGrid.AutoGenerateColumns = false;

			listGrid.Columns.Add(new GridViewCheckBoxColumn
			{
				Name = nameof(SalaryTransactionSummary.IsSelected),
				HeaderText = "Overfør",
				FieldName = nameof(SalaryTransactionSummary.IsSelected),
				Width = 10
			});

			listGrid.Columns.Add(new GridViewTextBoxColumn
			{
				Name = nameof(SalaryTransactionSummary.V3Id),
				HeaderText = "Postnr",
				FieldName = nameof(SalaryTransactionSummary.V3Id),
				Width = 10,
				ReadOnly = true
			});

			listGrid.Columns.Add(new GridViewTextBoxColumn
			{
				Name = nameof(SalaryTransactionSummary.EmployeeNumber),
				HeaderText = "Ansattnr",
				FieldName = nameof(SalaryTransactionSummary.EmployeeNumber),
				Width = 10,
				ReadOnly = true
			});

			listGrid.Columns.Add(new GridViewTextBoxColumn
			{
				Name = nameof(SalaryTransactionSummary.EmployeeName),
				HeaderText = "Ansattnavn",
				FieldName = nameof(SalaryTransactionSummary.EmployeeName),
				Width = 30,
				ReadOnly = true
			});

			listGrid.Columns.Add(new GridViewTextBoxColumn
			{
				Name = nameof(SalaryTransactionSummary.V3EmploymentID),
				HeaderText = "V3 Stillingsid",
				FieldName = nameof(SalaryTransactionSummary.V3EmploymentID),
				Width = 10,
				ReadOnly = true
			});

			listGrid.Columns.Add(new GridViewTextBoxColumn
			{
				Name = nameof(SalaryTransactionSummary.V3TransType),
				HeaderText = "V3 Lønnsart",
				FieldName = nameof(SalaryTransactionSummary.V3TransType),
				Width = 10,
				ReadOnly = true
			});

			listGrid.Columns.Add(new GridViewTextBoxColumn
			{
				Name = nameof(SalaryTransactionSummary.Amount),
				HeaderText = "Antall",
				FieldName = nameof(SalaryTransactionSummary.Amount),
				FormatString = "{0:N2}",
				TextAlignment = ContentAlignment.MiddleRight,
				Width = 10,
				ReadOnly = true
			});

			listGrid.Columns.Add(new GridViewTextBoxColumn
			{
				Name = nameof(SalaryTransactionSummary.Rate),
				HeaderText = "Sats",
				FieldName = nameof(SalaryTransactionSummary.Rate),
				FormatString = "{0:N2}",
				TextAlignment = ContentAlignment.MiddleRight,
				Width = 10,
				ReadOnly = true
			});

			// Every filter change clears all ticks in `_list`, including those on rows the new
			// filter hides.
			ValidationFilter.UnselectAllItems(_list);
			// When the chosen list category has no use for an error filter, the error filter is
			// reset to its first entry, so a stale error text does not narrow the list.
			if (!ValidationFilter.IsErrorFilterApplicable(listFilter.SelectedIndex))
			{
				_ignoreErrorFiltering = true;
				errorFilter.SelectedIndex = 0;
				_ignoreErrorFiltering = false;
			}
			// The category filter and the error text are applied first; hiding transferred rows
			// narrows that result only when the checkbox is on.
			_filteredList = ValidationFilter.ApplyFilter(_list, listFilter.SelectedIndex, errorFilter.Text);
			_filteredList = hideTransferred.ToggleState == ToggleState.Off ? _filteredList : ValidationFilter.HideAlreadyTransferred(_filteredList);
			listGrid.DataSource = _filteredList;
		}

		private void listGrid_CurrentRowChanged(object sender, CurrentRowChangedEventArgs e)
		{
			updateDetails();
		}

		private void updateDetails()
		{
			// `getCurrentSummary` is called once for each target; each call returns null when no
			// row is current, and all three methods accept that null.
			validateSelect(getCurrentSummary());
			fillMessageGrid(getCurrentSummary());
			fillDetailsGrid(getCurrentSummary());
		}

		private SalaryTransactionSummary getCurrentSummary()
		{
			if (listGrid.CurrentRow == null) return null;

			// `Cells[1]` is the V3Id column; a V3Id missing from `_list` yields null.
			return _list.FirstOrDefault(x => x.V3Id == (int)listGrid.CurrentRow.Cells[1].Value);
		}

		private void fillDetailsGrid(SalaryTransactionSummary summary)
		{
			detailsGrid.Columns.Clear();

			detailsGrid.Columns.Add(new GridViewTextBoxColumn
			{
				HeaderText = "Felt",
				FieldName = nameof(SalaryTransactionDetails.Key),
				ReadOnly = true,
				Width = 30
			});

			detailsGrid.Columns.Add(new GridViewTextBoxColumn
			{
				HeaderText = "Feltverdi",
				FieldName = nameof(SalaryTransactionDetails.Value),
				ReadOnly = true,
				Width = 70
			});

			// The field/value pairs for the details pane come from the mapper, based on the
			// summary.
			detailsGrid.DataSource = _mapper.GetTransactionDetails(summary);
		}

		private void fillMessageGrid(SalaryTransactionSummary summary)
		{
			messageGrid.Columns.Clear();
			messageGrid.AutoGenerateColumns = false;

			// This column is hidden but still bound, because `messageGrid_CellFormatting` reads
			// `Cells[0]` to choose each message's icon.
			messageGrid.Columns.Add(new GridViewTextBoxColumn
			{
				HeaderText = "Flagg",
				FieldName = nameof(ValidationResult.Type),
				ReadOnly = true,
				TextAlignment = ContentAlignment.MiddleRight,
				TextImageRelation = TextImageRelation.ImageBeforeText,
				IsVisible = false,
				Width = 20
			});

			messageGrid.Columns.Add(new GridViewTextBoxColumn
			{
				HeaderText = "Meldinger",
				FieldName = nameof(ValidationResult.Message),
				ReadOnly = true,
				TextAlignment = ContentAlignment.MiddleLeft,
				TextImageRelation = TextImageRelation.ImageBeforeText,
				Width = 400
			});

			// Unless "show all" is ticked, validations of the default type are left out; the rest
			// are sorted by descending type. A null summary binds null and leaves the grid empty.
			messageGrid.DataSource = summary?.Validations
				.Where(x => showAllValidations.Checked || x.Type != default(ValidationResultType))
				.OrderByDescending(x => x.Type);
		}

		private void validateSelect(SalaryTransactionSummary summary)
		{
			if (summary == null) return;

			// Rows with any Error validation get a read-only transfer checkbox, so they cannot be
			// ticked by hand.
			listGrid.CurrentRow.Cells[0].ReadOnly = summary.Validations.Any(x => x.Type == ValidationResultType.Error);
		}

		private void detailsGrid_CellFormatting(object sender, CellFormattingEventArgs e)
		{
			e.CellElement.DrawBorder = false;
			e.CellElement.DrawFill = false;
		}

		private void detailsGrid_RowFormatting(object sender, RowFormattingEventArgs e)
		{
			e.RowElement.DrawFill = false;
			e.RowElement.DrawBorder = false;
		}

		private void messageGrid_CellFormatting(object sender, CellFormattingEventArgs e)
		{
			// The hidden Type column supplies the severity that decides the icon on the message
			// cell.
			GridViewHelper.SetGridCellValidationImage(e, nameof(ValidationResult.Message), (ValidationResultType)e.Row.Cells[0].Value);
		}

		private void listGrid_CellFormatting(object sender, CellFormattingEventArgs e)
		{
			// Only the V3Id cell gets a status image; other columns are left to default
			// formatting.
			if (e.Column.Name != nameof(SalaryTransactionSummary.V3Id)) return;

			var summary = _list.First(x => x.V3Id == (int)e.Row.Cells[1].Value);
			if (summary != null)
			{
				// The icon shows the highest type among the summary's validations, taken as the
				// first entry after a descending sort.
				GridViewHelper.SetGridCellValidationImage(e, nameof(SalaryTransactionSummary.V3Id), summary.Validations.OrderByDescending(x => x.Type).First().Type);
			}
		}

		private async void transferButton_Click(object sender, EventArgs e)
		{
			disableButtons();
			// Only ticked rows in the filtered list are sent; ticks on hidden rows do not count.
			var list = _filteredList.Where(x => x.IsSelected).Select(x => x.V3Id).ToList();

			if (list.Count == 0)
			{				
				MessageBox.Show("Hak av for lønnsposter som skal overføres.", "Ingen lønnsposter valgt", MessageBoxButtons.OK, MessageBoxIcon.Error);
				enableButtons();
				return;
			}

			_flowControl.SuspendFlow();
			transferProgress.Value1 = 0;
			transferProgress.Text = "";
			transferProgress.Visible = true;
			abortTransferButton.Visible = true;

			_pendingTransfer = new CancellationTokenSource();
			// `Progress<int>` is created on the UI thread, so its callback runs there and may
			// update the progress bar directly.
			var response = await _mapper.TransferTransactionsAsync(list, new Progress<int>(percent =>
			{
				transferProgress.Value1 = percent;
				transferProgress.Text = percent + "%";
			}), _pendingTransfer.Token);

			transferProgress.Visible = false;
			abortTransferButton.Visible = false;
			// There are three outcomes: success, an abort with the mapper's message, or a failure
			// with its error text.
			if (response.IsSuccess)
			{
				MessageBox.Show("Valgte faste lønnsposter er overført.", "Overføring ferdig", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			else if (response.IsAborted)
			{
				MessageBox.Show(response.AbortMessage, "Overførsel avbrutt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else
			{
				MessageBox.Show("Feil ved overføring av faste lønnsposter: " + response.ErrorMessage,
					"Overføring avbrutt", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Reloading re-reads the summaries, re-enables the buttons and resumes the flow that
			// was suspended above.
			await loadDataAsync();
		}

		private void showAllValidations_ToggleStateChanged(object sender, StateChangedEventArgs args)
		{
			fillMessageGrid(getCurrentSummary());
		}

		public void AttachFlowControl(IFlowControl flowControl)
		{
			_flowControl = flowControl;
			// The wizard cannot move forward from this page; only the page's own actions are
			// offered.
			_flowControl.MoveNextEnabled = false;
		}

		private void selectButton_Click(object sender, EventArgs e)
		{
			ValidationFilter.SelectValidItems(_filteredList);
			// `RefreshGrid` is given column 1, the V3Id column that carries the validation image.
			GridViewHelper.RefreshGrid(listGrid, _filteredList, 1); // Column 1 is Validation grid column
		}

		private void unselectButton_Click(object sender, EventArgs e)
		{
			// Unlike `unselectAllButton_Click`, only the visible rows lose their tick.
			ValidationFilter.UnselectAllItems(_filteredList);
			GridViewHelper.RefreshGrid(listGrid, _filteredList, 1); // Column 1 is Validation grid column
		}

		private void excelExportButton_Click(object sender, EventArgs e)
		{
			// This uses Excel through COM late binding; the workbook is made visible first, so the
			// user sees it fill.
			dynamic excel = ComFactory.Create("Excel.Application");
			excel.Visible = true;
			dynamic sheet = excel.Workbooks.Add().Sheets(1);

			// Layout: row 1 is the title, row 2 the date, row 3 blank, row 4 the headers and data
			// from row 5; three filtered rows land in rows 5 to 7.
			int row = 1;
			sheet.Cells[row, 1] = "Overføring av faste lønnsposter til Alridor selskapet " + _mapper.CompanyName;
			row++;
			sheet.Cells[row, 1] = "Dato: " + DateTime.Now.ToString("g");
			row += 2;

			sheet.Cells[row, 1] = "V3 Postnr";
			sheet.Cells[row, 2] = "V3 Ansattnr.";
			sheet.Cells[row, 3] = "Ansattnavn";
			sheet.Cells[row, 4] = "V3 Stillingsid";
			sheet.Cells[row, 5] = "V3 Lønnsart";
			sheet.Cells[row, 6] = "Antall";
			sheet.Cells[row, 7] = "Sats";
			sheet.Cells[row, 8] = "Feil?";
			sheet.Cells[row, 9] = "Advarsler?";
			row++;

			foreach (var line in _filteredList)
			{
				sheet.Cells[row, 1] = line.V3Id;
				sheet.Cells[row, 2] = line.EmployeeNumber;
				sheet.Cells[row, 3] = line.EmployeeName;
				sheet.Cells[row, 4] = line.V3EmploymentID;
				sheet.Cells[row, 5] = line.V3TransType;
				sheet.Cells[row, 6] = line.Amount;
				sheet.Cells[row, 7] = line.Rate;
				// "Ja"/"Nei" is written when the summary has at least one Error (column H) or
				// Warning (column I) validation.
				sheet.Cells[row, 8] = line.Validations.Count(x => x.Type == ValidationResultType.Error) > 0 ? "Ja" : "Nei";
				sheet.Cells[row, 9] = line.Validations.Count(x => x.Type == ValidationResultType.Warning) > 0 ? "Ja" : "Nei";
				row++;
			}

			var excelSheet = new ExcelSheetHelper(sheet);
			excelSheet.SetFont("Calibri");
			excelSheet.MakeBold("A1:A2");
			excelSheet.UnderlineRange("A4:I4");
			excelSheet.SetColumnWidth("A:A", 15);
			// Columns F and G hold Amount and Rate.
			excelSheet.SetNumberFormat("F1:G8000", "# ##0,00");
			excelSheet.AutoFitColumns("B:I");
			// Hands control of the open Excel instance to the user once filling is done.
			excel.UserControl = true;
		}

		private void listFilter_SelectedIndexChanged(object sender, PositionChangedEventArgs e)
		{
			// The error dropdown is enabled only for categories where error filtering applies.
			errorFilter.Enabled = ValidationFilter.IsErrorFilterApplicable(listFilter.SelectedIndex);
			fillListGrid();
			updateDetails();
		}

		private void errorFilter_SelectedIndexChanged(object sender, PositionChangedEventArgs e)
		{
			if (_ignoreErrorFiltering) return;
			
			fillListGrid();
			updateDetails();
		}

		private void hideTransferred_ToggleStateChanged(object sender, StateChangedEventArgs args)
		{
			fillListGrid();
			updateDetails();
		}

		private void unselectAllButton_Click(object sender, EventArgs e)
		{
			// Clears ticks across the whole `_list`, including rows the current filter hides, then
			// redraws the visible ones.
			ValidationFilter.UnselectAllItems(_list);
			GridViewHelper.RefreshGrid(listGrid, _filteredList, 1); // Column 1 is Validation grid column
		}

		private void selectButton_ToolTipTextNeeded(object sender, ToolTipTextNeededEventArgs e)
		{
			e.ToolTipText = "Setter hake i Overfør-kolonnen for alle gyldige poster (grønne og gule) som viser i listen";
		}

		private void unselectButton_ToolTipTextNeeded(object sender, ToolTipTextNeededEventArgs e)
		{
			e.ToolTipText = "Fjerner hake i Overfør-kolonnen for alle poster som viser i listen";
		}

		private void unselectAllButton_ToolTipTextNeeded(object sender, ToolTipTextNeededEventArgs e)
		{
			e.ToolTipText = "Fjerner hake i Overfør-kolonne for alle poster, enten de viser i filtert liste eller ei";
		}

		private void abortTransferButton_Click(object sender, EventArgs e)
		{
			// Cancels the token passed to the running transfer; the mapper's response then reports
			// whether the transfer was aborted.
			_pendingTransfer.Cancel();
		}
	}
}
