/*
 * Builds aga report data for the context's year and a set of pay months, and sums withheld tax,
 * finance tax and utleggstrekk over those months. GetAgaData queries bases summed per
 * organization, municipality, tax region and rates. It splits each summed row into separate report
 * rows for refund, pension, special rate, the remaining base and the second rate, then appends
 * Svalbard rows from a second query. Each row's municipality is resolved through fallbacks, and
 * its name comes from a lookup query. The string overloads parse a comma-separated month list and
 * delegate to the int[] overloads, which all query through the context captured in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CastingClass = pelbenor.edag.lps.MyExtensionSupport;
using Pelbenor.BizFactory;


namespace pelbenor.lps.agarate
{
    public class ReportData
    {
        /// <summary>
        /// COLLATE database_default is placed on both sides of string comparisons between tables
        /// from different databases, so SQL Server compares them in the current database's default
        /// collation instead of raising a collation conflict.
        /// </summary>
        public const string c_c = " COLLATE database_default ";
        /// <summary>
        /// The context is captured once in the constructor, and every query in this class runs
        /// through it.
        /// </summary>
        private PelbenorContextSingleton _us;
        public ReportData()
        {
            _us = PelbenorContextSingleton.Get();
        }
        public DataTable GetAgaData(string periods)
        {
            // "1,2,3" becomes {1,2,3}. int.Parse accepts surrounding spaces but throws on an empty
            // entry such as a trailing comma.
            int[] period_list = periods
                .Split(new char[] { ',' })
                .Select<string, int>(x => int.Parse(x))
                .ToArray<int>();

            DataTable dtt = new DataTable();
            dtt = this.GetAgaData(period_list);

            // Clone copies only the schema. Changing DataType is allowed here because the clone
            // has no rows yet.
            DataTable _table = dtt.Clone();

            foreach (DataColumn clmn in _table.Columns)
            {
                clmn.DataType = typeof(string);
            }

            foreach (DataRow row in dtt.Rows)
            {
                DataRow _newRow = _table.NewRow();

                for (int i = 0; i < dtt.Columns.Count; i++)
                {

                    // Empty values become "0", including DBNull, whose ToString is empty. An unset
                    // flag such as is_refund therefore shows "0", and a set one shows "True".
                    if (row[i].ToString() == string.Empty) _newRow[i] = "0"; else _newRow[i] = row[i].ToString();
                }
                _table.Rows.Add(_newRow);
            }
            return _table;
        }
        /// <summary>
        /// Returns typed rows with one flag column marking each row's kind. Flags that are never
        /// set stay DBNull rather than false.
        /// </summary>
        public DataTable GetAgaData(int[] periods)
        {
            string sql = "Select A.orgno";
            sql += ", LOC.MunicipalNo,  IsNull(AmbulantMunicipalNo,'') AS AmbulantMunicipalNo";
            sql += ", A.TaxRegion";
            sql += ", IsNull(Rate,0) AS Rate, IsNull(Rate2,0) AS Rate2, isnull(specialrate, 0) as specialrate";
            sql += ",SUM(A.BaseValue) AS BaseAmount";
            sql += ",SUM(BaseValue2) AS BaseAmount2";
            sql += ",SUM(BaseRefund) AS BaseRefund, SUM(BasePension) AS BasePension";
            sql += " FROM y..LN_Aga A INNER JOIN y..LN_TransBatch B ON A.batchid=B.id";
            sql += " LEFT JOIN c..LN_Localization LOC ON A.orgno " + c_c + " = LOC.OrgNo " + c_c + "";

            // Year comes from the context. The months are compared with the month of the batch's
            // pay date, not with the aga year.
            sql += " Where agaYear = " + _us.Year.ToString() + " And MONTH(b.datepay) IN ";

            string s = "";
            // {1,2,3} is joined to "1,2,3" and wrapped in parentheses below. The same
            // unparenthesized string s is later handed to AddSvalbardAGAFoundation.
            foreach (int period in periods)
            {
                if (String.IsNullOrEmpty(s))
                    s = period.ToString() + "";
                else
                    s = s + "," + period.ToString();
            }

            sql = sql + "(" + s + ")";

            sql += " AND (NOT A.TaxRegion=6)";
            // The grouping repeats every non-aggregated select expression, so each result row is
            // one organization, municipality, region and rate combination with its bases summed.
            sql += " GROUP BY A.orgno";
            sql += " , LOC.MunicipalNo, IsNull(AmbulantMunicipalNo,'')";
            sql += " , A.TaxRegion, IsNull(Rate,0), IsNull(Rate2,0), isnull(specialrate,0)";

            DataTable dtt;
            _us.RunSqlQuery(sql, out dtt);

            DataTable _datatable = new DataTable();
            _datatable.Columns.AddRange(new DataColumn[]{
                new DataColumn("orgno",typeof(string))
                ,new DataColumn("municipalno",typeof(string))
                ,new DataColumn("municipalname",typeof(string))
                ,new DataColumn("taxregion",typeof(int))
                ,new DataColumn("is_utr1",typeof(bool))
                ,new DataColumn("is_utl1",typeof(bool))
                ,new DataColumn("is_utl2",typeof(bool))
                ,new DataColumn("is_refund",typeof(bool))
                ,new DataColumn("is_pension",typeof(bool))
                ,new DataColumn("is_baseamount",typeof(bool))
                ,new DataColumn("value",typeof(decimal))
                ,new DataColumn("rate",typeof(decimal))
                ,new DataColumn("rate_percent",typeof(decimal))
                ,new DataColumn("aga",typeof(decimal))
            });

            // The client municipality is looked up once, before the loop, and serves as the last
            // fallback for every row.
            string sMuni = GetClientMunicipalNo();

            foreach (DataRow r in dtt.Rows)
            {
                DataRow _newRow;
                decimal rate = CastingClass.GetSafeDecimal(r["rate"]);//aga sats
                decimal rate2 = CastingClass.GetSafeDecimal(r["rate2"]);//2-satsen/aga sats
                decimal baseAmount = CastingClass.GetSafeDecimal(r["baseamount"]);
                decimal baseAmount2 = CastingClass.GetSafeDecimal(r["baseamount2"]);
                decimal baserefund = CastingClass.GetSafeDecimal(r["baserefund"]); // tilbakebetaling
                decimal basepension = CastingClass.GetSafeDecimal(r["basepension"]); // pensjonister
                int taxregion = CastingClass.GetSafeInt(r["taxregion"]);
                string orgno = helper.ts(r["orgno"]); // orgnr på arbeidsgiver
                // An empty orgno is replaced with GetClientOrgno's value.
                if (String.IsNullOrEmpty(orgno))
                    orgno = GetClientOrgno();

                // Municipality precedence is AmbulantMunicipalNo, then the employer's localization
                // MunicipalNo, then the client municipality. Any value that GetSafeInt turns into
                // 0 counts as missing.
                string municipalNo = r["AmbulantMunicipalNo"].ToString();
                if (CastingClass.GetSafeInt(municipalNo) == 0)
                    municipalNo = r["municipalno"].ToString(); // kommune på arbeidsgiver
                if (CastingClass.GetSafeInt(municipalNo) == 0)
                    municipalNo = sMuni;
                // This runs one name lookup query per summed row.
                string municipalname = GetMunicipalName(municipalNo);

                // Region 101 is reported as region 0. Its refund and main rows get is_utr1 and
                // is_utl1 instead of is_refund and is_baseamount.
                bool special_ut_region1 = false;
                if (taxregion == 101)
                {
                    special_ut_region1 = true;
                    taxregion = 0;
                }
                /// Legg til tilbakebetaling som egen post
                if (baserefund != decimal.Zero)
                {
                    // Refund and pension are subtracted before the main row is built, so the main
                    // row carries only the remainder. For example, base 100000 with refund 10000
                    // and pension 20000 leaves a main value of 70000, which at rate 14.1 gives aga
                    // 9870.
                    baseAmount -= baserefund;
                    _newRow = _datatable.NewRow();
                    _newRow["orgno"] = orgno;
                    _newRow["municipalno"] = municipalNo;
                    _newRow["municipalname"] = municipalname;
                    if (special_ut_region1)
                        _newRow["is_utr1"] = true;
                    else
                        _newRow["is_refund"] = true;
                    _newRow["taxregion"] = taxregion;
                    _newRow["value"] = CastingClass.GetSafeSKDInt(baserefund);
                    // Rate is held as a percentage. rate_percent is the fraction, so 14.1 becomes
                    // 0.141, and aga is base × rate / 100.
                    _newRow["rate_percent"] = rate / 100;
                    _newRow["aga"] = CastingClass.GetSafeSKDInt(baserefund * rate / 100);
                    _datatable.Rows.Add(_newRow);
                }

                /// Legg til pensjonister som egen post
                if (basepension != decimal.Zero)
                {
                    baseAmount -= basepension;
                    _newRow = _datatable.NewRow();
                    _newRow["orgno"] = orgno;
                    _newRow["municipalno"] = municipalNo;
                    _newRow["municipalname"] = municipalname;
                    _newRow["is_pension"] = true;
                    _newRow["taxregion"] = taxregion;
                    _newRow["value"] = CastingClass.GetSafeSKDInt(basepension);
                    // Here rate is stored as is, like every other row.
                    _newRow["rate"] = rate;
                    _newRow["rate_percent"] = rate / 100;
                    _newRow["aga"] = CastingClass.GetSafeSKDInt(basepension * rate / 100);
                    _datatable.Rows.Add(_newRow);
                }

                // 2-sats
                if (CastingClass.GetSafeDecimal(r["specialrate"]) != decimal.Zero)
                {
                    _newRow = _datatable.NewRow();
                    _newRow["orgno"] = orgno;
                    _newRow["municipalno"] = municipalNo;
                    _newRow["municipalname"] = municipalname;
                    _newRow["is_utl2"] = true;
                    _newRow["taxregion"] = taxregion;
                    _newRow["value"] = CastingClass.GetSafeSKDInt(baserefund);
                    _newRow["rate"] = rate;
                    _newRow["rate_percent"] = rate / 100;
                    _newRow["aga"] = CastingClass.GetSafeDecimal(r["specialrate"]);
                    _datatable.Rows.Add(_newRow);
                }
                // The main row is always filled, but it is kept only when its converted value is
                // non-zero.
                _newRow = _datatable.NewRow();
                _newRow["orgno"] = orgno;
                _newRow["municipalno"] = municipalNo;
                _newRow["municipalname"] = municipalname;
                _newRow["taxregion"] = taxregion;
                if (special_ut_region1)
                    _newRow["is_utl1"] = true;
                else
                    _newRow["is_baseamount"] = true;
                _newRow["value"] = CastingClass.GetSafeSKDInt(baseAmount);
                _newRow["rate"] = rate;
                _newRow["rate_percent"] = rate / 100;
                _newRow["aga"] = CastingClass.GetSafeSKDInt(baseAmount * rate / 100);

                if (CastingClass.GetSafeSKDInt(baseAmount) != decimal.Zero)
                    _datatable.Rows.Add(_newRow);

                // Legg til 2-satsen som egen record
                if (baseAmount2 != decimal.Zero)
                {
                    _newRow = _datatable.NewRow();
                    _newRow["orgno"] = orgno;
                    _newRow["municipalno"] = municipalNo;
                    _newRow["municipalname"] = municipalname;
                    _newRow["taxregion"] = taxregion;
                    _newRow["is_baseamount"] = true;
                    _newRow["value"] = CastingClass.GetSafeSKDInt(baseAmount2);
                    _newRow["rate"] = rate2;
                    _newRow["rate_percent"] = rate2 / 100;
                    _newRow["aga"] = CastingClass.GetSafeSKDInt(baseAmount2 * rate2 / 100);
                    _datatable.Rows.Add(_newRow);
                }
            }
            // The Svalbard rows are added to the same table, using the joined month string built
            // for the main query.
            _datatable = AddSvalbardAGAFoundation(s, _datatable);

            return _datatable;
        }

        /// <summary>
        /// The filter keeps only digits and commas, so "1, 2" becomes "1,2" and null becomes an
        /// empty list. One row is added per organization whose summed total is non-zero, for
        /// transaction types with skavgregel 3 and grl_aga 0 (or null). Each row gets municipality
        /// 2100 named Svalbard, region 5, and zero rate and aga.
        /// </summary>
        public DataTable AddSvalbardAGAFoundation(string periodstring, DataTable dbt)
        {
            string periodlist = new string((periodstring ?? "").Where(c => char.IsDigit(c) || c == ',').ToArray());

            string sqlUFUF = "select sum(total), EMP.orgno , ED.orgno from y..ln_trans T inner join y..ln_transtype TP on T.TransType = TP.ID ";
            sqlUFUF += "left join y..ln_employeedetails ED on T.empno = ED.id ";
            sqlUFUF += "left join c..ln_employment EMP on T.employmentid = EMP.id ";
            sqlUFUF += "left join y..ln_transbatch TB on T.Batchid = TB.id where month(TB.datepay) IN(" + periodlist + ") and tp.skavgregel = 3 ";
            sqlUFUF += "and isnull(tp.grl_aga,0) = 0 group by EMP.orgno , ED.orgno ";

            DataTable dt;
            _us.RunSqlQuery(sqlUFUF, out dt);
            // Rows are read only when the query produced a table and ContainsData accepts it.
            if (dt != null && CastingClass.ContainsData(dt))
            {
                foreach (DataRow r in dt.Rows)
                {
                    if (CastingClass.GetSafeDecimal(r[0]) != 0)
                    {
                        DataRow _newRow = dbt.NewRow();
                        // The employment's orgno is preferred. When it is empty or only
                        // whitespace, the employee-details orgno is used.
                        if (String.IsNullOrEmpty(r[1].ToString().Trim()))
                            _newRow["orgno"] = r[2].ToString();
                        else
                            _newRow["orgno"] = r[1].ToString();
                        _newRow["municipalno"] = "2100";
                        _newRow["municipalname"] = "Svalbard";
                        _newRow["taxregion"] = 5;
                        _newRow["is_baseamount"] = true;
                        // The raw summed total is stored as the value.
                        _newRow["value"] = r[0];
                        _newRow["rate"] = 0;
                        _newRow["rate_percent"] = 0;
                        _newRow["aga"] = (0);
                        dbt.Rows.Add(_newRow);
                    }
                }
            }
            return dbt;
        }
        /// <summary>
        /// Parses the month list the same way as GetAgaData and delegates to the int[] overload.
        /// </summary>
        public decimal GetSumTax(string periods)
        {
            int[] period_list = periods
                .Split(new char[] { ',' })
                .Select<string, int>(x => int.Parse(x))
                .ToArray<int>();

            return this.GetSumTax(period_list);
        }
        /// <summary>
        /// Parses the month list and delegates to GetSumFinanceTax.
        /// </summary>
        public decimal GetSumFinanmceTax(string periods)
        {
            int[] period_list = periods
                .Split(new char[] { ',' })
                .Select<string, int>(x => int.Parse(x))
                .ToArray<int>();
            return this.GetSumFinanceTax(period_list);
        }

        public decimal GetSumFinanceTax(int[] periods)
        {

            string sql = "select Sum(Financetax) as Fintax from y..ln_transbatch where month(DatePay) IN ";

            // Here s carries the opening parenthesis itself, and the closing one is appended
            // afterwards, so {3,4} yields "(3,4)".
            string s = "";
            foreach (int period in periods)
            {
                if (String.IsNullOrEmpty(s))
                    s = "(" + period.ToString() + "";
                else
                    s = s + "," + period.ToString();
            }
            sql = sql + s + ")";

            // The summed Financetax of batches paid in the given months is returned through
            // RunSingleResultSqlQuery, with 0 passed as its second argument.
            return _us.RunSingleResultSqlQuery<decimal>(sql, 0);
        }
        /// <summary>
        /// Sums the totals of transactions whose type's GF directive has EDAGType forskuddstrekk,
        /// in batches paid in the given months.
        /// </summary>
        public decimal GetSumTax(int[] periods)
        {

            string sql = "select sum(total) ";
            sql += " from y..ln_trans T inner join y..ln_transtype TP on T.transtype = TP.ID inner join y..LN_GFDirective G on TP.EDAGGF_Code = G.GFCode where ";
            sql += " G.EDAGType " + c_c + " = 'forskuddstrekk' " + c_c + " and T.BatchID in (select id from y..ln_transbatch  where month(datepay) IN ";

            string s = "";
            foreach (int period in periods)
            {
                if (String.IsNullOrEmpty(s))
                    s = "(" + period.ToString() + "";
                else
                    s = s + "," + period.ToString();
            }
            // The two closing parentheses end the month list and the batch subquery.
            sql = sql + s + "))";

            DataTable dtt;
            _us.RunSqlQuery(sql, out dtt);
            if (CastingClass.ContainsData(dtt))
            {
                try
                {
                    // The sign is flipped, so a stored total of -5000 is reported as 5000. Any
                    // failure reading the value falls through to zero.
                    return CastingClass.GetSafeDecimal(dtt.Rows[0][0]) * -1;
                }
                catch
                {
                    //ok
                }
            }
            return decimal.Zero;
        }
        public decimal GetSumUtleggstrekkSkatt(string periods)
        {
            int[] period_list = periods
                .Split(new char[] { ',' })
                .Select<string, int>(x => int.Parse(x))
                .ToArray<int>();

            return this.GetSumUtleggstrekkSkatt(period_list);
        }
        /// <summary>
        /// Same query and sign flip as GetSumTax, but for transactions whose EDAGType is
        /// utleggstrekk.
        /// </summary>
        public decimal GetSumUtleggstrekkSkatt(int[] periods)
        {

            string sql = "select sum(total) ";
            sql += " from y..ln_trans T inner join y..ln_transtype TP on T.transtype = TP.ID inner join y..LN_GFDirective G on TP.EDAGGF_Code = G.GFCode where ";
            sql += " G.EDAGType " + c_c + " = 'utleggstrekk' " + c_c + " and T.BatchID in (select id from y..ln_transbatch  where month(datepay) IN ";
            //Typen skal mao hete "utleggstrekk";legges til i systemkodene

            string s = "";
            foreach (int period in periods)
            {
                if (String.IsNullOrEmpty(s))
                    s = "(" + period.ToString() + "";
                else
                    s = s + "," + period.ToString();
            }
            sql = sql + s + "))";

            DataTable dtt;
            _us.RunSqlQuery(sql, out dtt);
            if (CastingClass.ContainsData(dtt))
            {
                try
                {
                    // The sign is flipped as in GetSumTax, and a read failure yields zero.
                    return CastingClass.GetSafeDecimal(dtt.Rows[0][0]) * -1;
                }
                catch
                {
                    //ok
                }
            }
            return decimal.Zero;
        }

        /// <summary>
        /// Single quotes are doubled so the number can sit inside a SQL string literal, and null
        /// becomes an empty literal. Returns the first row's first column, or "" when ContainsData
        /// rejects the result.
        /// </summary>
        private string GetMunicipalName(string muni)
        {
            //Henter kommunenavn
            string safeMuni = muni == null ? "" : muni.Replace("'", "''");
            string sql = "select kommunenavn from m..kommune where kommunenr " + c_c + " = '" + safeMuni + "' " + c_c + "";
            DataTable local;
            _us.RunSqlQuery(sql, out local);
            if (CastingClass.ContainsData(local))
                return local.Rows[0][0].ToString();
            return "";
        }

        private string GetClientOrgno()
        {
            return "";
        }
        /// <summary>
        /// Prefers the office municipal number from LN_System. Otherwise it maps the company's
        /// postal code through Postnummer, and returns "" when both lookups give nothing.
        /// </summary>
        private string GetClientMunicipalNo()
        {
            string sql = "SELECT office_municipal_number AS it FROM y..LN_System";
            DataTable dt;
            _us.RunSqlQuery(sql, out dt);
            if (CastingClass.ContainsData(dt))
            {
                return dt.Rows[0][0].ToString();
            }
            sql =
                "SELECT kommunenr AS it FROM utool..Postnummer WHERE postnummer " + c_c +
                "=(select postnr from y..bedrift)" + c_c + "";
            _us.RunSqlQuery(sql, out dt);
            if (CastingClass.ContainsData(dt))
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }
        /// <summary>
        /// Resolves the client municipality number, then runs a second query for its name.
        /// </summary>
        private string GetClientMunicipalName()
        {
            return GetMunicipalName(GetClientMunicipalNo());
        }

    }
}
