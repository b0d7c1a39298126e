/*
 * Binds the shared list page to VacationPayMapper, which does the loading, validation and
 * transfer, so the lines are loaded and validated before any transfer can run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Pelbenor.Platform.PayrollExport
{
	/// <summary>
	/// Wizard page that lists each employee's vacation-pay base of the V3 year and transfers the
	/// ticked valid ones to the platform.
	/// </summary>
	public class VacationPayForm : ValidatedListForm<VacationPayLine>
	{
		readonly VacationPayMapper _mapper;

		public VacationPayForm(VacationPayMapper mapper) : base("feriepengegrunnlag", "Feriepengegrunnlag")
		{
			_mapper = mapper;
		}

		protected override Task<List<VacationPayLine>> LoadListAsync() => _mapper.GetSummaryListAsync();

		/// <summary>
		/// The employee number is the key and must be the first added column, because the base
		/// class matches rows through grid column 1. The query groups by EmpNo, so each employee
		/// has one line.
		/// </summary>
		protected override object KeyOf(VacationPayLine item) => item.EmployeeNumber;

		protected override void AddListColumns()
		{
			addColumn(nameof(VacationPayLine.EmployeeNumber), "Ansattnr", 10);
			addColumn(nameof(VacationPayLine.Name), "Ansattnavn", 30);
			addColumn(nameof(VacationPayLine.Year), "Opptjeningsår", 10);
			// Because a format is given, the column is right-aligned; N2 shows two decimals with
			// group separators.
			addColumn(nameof(VacationPayLine.ManualVacationPayBase), "Feriepengegrunnlag", 15, "{0:N2}");
		}

		protected override Dictionary<string, string> GetDetails(VacationPayLine item) => item.ToDictionary();

		protected override Task<APIResponse> TransferAsync(List<VacationPayLine> items, IProgress<int> progress, CancellationToken cancelFlag)
			=> _mapper.TransferVacationPayLinesAsync(items, progress, cancelFlag);
	}
}
