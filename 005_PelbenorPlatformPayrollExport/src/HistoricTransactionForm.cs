using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelbenor.Platform.PayrollExport
{
	/// <summary>
	/// Wizard page that lists the salary entries of V3's payroll runs and transfers the ticked valid
	/// ones into the platform's transfer run ("Overført fra Pelbenor V3"), made on the first transfer.
	/// </summary>
	public class HistoricTransactionForm : ValidatedListForm<SalaryTransactionSummary>
	{
		readonly HistoricTransactionMapper _mapper;

		public HistoricTransactionForm(HistoricTransactionMapper mapper) : base("historiske lønnsposter", "Historiske lønnsposter")
		{
			_mapper = mapper;
		}

		protected override Task<List<SalaryTransactionSummary>> LoadListAsync() => _mapper.GetSummaryListAsync();

		protected override object KeyOf(SalaryTransactionSummary item) => item.V3Id;

		protected override void AddListColumns()
		{
			addColumn(nameof(SalaryTransactionSummary.V3Id), "Postnr", 10);
			addColumn(nameof(SalaryTransactionSummary.PayrollRunId), "V3 Lønnskjøring", 10);
			addColumn(nameof(SalaryTransactionSummary.EmployeeNumber), "Ansattnr", 10);
			addColumn(nameof(SalaryTransactionSummary.EmployeeName), "Ansattnavn", 25);
			addColumn(nameof(SalaryTransactionSummary.V3TransType), "V3 Lønnsart", 10);
			addColumn(nameof(SalaryTransactionSummary.Amount), "Antall", 10, "{0:N2}");
			addColumn(nameof(SalaryTransactionSummary.Rate), "Sats", 10, "{0:N2}");
			addColumn(nameof(SalaryTransactionSummary.Sum), "Beløp", 10, "{0:N2}");
		}

		protected override Dictionary<string, string> GetDetails(SalaryTransactionSummary item) => _mapper.GetTransactionDetails(item);

		protected override async Task<APIResponse> TransferAsync(List<SalaryTransactionSummary> items, IProgress<int> progress, CancellationToken cancelFlag)
		{
			// The entries go into one transfer run: the one already on the platform, else a new one.
			if (!_mapper.ExistsTransferPayrollRunId())
			{
				var run = await _mapper.MakePayrollRun();
				if (!run.IsSuccess)
					return run;
			}
			return await _mapper.TransferTransactionsAsync(items.Select(x => x.V3Id).ToList(), progress, cancelFlag);
		}
	}
}
