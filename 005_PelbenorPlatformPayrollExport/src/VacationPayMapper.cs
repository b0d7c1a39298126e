using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.BizFactory;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    /// <summary>
    /// Reads each employee's vacation-pay base of the V3 year (the sum of the paid salary entries
    /// whose wage type is a base for vacation pay) and sends the selected ones to the platform's
    /// vacation-pay lines. GetSummaryListAsync must run first, as on the other pages.
    /// </summary>
    public class VacationPayMapper
    {
        private readonly PlatformConfiguration _configuration;
        private readonly CommonEntities _commonEntities;
        private readonly VacationPayValidator _validator;
        // The year whose salary entries earn the vacation pay: the host context's year.
        private readonly int _year;
        private List<VacationPayLine> _lines = new List<VacationPayLine>();

        public string CompanyName => _configuration.GetCompanyName();

        public VacationPayMapper(object v3Context, PlatformConfiguration configuration, CommonEntities commonEntities, VacationPayValidator validator)
        {
            _year = Convert.ToInt32(((dynamic)v3Context).Year);
            _configuration = configuration;
            _commonEntities = commonEntities;
            _validator = validator;
        }

        public async Task<List<VacationPayLine>> GetSummaryListAsync()
        {
            // The validator's rules read the platform's employees and vacation-pay lines.
            await _commonEntities.LoadAsync<Employee>();
            await _commonEntities.LoadAsync<VacationPayLine>();
            _lines = getV3VacationPayLines();
            _lines.ForEach(x => x.Validations = _validator.Validate(x));
            return _lines;
        }

        /// <summary>
        /// Sends the lines one at a time and stops at the first failed response, as the other
        /// pages' transfers do.
        /// </summary>
        public async Task<APIResponse> TransferVacationPayLinesAsync(List<VacationPayLine> lines, IProgress<int> progress, CancellationToken cancelFlag)
        {
            int count = 0;
            foreach (var line in lines)
            {
                if (cancelFlag.IsCancellationRequested)
                {
                    return APIResponse.Abort($"Overføring avbrutt etter overføring av {count} feriepengegrunnlag.");
                }
                count++;
                progress.Report(count * 100 / lines.Count);
                var response = await _configuration.GetSession().SendIgnoreNulls(line, "api/biz/vacationPayLines", "post");
                if (!response.IsSuccess)
                {
                    return response;
                }
            }
            return APIResponse.Ok();
        }

        private List<VacationPayLine> getV3VacationPayLines()
        {
            if (!PelbenorContextSingleton.Get().RunSqlQuery(getSql(), out DataTable table))
            {
                throw new Exception("Feil ved henting av feriepengegrunnlag i V3: " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse") + ".");
            }

            var employees = _commonEntities.GetEntityList<Employee>();
            return table.AsEnumerable().Select(row => new VacationPayLine
            {
                EmployeeNumber = DataRowParser.GetInt(row, "EmpNo"),
                Name = DataRowParser.GetString(row, "Name"),
                EmployeeID = employees.FirstOrDefault(e => e.EmployeeNumber == DataRowParser.GetInt(row, "EmpNo"))?.ID ?? 0,
                ManualVacationPayBase = row["VacationPayBase"] is DBNull ? 0m : Convert.ToDecimal(row["VacationPayBase"]),
                Year = _year
            }).ToList();
        }

        private static string getSql()
        {
            return @"select t.EmpNo, n.Name, sum(t.Total) VacationPayBase
                from y..LN_Trans t
                inner join y..LN_TransType tt on t.TransType collate Danish_Norwegian_CI_AS = tt.ID collate Danish_Norwegian_CI_AS
                inner join y..LN_TransBatch b on t.BatchId = b.ID
                left join c..tl_Employee e on t.EmpNo = e.EmployeeNumber
                left join c..c_name n on e.NameId = n.Id
                where isnull(tt.Grl_Vacation, 0) <> 0 and b.Status > 0
                group by t.EmpNo, n.Name
                order by t.EmpNo";
        }
    }
}
