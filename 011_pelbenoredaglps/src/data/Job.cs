using System;
using System.Data;
using System.Linq;
using pelbenor.edag.lps;
using pelbenor.lps.agarate;

namespace pelbenor.edag.data
{
    /// <summary>
    /// The V3 payroll data of one period that goes into the A-melding: employees and their employments, leaves and
    /// stays, the period's transactions by A-melding category with their extra information, AGA, and the checks the
    /// integrity test runs. A transaction belongs to the period its batch is paid in (y..LN_TransBatch.DatePay),
    /// once the batch is posted (Status > 0). The host's connection is used; a connection string from the host
    /// names the same databases.
    /// </summary>
    public class Job
    {
        public int period;
        public int year;
        public ReportedLog repLog = new ReportedLog();
        private readonly string _from, _to;

        public Job(int period, int year, string connString)
        {
            this.period = period;
            this.year = year;
            _from = new DateTime(year, period, 1).ToString("yyyy-MM-dd");
            _to = new DateTime(year, period, 1).AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd");
        }

        private const string Active = " CAST({0}StartDate AS DATE) <= @p{1} AND ({0}EndDate IS NULL OR CAST({0}EndDate AS DATE) >= @p{2})";
        private const string EmpOrgNo = "ISNULL(NULLIF(EM.OrgNo,''), ED.OrgNo)";
        private const string Employee = "SELECT DISTINCT {0} AS orgno, E.EmployeeNumber AS employeenumber, E.SosialSecurityNumber AS sosialsecuritynumber,"
            + " E.BirthDate AS birthdate, N.Name AS name, ISNULL(ED.Sailor,0) AS sailor FROM c..tl_Employee E"
            + " LEFT JOIN y..LN_EmployeeDetails ED ON ED.EmpNo = E.EmployeeNumber LEFT JOIN c..c_name N ON N.Id = E.NameId ";
        private const string Employment = "SELECT EM.ID AS id, EM.EmpNo AS empno, " + EmpOrgNo + " AS orgno, EM.arbeidsforhold, EM.StartDate, EM.EndDate AS enddate,"
            + " EM.loennsendring, EM.JobCode AS jobcode, EM.Stat_ServiceStart AS stat_servicestart, EM.RegulativeStep, EM.Standard AS standard, EM.shiptype,"
            + " EM.shipreg, EM.shiparea, EM.Stat_ShiftWork AS stat_Shiftwork, EM.Stat_Paymentform AS stat_paymentform, EM.Work_Percent AS work_percent,"
            + " EM.Work_percent_changed, EM.HoursPerWeek, EM.sluttaarsak, EM.ansettelsesform"
            + " FROM c..LN_Employment EM LEFT JOIN y..LN_EmployeeDetails ED ON ED.EmpNo = EM.EmpNo ";
        private const string Trans = " FROM y..LN_Trans T INNER JOIN y..LN_TransBatch B ON T.BatchID = B.ID INNER JOIN y..LN_TransType TP ON T.TransType = TP.ID ";
        private const string Stay = "SELECT Svalbard_JanMayen, ID AS id, StartDate AS startdate, EndDate AS enddate FROM c..LN_SvalbardStay WHERE EmpNo = @p0 AND ";

        public string getMVAnumber(bool bOnlyNumbers) => Utils.getMVAnumber(bOnlyNumbers);

        public string getReportingMVAnumber(bool bOnlyNumbers) => Utils.getReportingMVAnumber(bOnlyNumbers);

        /// <summary>The sub-entity transactions without an employment are reported on (y..LN_System.SubOrgNo), or "".</summary>
        public string getMVAUnderOrgNumber(bool bOnlyNumbers)
        {
            string org = Db.Value("SELECT TOP 1 SubOrgNo FROM y..LN_System").ts();
            return bOnlyNumbers ? org.OnlyNumbers() : org;
        }

        /// <summary>One row per employee and organisation with an employment running in the period.</summary>
        public DataTable GetEmployees()
            => Db.Query(string.Format(Employee, EmpOrgNo) + " INNER JOIN c..LN_Employment EM ON EM.EmpNo = E.EmployeeNumber WHERE EM.StartDate IS NOT NULL AND"
                + string.Format(Active, "EM.", 0, 1) + " ORDER BY 2", _to, _from);

        public DataTable GetEmployeeDetails(string empno)
            => NullIfEmpty(Db.Query(string.Format(Employee, "ED.OrgNo") + "WHERE E.EmployeeNumber = @p0", empno.GetSafeInt()));

        /// <summary>The employee's employments on the organisation that run in the period.</summary>
        public DataTable GetEmployments(string orgno, int empno)
            => Db.Query(Employment + "WHERE EM.EmpNo = @p0 AND " + EmpOrgNo + " = @p1 AND EM.StartDate IS NOT NULL AND" + string.Format(Active, "EM.", 2, 3)
                + " ORDER BY EM.ID", empno, orgno, _to, _from);

        public DataTable GetEmployment(int id) => NullIfEmpty(Db.Query(Employment + "WHERE EM.ID = @p0", id));

        /// <summary>The employment's leaves that touch the period.</summary>
        public DataTable GetPerms(int empno, int emplId)
            => Db.Query("SELECT ID AS id, LeaveTypeID AS leavetypeid, FromDate AS fromdate, ToDate AS todate, LeavePercent AS leavepercent FROM c..LN_Leave"
                + " WHERE EmpNo = @p0 AND EmploymentID = @p1 AND CAST(FromDate AS DATE) <= @p2 AND (ToDate IS NULL OR CAST(ToDate AS DATE) >= @p3) ORDER BY ID",
                empno, emplId, _to, _from);

        /// <summary>Days at sea in the period: the amounts of transactions whose type counts sailor days (1 on board, 2 without covered expenses).</summary>
        public DataTable GetSailorDays()
            => Db.Query("SELECT T.EmpNo AS empno, TP.sailordays AS sailordaytype, SUM(T.Amount) AS amount" + Trans
                + "WHERE MONTH(B.DatePay) = @p0 AND B.Status > 0 AND ISNULL(TP.sailordays,0) > 0 GROUP BY T.EmpNo, TP.sailordays", period);

        public DataTable GetInternationalID(int empno)
            => Db.Query("SELECT international_ident, ISNULL(international_type,0) AS international_type, international_land FROM c..tl_Employee"
                + " WHERE EmployeeNumber = @p0", empno);

        /// <summary>The pension schemes chosen for the year (see PensionPart).</summary>
        public DataTable GetPensjonsinnretning() => Db.Query("SELECT Identifikator FROM y..EDAG_Pensjonsinnretning ORDER BY Identifikator");

        /// <summary>The period's transactions of one A-melding category (the EDAGType of the type's directive: Lønn, Fradrag, Forskuddstrekk...).</summary>
        public DataTable GetTransactions(string category)
            => Db.Query("SELECT T.ID AS id, T.EmpNo AS empno, T.EmploymentID AS employmentid, T.Total AS total, G.EDAGDescription AS edagdescription,"
                + " TP.skavgregel, G.EDAGBenefit AS edagbenefit, TP.EDAGGF_Code AS edaggf_code, T.StartDate AS startdate, T.EndDate AS enddate,"
                + " ISNULL(TP.AntallNull,0) AS antallnull, TP.PelbenorSystemType AS systemtype, T.Amount AS amount, ISNULL(TP.VacationDeduction,0) AS VacationDeduction"
                + Trans + "INNER JOIN y..LN_GFDirective G ON TP.EDAGGF_Code = G.GFCode"
                + " WHERE MONTH(B.DatePay) = @p0 AND B.Status > 0 AND LOWER(G.EDAGType) = LOWER(@p1) ORDER BY T.EmpNo, T.ID", period, category);

        /// <summary>The extra information registered on a transaction, with the transaction's own columns beside it.</summary>
        public DataTable GetAllTilleggsopplysninger(int transId)
            => Db.Query("SELECT V.FetchFromTransField, V.DataType AS datatype, D.ValueInt, D.ValueMoney, D.ValueDate, D.ValueText,"
                + " V.EDAGSpesification AS edagspesification, D.DirectiveValueName AS name, T.* FROM y..LN_GFData D"
                + " INNER JOIN y..LN_GFDirectiveValue V ON D.DirectiveValueRef = V.Id INNER JOIN y..LN_Trans T ON D.TransRef = T.ID WHERE D.TransRef = @p0", transId);

        /// <summary>
        /// The period's AGA lines per organisation, zone and rate (013's ReportData), with each organisation's own
        /// calculation code (c..LN_Localization.AgaSpecialRule, 0 = the company's) and, for the fixed amount per
        /// person, the number of persons.
        /// </summary>
        public DataTable GetAGA()
        {
            DataTable aga = new ReportData().GetAgaData(new[] { period });
            aga.Columns.Add("aga_special_rule", typeof(int));
            aga.Columns.Add("antall", typeof(int));
            foreach (DataRow r in aga.Rows)
            {
                r["aga_special_rule"] = Db.Value("SELECT TOP 1 AgaSpecialRule FROM c..LN_Localization WHERE OrgNo = @p0", r["orgno"].ts()).GetSafeInt();
                r["antall"] = r["is_utl2"].GetBooleanValue() ? Db.Value("SELECT COUNT(DISTINCT A.EmpNo) FROM y..LN_Aga A INNER JOIN y..LN_TransBatch B ON A.batchid = B.ID"
                    + " WHERE MONTH(B.DatePay) = @p0 AND A.orgno = @p1 AND ISNULL(A.specialrate,0) <> 0", period, r["orgno"].ts()).GetSafeInt() : 0;
            }
            return aga;
        }

        public DataTable GetActiveSvalbardOpphold(int empno, int emplId)
            => Db.Query(Stay + "EmploymentID = @p1 AND" + string.Format(Active, "", 2, 3), empno, emplId, _to, _from);

        public DataTable GetActiveSvalbardOppholdOnOrgnumber(int empno, string orgno)
            => Db.Query(Stay + "OrgNo = @p1 AND" + string.Format(Active, "", 2, 3), empno, orgno, _to, _from);

        public DataTable GetActiveSvalbardOppholdOnDate(int empno, int emplId, DateTime date)
            => Db.Query(Stay + "EmploymentID = @p1 AND" + string.Format(Active, "", 2, 2), empno, emplId, date.ToString("yyyy-MM-dd"));

        public DataTable GetActiveSvalbardOppholdOnOrgOnDate(int empno, string orgno, DateTime date)
            => Db.Query(Stay + "OrgNo = @p1 AND" + string.Format(Active, "", 2, 2), empno, orgno, date.ToString("yyyy-MM-dd"));

        public string GetOrgNumberOnEmployment(int id)
            => Db.Value("SELECT " + EmpOrgNo + " FROM c..LN_Employment EM LEFT JOIN y..LN_EmployeeDetails ED ON ED.EmpNo = EM.EmpNo WHERE EM.ID = @p0", id).ts();

        /// <summary>The employee's tax table number, which net wages are grossed up by.</summary>
        public int GetTableNumber(int empno) => Db.Value("SELECT TaxTable FROM y..LN_EmployeeDetails WHERE EmpNo = @p0", empno).GetSafeInt();

        public int GetFinanceTax() => new ReportData().GetSumFinanceTax(new[] { period }).GetSafeSKDInt();

        public int GetSystemAGACodeInt() => Db.Value("SELECT TOP 1 AgaCode FROM y..LN_System").GetSafeInt();

        /// <summary>The de minimis support received in the period (y..LN_TransBatch.Subsidy).</summary>
        public decimal GetSubsidy()
            => Db.Value("SELECT SUM(Subsidy) FROM y..LN_TransBatch WHERE MONTH(DatePay) = @p0 AND Status > 0", period).GetSafeDecimal();

        /// <summary>Gives each employment the organisation number of its location (c..LN_Localization).</summary>
        public void UpdateEmploymentLocation()
            => Db.Execute("UPDATE c..LN_Employment SET OrgNo = (SELECT L.OrgNo FROM c..LN_Localization L WHERE L.Id = LN_Employment.LocalizationId)"
                + " WHERE LocalizationId IS NOT NULL AND EXISTS (SELECT 1 FROM c..LN_Localization L WHERE L.Id = LN_Employment.LocalizationId)");

        /// <summary>Whether income with this A-melding code triggers AGA and is part of the tax withholding base.</summary>
        public void AgaAndTaxOnCode(string code, ref bool aga, ref bool tax)
        {
            DataTable dt = Db.Query("SELECT ISNULL(EDAGAgaDuty,0) AS aga, ISNULL(EDAGPullDuty,0) AS tax FROM y..LN_GFDirective WHERE GFCode = @p0", code ?? "");
            aga = dt.Rows.Count > 0 && dt.Rows[0]["aga"].GetBooleanValue();
            tax = dt.Rows.Count > 0 && dt.Rows[0]["tax"].GetBooleanValue();
        }

        /// <summary>Pay types used in the month that draw tax (Grl_Tax) while their A-melding code has no withholding duty.</summary>
        public DataTable CheckForIncorrectTaxdrawOnTranstypes(int month)
            => Db.Query("SELECT DISTINCT TP.ID AS id, TP.TypeName AS typename" + Trans + "INNER JOIN y..LN_GFDirective G ON TP.EDAGGF_Code = G.GFCode"
                + " WHERE MONTH(B.DatePay) = @p0 AND B.Status > 0 AND ISNULL(TP.Grl_Tax,0) <> 0 AND ISNULL(G.EDAGPullDuty,0) = 0", month);

        /// <summary>Pay types used in the month without A-melding information (no code, or a code with no directive).</summary>
        public bool CheckPaymentTypes(int month, out DataTable dt)
        {
            dt = Db.Query("SELECT DISTINCT TP.ID AS id, TP.TypeName AS typename" + Trans + "LEFT JOIN y..LN_GFDirective G ON TP.EDAGGF_Code = G.GFCode"
                + " WHERE MONTH(B.DatePay) = @p0 AND B.Status > 0 AND ISNULL(T.Total,0) <> 0 AND G.GFCode IS NULL", month);
            return dt.Rows.Count > 0;
        }

        /// <summary>Counts per earlier period of this year of reportable transactions no sent message holds.</summary>
        public bool CheckForUnreportedTranses(int month, ref DataTable dt) => Unreported("y..", year, month, ref dt);

        /// <summary>The same for all periods of another year (its own database).</summary>
        public bool CheckForUnreportedTransesYear(int year, ref DataTable dt)
        {
            try
            {
                return Unreported("pelbenor_" + Pelbenor.BizFactory.PelbenorContextSingleton.Get().Client + "_" + year + "..", year, 13, ref dt);
            }
            catch (InvalidOperationException)
            {
                return false; // no payroll that year
            }
        }

        private static bool Unreported(string db, int year, int beforeMonth, ref DataTable dt)
        {
            dt = Db.Query(("SELECT COUNT(*) AS antall, MONTH(B.DatePay) AS periode, @p1 AS aar" + Trans + "INNER JOIN y..LN_GFDirective G ON TP.EDAGGF_Code = G.GFCode"
                + " WHERE B.Status > 0 AND MONTH(B.DatePay) < @p0 AND NOT EXISTS (SELECT 1 FROM c..EDAG_MessageRow R INNER JOIN c..EDAG_Message M ON M.ID = R.JobID"
                + " WHERE M.Year = @p1 AND M.ReceiptID > 0 AND R.TableType = @p2 AND R.RowID = T.ID) GROUP BY MONTH(B.DatePay) ORDER BY 2").Replace("y..", db),
                beforeMonth, year, (int)LOG_DBTABLE.trans);
            return dt.Rows.Count > 0;
        }

        private static DataTable NullIfEmpty(DataTable dt) => dt.Rows.Count > 0 ? dt : null;
    }
}
