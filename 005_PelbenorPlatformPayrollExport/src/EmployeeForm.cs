/*
 * Fills the ValidatedListForm base with employees. The list comes from EmployeeMapper's summaries,
 * each row is keyed by its employee number, five columns are shown, and the details are the
 * summary's own dictionary. A transfer hands only the numbers of the given items to the mapper,
 * together with the progress reporter and cancellation token, and returns the mapper's API
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelbenor.Platform.PayrollExport
{
	/// <summary>
	/// Wizard page that lists the V3 employees with their validations and transfers the ticked
	/// valid ones to the platform.
	/// </summary>
	public class EmployeeForm : ValidatedListForm<EmployeeSummary>
	{
		readonly EmployeeMapper _mapper;

		public EmployeeForm(EmployeeMapper mapper) : base("ansatte", "Ansatte")
		{
			_mapper = mapper;
		}

		protected override Task<List<EmployeeSummary>> LoadListAsync() => _mapper.GetSummaryListAsync();

		protected override object KeyOf(EmployeeSummary item) => item.Number;

		protected override void AddListColumns()
		{
			addColumn(nameof(EmployeeSummary.Number), "Ansattnr", 10);
			addColumn(nameof(EmployeeSummary.Name), "Navn", 25);
			addColumn(nameof(EmployeeSummary.SocialSecurityNumber), "Fødselsnr", 15);
			addColumn(nameof(EmployeeSummary.SubEntityName), "Virksomhet", 20);
			addColumn(nameof(EmployeeSummary.BankAccountNumber), "Bankkonto", 15);
		}

		protected override Dictionary<string, string> GetDetails(EmployeeSummary item) => item.ToDictionary();

		protected override Task<APIResponse> TransferAsync(List<EmployeeSummary> items, IProgress<int> progress, CancellationToken cancelFlag)
			=> _mapper.TransferEmployeesAsync(items.Select(x => x.Number).ToList(), progress, cancelFlag);
	}
}
