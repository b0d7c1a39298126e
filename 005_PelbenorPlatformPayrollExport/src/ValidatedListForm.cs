/*
 * Gives each list page the same loading, filtering, ticking and transfer behaviour, while the page
 * supplies the loading, key, columns, details and transfer. When the form is shown, loadDataAsync
 * suspends the wizard's flow, loads the items, fills both filters and binds the grid. Changing the
 * current row refreshes its messages and details, and changing a filter refills the grid and
 * clears every tick. Transfer sends the ticked items of the filtered list with progress and a
 * cancellation token, then reloads. AttachFlowControl must be called before the form is shown,
 * because loading uses the flow control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pelbenor.WizardHelper;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI;

namespace Pelbenor.Platform.PayrollExport
{
	/// <summary>
	/// What the wizard's list pages share, laid out and behaving as EmploymentForm and
	/// SalaryTransactionForm: the validated V3 items with their filters, the validations and details
	/// of the current item, and buttons to tick the valid items and transfer the ticked ones. The
	/// first column a page adds (grid column 1) holds the item's key.
	/// </summary>
	public abstract class ValidatedListForm<T> : Form, IPageContent where T : class, IValidatedEntity
	{
		protected List<T> _list = new List<T>();
		protected List<T> _filteredList = new List<T>();
		protected IFlowControl _flowControl;
		/// <summary>
		/// Set while fillListGrid resets the error filter, so errorFilter's SelectedIndexChanged
		/// handler does not start a second refill.
		/// </summary>
		bool _ignoreErrorFiltering;
		/// <summary>
		/// Replaced for each transfer; starting with one lets the abort button call Cancel before
		/// any transfer has run.
		/// </summary>
		CancellationTokenSource _pendingTransfer = new CancellationTokenSource();
		readonly string _itemsName;

		protected SplitContainer splitContainer1 = new SplitContainer(), splitContainer2 = new SplitContainer();
		protected RadGridView listGrid = new RadGridView(), messageGrid = new RadGridView(), detailsGrid = new RadGridView();
		protected RadDropDownList listFilter = new RadDropDownList(), errorFilter = new RadDropDownList();
		protected RadCheckBox hideTransferred = new RadCheckBox(), showAllValidations = new RadCheckBox();
		protected RadButton selectButton = new RadButton(), unselectButton = new RadButton(), unselectAllButton = new RadButton(),
			transferButton = new RadButton(), abortTransferButton = new RadButton();
		protected RadProgressBar transferProgress = new RadProgressBar();

		/// <param name="itemsName">What the items are called in messages, e.g. "ansatte".</param>
		protected ValidatedListForm(string itemsName, string title)
		{
			_itemsName = itemsName;
			InitializeComponent(title);
		}

		protected abstract Task<List<T>> LoadListAsync();
		protected abstract object KeyOf(T item);
		/// <summary>Adds the list's columns after the tick column, the key column first.</summary>
		protected abstract void AddListColumns();
		protected abstract Dictionary<string, string> GetDetails(T item);
		protected abstract Task<APIResponse> TransferAsync(List<T> items, IProgress<int> progress, CancellationToken cancelFlag);

		protected async Task loadDataAsync()
		{
			// The flow and the buttons stay blocked until the items are loaded and bound.
			_flowControl.SuspendFlow();
			disableButtons();
			// The category list is bound before fillListGrid reads its SelectedIndex, and the
			// error descriptions are built from the items just loaded.
			listFilter.DataSource = ValidationFilter.Categories;
			_list = await LoadListAsync();
			errorFilter.DataSource = ValidationFilter.GetErrorDescriptions(_list);
			fillListGrid();
			enableButtons();
			_flowControl.ResumeFlow();
		}

		void disableButtons() => setButtons(false);
		void enableButtons() => setButtons(true);

		void setButtons(bool enabled)
		{
			selectButton.Enabled = enabled;
			unselectButton.Enabled = enabled;
			unselectAllButton.Enabled = enabled;
			transferButton.Enabled = enabled;
		}

		/// <summary>
		/// Every added column is read-only; a format string marks a numeric column and right-aligns
		/// it.
		/// </summary>
		protected void addColumn(string field, string header, int width, string format = null)
		{
			listGrid.Columns.Add(new GridViewTextBoxColumn { Name = field, HeaderText = header, FieldName = field, Width = width, ReadOnly = true, FormatString = format,
				TextAlignment = format == null ? ContentAlignment.MiddleLeft : ContentAlignment.MiddleRight });
		}

		void fillListGrid()
		{
			listGrid.Columns.Clear();
			listGrid.AutoGenerateColumns = false;
			// The tick column is grid column 0 and the only editable one, which puts the page's
			// key column at index 1.
			listGrid.Columns.Add(new GridViewCheckBoxColumn { Name = "IsSelected", HeaderText = "Overfør", FieldName = "IsSelected", Width = 7 });
			AddListColumns();

			// As on the other pages: every refill clears the ticks, and the error filter is reset
			// without refilling again.
			ValidationFilter.UnselectAllItems(_list);
			if (!ValidationFilter.IsErrorFilterApplicable(listFilter.SelectedIndex))
			{
				_ignoreErrorFiltering = true;
				errorFilter.SelectedIndex = 0;
				_ignoreErrorFiltering = false;
			}
			_filteredList = ValidationFilter.ApplyFilter(_list, listFilter.SelectedIndex, errorFilter.Text);
			// The hide-transferred option is applied last, to what the category and error filters
			// left.
			_filteredList = hideTransferred.ToggleState == ToggleState.Off ? _filteredList : ValidationFilter.HideAlreadyTransferred(_filteredList);
			listGrid.DataSource = _filteredList;
		}

		protected void updateDetails()
		{
			var summary = getCurrentSummary();
			// An item with any Error validation gets a read-only tick cell, so it cannot be ticked
			// by hand; only the current row's cell is changed.
			if (summary != null)
				listGrid.CurrentRow.Cells[0].ReadOnly = summary.Validations.Any(x => x.Type == ValidationResultType.Error);
			fillMessageGrid(summary);
			fillDetailsGrid(summary);
		}

		protected T getCurrentSummary()
		{
			if (listGrid.CurrentRow == null) return null;
			// Searches the whole list, not only the filtered one, and returns null when nothing
			// matches. Equals compares boxed keys by value, so a boxed int 1234 from KeyOf matches
			// a cell holding 1234.
			return _list.FirstOrDefault(x => Equals(KeyOf(x), listGrid.CurrentRow.Cells[1].Value));
		}

		/// <summary>Puts a reloaded item in place of the old one and shows it.</summary>
		protected void replaceItem(T old, T updated)
		{
			// The old item must be in _list: otherwise IndexOf gives -1 and the indexer throws
			// ArgumentOutOfRangeException. The filtered list is patched only when it holds the
			// item.
			_list[_list.IndexOf(old)] = updated;
			if (_filteredList.Contains(old)) _filteredList[_filteredList.IndexOf(old)] = updated;
			GridViewHelper.RefreshGrid(listGrid, _filteredList, 1);
			updateDetails();
		}

		void fillMessageGrid(T summary)
		{
			messageGrid.Columns.Clear();
			messageGrid.AutoGenerateColumns = false;
			// The hidden first column holds the Type that picks the icon.
			messageGrid.Columns.Add(new GridViewTextBoxColumn { HeaderText = "Flagg", FieldName = "Type", ReadOnly = true, IsVisible = false, Width = 20 });
			messageGrid.Columns.Add(new GridViewTextBoxColumn { Name = "Message", HeaderText = "Meldinger", FieldName = "Message", ReadOnly = true,
				TextAlignment = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, Width = 400 });
			// A null summary binds null and empties the grid. Ok messages show only with the
			// show-all option, and the same descending order as the key cell's icon puts the
			// message behind that icon first.
			messageGrid.DataSource = summary?.Validations
				.Where(x => showAllValidations.Checked || x.Type != ValidationResultType.Ok)
				.OrderByDescending(x => x.Type);
		}

		void fillDetailsGrid(T summary)
		{
			detailsGrid.Columns.Clear();
			detailsGrid.AutoGenerateColumns = false;
			detailsGrid.Columns.Add(new GridViewTextBoxColumn { HeaderText = "Felt", FieldName = "Key", ReadOnly = true, Width = 30 });
			detailsGrid.Columns.Add(new GridViewTextBoxColumn { HeaderText = "Feltverdi", FieldName = "Value", ReadOnly = true, Width = 70 });
			detailsGrid.DataSource = summary == null ? null : GetDetails(summary);
		}

		void listGrid_CellFormatting(object sender, CellFormattingEventArgs e)
		{
			// Only the key cell gets an icon: the one of the item's most severe validation.
			if (listGrid.Columns.IndexOf(e.Column) != 1) return;
			var summary = _list.FirstOrDefault(x => Equals(KeyOf(x), e.Row.Cells[1].Value));
			// First needs at least one validation per item, so every loaded item is expected to
			// carry one.
			if (summary != null)
				GridViewHelper.SetGridCellValidationImage(e, e.Column.Name, summary.Validations.OrderByDescending(x => x.Type).First().Type);
		}

		async void transferButton_Click(object sender, EventArgs e)
		{
			disableButtons();
			// Only ticked items still in the filtered list are sent: with ten ticked and four of
			// them hidden by a filter, six are transferred.
			var items = _filteredList.Where(x => x.IsSelected).ToList();
			if (items.Count == 0)
			{
				MessageBox.Show($"Hak av for {_itemsName} som skal overføres.", $"Ingen {_itemsName} valgt", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				enableButtons();
				return;
			}

			_flowControl.SuspendFlow();
			transferProgress.Value1 = 0;
			transferProgress.Text = "";
			transferProgress.Visible = true;
			abortTransferButton.Visible = true;
			// A fresh source for each transfer, so a Cancel made during an earlier transfer cannot
			// stop this one.
			_pendingTransfer = new CancellationTokenSource();
			// A Progress<int> created on the UI thread posts its callbacks back to that thread, so
			// the lambda can set the progress bar directly. VacationPayMapper, for example,
			// reports 3 of 4 items as 75.
			var response = await TransferAsync(items, new Progress<int>(percent =>
			{
				transferProgress.Value1 = percent;
				transferProgress.Text = percent + "%";
			}), _pendingTransfer.Token);

			transferProgress.Visible = false;
			abortTransferButton.Visible = false;
			// Success, abort and error each get their own message; an abort shows the transfer's
			// own text, or an empty one when it gave none.
			if (response.IsSuccess)
				MessageBox.Show($"Valgte {_itemsName} er overført.", "Overføring ferdig", MessageBoxButtons.OK, MessageBoxIcon.Information);
			else if (response.IsAborted)
				MessageBox.Show(response.AbortMessage ?? "", "Overførsel avbrutt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else
				MessageBox.Show($"Feil ved overføring av {_itemsName}: " + response.ErrorMessage, "Overførsel avbrutt", MessageBoxButtons.OK, MessageBoxIcon.Stop);

			// The reload shows what is transferred now, and resumes the flow.
			await loadDataAsync();
		}

		/// <summary>
		/// The details are refreshed after the refill because the new data source may have moved
		/// the current row.
		/// </summary>
		void refreshGrids()
		{
			fillListGrid();
			updateDetails();
		}

		public void AttachFlowControl(IFlowControl flowControl)
		{
			_flowControl = flowControl;
		}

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

		/// <summary>
		/// Places a button in the right-hand column at x 1263, sized 142 by 24 and anchored
		/// top-right. y picks its slot: 12, 42, 72, 120 and 180 here, with the progress bar at 150.
		/// </summary>
		static RadButton button(RadButton b, string text, int y, EventHandler click)
		{
			b.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			b.Location = new Point(1263, y);
			b.Size = new Size(142, 24);
			b.Text = text;
			b.Click += click;
			return b;
		}

		/// <summary>
		/// Shared grid setup: the grid fills its parent, rows cannot be added, deleted, reordered
		/// or grouped, and the columns are sized to fill the width.
		/// </summary>
		static RadGridView grid(RadGridView g, float fontSize)
		{
			g.Dock = DockStyle.Fill;
			g.Font = new Font("Segoe UI", fontSize);
			g.MasterTemplate.AllowAddNewRow = false;
			g.MasterTemplate.AllowColumnReorder = false;
			g.MasterTemplate.AllowDeleteRow = false;
			g.MasterTemplate.AllowDragToGroup = false;
			g.MasterTemplate.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
			g.ShowGroupPanel = false;
			g.ShowNoDataText = false;
			return g;
		}

		/// <summary>The layout of EmploymentForm: list and messages on the left, details in the middle, buttons on the right.</summary>
		void InitializeComponent(string title)
		{
			SuspendLayout();
			var listPanel = new Panel { Dock = DockStyle.Fill };
			var filterPanel = new Panel { Dock = DockStyle.Bottom, Height = 26 };
			listFilter.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			listFilter.SetBounds(86, 3, 199, 20);
			errorFilter.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			errorFilter.SetBounds(343, 3, 212, 20);
			hideTransferred.SetBounds(565, 5, 150, 18);
			hideTransferred.Text = "Skjul allerede overførte ";
			filterPanel.Controls.AddRange(new Control[] { new RadLabel { Text = "Filter", Location = new Point(3, 5) }, listFilter,
				new RadLabel { Text = "Feilfilter", Location = new Point(291, 5) }, errorFilter, hideTransferred });
			listPanel.Controls.Add(grid(listGrid, 9F));
			listPanel.Controls.Add(filterPanel);

			var messagePanel = new Panel { Dock = DockStyle.Fill };
			showAllValidations.Dock = DockStyle.Bottom;
			showAllValidations.Text = "Vis alle meldinger ";
			messagePanel.Controls.Add(grid(messageGrid, 9F));
			messagePanel.Controls.Add(showAllValidations);

			splitContainer2.Dock = DockStyle.Fill;
			splitContainer2.Orientation = Orientation.Horizontal;
			splitContainer2.Panel1.Controls.Add(listPanel);
			splitContainer2.Panel2.Controls.Add(messagePanel);
			splitContainer2.Size = new Size(726, 566);
			splitContainer2.SplitterDistance = 370;

			grid(detailsGrid, 9.75F).MasterTemplate.ShowColumnHeaders = false;
			detailsGrid.MasterTemplate.ShowRowHeaderColumn = false;
			detailsGrid.MasterTemplate.AllowEditRow = false;
			splitContainer1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			splitContainer1.SetBounds(12, 12, 1227, 566);
			splitContainer1.Panel1.Controls.Add(splitContainer2);
			splitContainer1.Panel2.Controls.Add(detailsGrid);
			splitContainer1.SplitterDistance = 726;

			transferProgress.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			transferProgress.SetBounds(1263, 150, 142, 24);
			transferProgress.Visible = false;
			abortTransferButton.Visible = false;

			ClientSize = new Size(1426, 590);
			Controls.AddRange(new Control[] {
				button(selectButton, "Velg alle gyldige i listen", 12, (s, e) => { ValidationFilter.SelectValidItems(_filteredList); GridViewHelper.RefreshGrid(listGrid, _filteredList, 1); }),
				button(unselectButton, "Opphev valgte i listen", 42, (s, e) => { ValidationFilter.UnselectAllItems(_filteredList); GridViewHelper.RefreshGrid(listGrid, _filteredList, 1); }),
				button(unselectAllButton, "Opphev alle valgte", 72, (s, e) => { ValidationFilter.UnselectAllItems(_list); GridViewHelper.RefreshGrid(listGrid, _filteredList, 1); }),
				button(transferButton, "Overfør til Alridor lønn", 120, transferButton_Click),
				transferProgress,
				button(abortTransferButton, "Avbryt overføring", 180, (s, e) => _pendingTransfer.Cancel()),
				splitContainer1 });
			Text = title;

			listGrid.CellFormatting += listGrid_CellFormatting;
			listGrid.CurrentRowChanged += (s, e) => updateDetails();
			messageGrid.CellFormatting += (s, e) => GridViewHelper.SetGridCellValidationImage(e, "Message", (ValidationResultType)e.Row.Cells[0].Value);
			detailsGrid.CellFormatting += (s, e) => { e.CellElement.DrawBorder = false; e.CellElement.DrawFill = false; };
			detailsGrid.RowFormatting += (s, e) => { e.RowElement.DrawFill = false; e.RowElement.DrawBorder = false; };
			listFilter.SelectedIndexChanged += (s, e) => { errorFilter.Enabled = ValidationFilter.IsErrorFilterApplicable(listFilter.SelectedIndex); refreshGrids(); };
			errorFilter.SelectedIndexChanged += (s, e) => { if (!_ignoreErrorFiltering) refreshGrids(); };
			hideTransferred.ToggleStateChanged += (s, e) => refreshGrids();
			showAllValidations.ToggleStateChanged += (s, e) => fillMessageGrid(getCurrentSummary());
			Shown += async (s, e) => await loadDataAsync();
			ResumeLayout(false);
		}
	}
}
