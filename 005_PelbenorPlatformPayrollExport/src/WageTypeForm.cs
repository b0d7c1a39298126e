/*
 * Adds a platform wage-type picker and an include-unused option to the shared list page. Moving to
 * a row shows the linked platform wage type of that V3 wage type in the picker. Choosing another
 * one saves the link through WageTypeMapper at once and swaps in the reloaded summary.
 * _showingCurrent marks the picker changes the code makes itself, so only the user's choices are
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI;

namespace Pelbenor.Platform.PayrollExport
{
	/// <summary>
	/// Wizard page that matches the V3 wage types to the platform's: the platform wage type chosen
	/// for the current V3 wage type is saved as its link at once. Transfer updates the name and
	/// accounts of the ticked matched platform wage types from V3.
	/// </summary>
	public class WageTypeForm : ValidatedListForm<WageTypeSummary>
	{
		readonly WageTypeMapper _mapper;
		readonly RadDropDownList platformWageType = new RadDropDownList();
		readonly RadCheckBox includeUnused = new RadCheckBox();
		bool _showingCurrent;

		public WageTypeForm(WageTypeMapper mapper) : base("lønnsarter", "Lønnsarter")
		{
			_mapper = mapper;
			transferButton.Text = "Oppdater lønnsarter";
			platformWageType.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			platformWageType.Anchor = includeUnused.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			platformWageType.SetBounds(1263, 250, 142, 20);
			includeUnused.SetBounds(1263, 290, 150, 18);
			includeUnused.Text = "Vis også ubrukte";
			Controls.Add(new RadLabel { Text = "Lønnsart i Alridor lønn", Location = new Point(1263, 230), Anchor = AnchorStyles.Top | AnchorStyles.Right });
			Controls.Add(platformWageType);
			Controls.Add(includeUnused);
			// Added after the base constructor's own CurrentRowChanged handler, so the details are
			// refreshed before the picker shows the match.
			listGrid.CurrentRowChanged += (s, e) => showCurrentMatch();
			platformWageType.SelectedIndexChanged += (s, e) => saveMatch();
			// Toggling the option reloads the whole list, which also clears every tick.
			includeUnused.ToggleStateChanged += async (s, e) => await loadDataAsync();
		}

		protected override async Task<List<WageTypeSummary>> LoadListAsync()
		{
			var list = await _mapper.GetSummaryListAsync(includeUnused.ToggleState == ToggleState.On ? WageTypeMapper.Filter.IncludeUnused : WageTypeMapper.Filter.ExcludeUnused);
			// Rebinding the picker can change its selection; the flag keeps saveMatch from
			// treating that as the user's choice.
			_showingCurrent = true;
			platformWageType.DisplayMember = nameof(WageTypeNumberAndName.NumberAndName);
			platformWageType.ValueMember = nameof(WageTypeNumberAndName.ID);
			platformWageType.DataSource = _mapper.GetPlatformWageTypeList();
			_showingCurrent = false;
			return list;
		}

		void showCurrentMatch()
		{
			var summary = getCurrentSummary();
			if (summary == null) return;
			_showingCurrent = true;
			// summary.ID is the ID of the linked platform wage type, matched against the picker's
			// ID value member.
			platformWageType.SelectedValue = summary.ID;
			_showingCurrent = false;
		}

		void saveMatch()
		{
			var summary = getCurrentSummary();
			// Saves only a real change. If the V3 wage type is linked to ID 12, picking 12 again
			// does nothing, while picking 15 stores 15 for its V3Id and reloads only that summary.
			if (_showingCurrent || summary == null || platformWageType.SelectedValue == null || (int)platformWageType.SelectedValue == summary.ID) return;
			_mapper.SetWageTypeID(summary.V3Id, (int)platformWageType.SelectedValue);
			replaceItem(summary, _mapper.GetSummary(summary.V3Id));
		}

		/// <summary>
		/// The V3 wage type ID is the key, so it is added as the first column.
		/// </summary>
		protected override object KeyOf(WageTypeSummary item) => item.V3Id;

		protected override void AddListColumns()
		{
			addColumn(nameof(WageTypeSummary.V3Id), "Lønnsart V3", 10);
			addColumn(nameof(WageTypeSummary.V3TypeName), "Lønnsartsnavn V3", 30);
			addColumn(nameof(WageTypeSummary.WageTypeNumber), "Lønnsart Alridor", 10);
			addColumn(nameof(WageTypeSummary.WageTypeName), "Lønnsartsnavn Alridor", 30);
		}

		protected override Dictionary<string, string> GetDetails(WageTypeSummary item) => item.ToDictionary();

		protected override Task<APIResponse> TransferAsync(List<WageTypeSummary> items, IProgress<int> progress, CancellationToken cancelFlag)
			=> _mapper.UpdateWageTypes(items, progress, cancelFlag);
	}
}
