/*
 * Builds one monthly employer report (a-melding) as a CXmlEdag object tree on a BackgroundWorker
 * thread. It pulls employees, employments, transactions and employer tax rows from the Job data
 * layer and places each under the organisation (Virksomhet) and income recipient it belongs to.
 * OnDoWork runs a fixed sequence of phases, each an Add* method that returns false on failure,
 * checks CancellationPending between phases and publishes progress through statusString and
 * ReportProgress. Most transaction phases find or create their recipient through GetEmployeeNode,
 * so recipients missing after AddEmployees are created on demand. Employees, employments, leaves,
 * transactions and Svalbard stays added outside a test run are recorded in the job's message log
 * through AddAbEntry; errors go out through the errorHandler event and, when enabled, a temp log
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using pelbenor.edag.data;
using pelbenor.edag.xml;

namespace pelbenor.edag.lps
{
    /// <summary>
    /// Runs the export as a BackgroundWorker. Callers construct it with the period, year and
    /// options, subscribe to errorHandler and informationHandler, and start it; the
    /// BackgroundWorker then calls OnDoWork on a worker thread to fill edag. When the run ends, the
    /// built tree is read from edag and the problems the user may choose to ignore are read from
    /// error.
    /// </summary>
    public class ExportRunner : BackgroundWorker
    {
        /// <summary>
        /// First year in which AddEmployment stops writing avloenningstype. Employments in earlier
        /// years still get it when the payment form column is not null.
        /// </summary>
        private const int AVLONNINGSTYPE_OBSOLETE = 2019;

        private string _lang = null;
        /// <summary>
        /// Job for the requested period and year. It supplies the database queries used here and
        /// holds repLog, the message log that provides the job id and the replaced message id and
        /// receives the AddAbEntry records.
        /// </summary>
        private Job m_data = null;
        object _us = null;
        /// <summary>
        /// Log file writer, created by Log on its first call that has logging enabled and reused
        /// after that.
        /// </summary>
        LogWriter lw = null;
        /// <summary>
        /// True for a test run. The message id then becomes PROVE, and InstanceAbClass and
        /// AddAbEntry do nothing, so nothing is written to the message log.
        /// </summary>
        bool bTestRunner = false;
        /// <summary>
        /// Optional text placed in front of the job id when meldingsId is built; null means the
        /// bare id is used.
        /// </summary>
        string _prefix;
        bool _cancelled = false;
        string _statusString = "";
        bool _agaRebuild = false;
        /// <summary>
        /// Whether this message replaces the last valid one of the period. The constructor reads it
        /// to fill replaces, and OnDoWork reads it to set erstatterMeldingsId.
        /// </summary>
        bool _replacePrev = false;
        /// <summary>
        /// Created in the constructor. The statusString setter locks on it so that the text and the
        /// statusChanged flag change together.
        /// </summary>
        object _lock = null;

        /// <summary>
        /// Maps leave type ids 1 to 6 to the description text for the given year. Before 2018, ids
        /// 3 to 6 all map to the generic permisjon text; from 2018 on, each id has its own specific
        /// description. A new dictionary is built on each call, so callers can change the result
        /// without affecting later calls.
        /// </summary>
        public static Dictionary<int, string> AllowedPerms(int year)
        {
            if (year<2018)
            {
                return new Dictionary<int, string>()
                {
                    { 1,"permisjon"},
                    { 2,"permittering"},
                    { 3,"permisjon"},
                    { 4,"permisjon"},
                    { 5,"permisjon"},
                    { 6,"permisjon"}
                };
            } else
            {
                return new Dictionary<int, string>()
                {
                    { 1,"permisjon"},
                    { 2,"permittering"},
                    { 3,"permisjonMedForeldrepenger"},
                    { 4,"permisjonVedMilitaertjeneste"},
                    { 5,"utdanningspermisjon"},
                    { 6,"velferdspermisjon"}
                };
            }
        }

        string m_user = null;
        /// <summary>
        /// Whether OnDoWork runs the CheckEmployees phase. It comes from the check argument of the
        /// constructor, which defaults to true.
        /// </summary>
        bool m_bcheck = false;
        /// <summary>
        /// Previous period's delivered message, filled lazily by LoadPreviousAmelding and reused by
        /// CheckEmployees. Msg stays null when there is no such message, when it could not be read,
        /// or when skipPreviousMsgCheck is set.
        /// </summary>
        private PreviousMessage m_prevAmld;
        /// <summary>
        /// List of errors to report, which can in some cases be ignored by user
        /// </summary>
        public List<ErrorInformation> error = null;
        
        /// <summary>
        /// Stores the options, creates the Job for the period and year, and opens the message log
        /// record. Order matters here: type, _prefix, m_user and bTestRunner must be set before
        /// InstanceAbClass at the end, because that method passes them to repLog.Init or returns
        /// early on a test run. Passing check=false skips the CheckEmployees phase in OnDoWork.
        /// </summary>
        public ExportRunner(int period, int year, bool bTest, string prefix, string language, bool bAgaRebuild, bool replacePrev, string user,
            MELDINGSTYPE mtype, string connString, bool check=true)
            : base()
        {
            m_bcheck = check;
            m_user = user;
            type = mtype;
            _prefix = prefix;
            _agaRebuild = bAgaRebuild;
            _lang = language;
            _lock = new object();
            _statusString = "";
            m_data = new Job(period, year,connString);
            logLevel = 0;
            WriteLogFile = false;
            bTestRunner = bTest;
            _cancelled = false;
            _replacePrev = replacePrev;
            error = new List<ErrorInformation>();
            
            // Failures while getting the V3 context or the last valid id are swallowed. replaces
            // then keeps its initial value of 0, and the constructor still goes on to
            // InstanceAbClass.
            try
            {
                // Connect to V3-side, to get information about signing algoritm
                Pelbenor.BizFactory.PelbenorContextSingleton u = Pelbenor.BizFactory.PelbenorContextSingleton.Get();
                _us = u.GetV3Context();
                // With replacePrev set, replaces gets the id of the last valid message for this
                // period and year; without it, replaces is 0.
                if (_replacePrev)
                {
                    replaces = ((MessageLog)m_data.repLog).GetLastValidIDForPeriod(period, year);
                }
                else
                {
                    replaces = 0;
                }
            }
            catch (System.Exception)
            {
                
            }
            InstanceAbClass(period, year);
        }

        /// <summary>
        /// When set, LoadPreviousAmelding clears the cached previous message and reports that there
        /// is none, so CheckEmployees adds nothing from the previous period. Set it before starting
        /// the worker, because OnDoWork loads the previous message first.
        /// </summary>
        public bool skipPreviousMsgCheck { get; set; }
        /// <summary>
        /// Id of the message this run replaces, set in the constructor. A value of 0 means there is
        /// no replacement or the lookup failed.
        /// </summary>
        public int replaces = 0;
        /// <summary>
        /// Job id from the message log. For runs that are not tests, it is the number used in
        /// meldingsId.
        /// </summary>
        public int MeldingsID { get { return m_data.repLog.CurrentJobId; } }


        /// <summary>
        /// Turns Log on. When false, no log file is created. The constructor sets it to false.
        /// </summary>
        public bool WriteLogFile { get; set; }
        /// <summary>
        /// Highest level that Log writes; calls with a higher level are dropped. The constructor
        /// sets it to 0.
        /// </summary>
        public int logLevel { get; set; }
        /// <summary>
        /// Set to true by each statusString assignment. A poller can clear it after reading the new
        /// text to detect the next change.
        /// </summary>
        public bool statusChanged { get; set; }

        public bool testRunner { get { return bTestRunner; } }
        /// <summary>
        /// Status text for the current phase, set by OnDoWork before each phase starts. The setter
        /// stores the text and raises statusChanged inside the same lock; the getter reads without
        /// locking.
        /// </summary>
        public string statusString
        {
            get { return _statusString; }
            set { lock (_lock) { _statusString = value; statusChanged = true; } }
        }

        // Used for timing
        public Stopwatch m_timer;

        public MELDINGSTYPE type { get; set; }
        /// <summary>
        /// Message tree built by OnDoWork. It is null until the worker starts, and only partly
        /// filled if a phase fails or the run is canceled.
        /// </summary>
        public CXmlEdag edag { get; private set; }
        public bool Canceled { get { return _cancelled; } }
        /// <summary>
        /// Turns a phase number into a percentage using whole-number steps of 100 / totalSteps.
        /// With 8 steps each step is 12, so phase 3 reports 36. Phase 9, reached when both the
        /// employee check and the utleggstrekk phase run, would be 108 and is capped at 99. Nothing
        /// is sent unless WorkerReportsProgress is on, because ReportProgress throws otherwise.
        /// </summary>
        private void step(int step, int totalSteps)
        {
            if (WorkerReportsProgress)
            {
                int st = (step * (100 / totalSteps));
                ReportProgress((st >= 100) ? 99 : st);
            }
        }

        /// <summary>
        /// Fills edag phase by phase: header, pension schemes, employees, the optional
        /// previous-period check, deductions, subsidy, income, tax withholding, employer tax,
        /// finance tax, pension and social benefits and, from 2021, utleggstrekk. A phase that
        /// returns false ends the run. Its error is reported only when no cancellation is pending,
        /// because the Add* loops return early when canceled. The Add* loops also report their own
        /// per-row percentages, so the progress value restarts within each phase.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            int totalSteps = 8;
            int stepper = 1;
            m_timer = Stopwatch.StartNew();
            // base.OnDoWork raises the DoWork event, so any attached handlers run before the
            // export itself.
            base.OnDoWork(e);

            // Loads and caches the previous period's message up front. CheckEmployees later reuses
            // this cached copy instead of reading it again.
            LoadPreviousAmelding();

            edag = new CXmlEdag();

            Log("Debug - Setting header values " + m_data.getMVAnumber(true), 0);

            // Formats the period as year-month with a two-digit month: period 3 gives year-03 and
            // period 11 gives year-11.
            edag.m_lev.kalendermaaned = m_data.year.ToString() + "-"
                + ((m_data.period > 9) ? MyExtensionSupport.ts(m_data.period) : "0" + m_data.period.ToString());
            edag.m_lev.leveringstidspunkt = DateTime.Now;
            if (!bTestRunner)
            {
                // The message id is the job id with the optional prefix in front. For example,
                // prefix AB and job id 42 give AB42, and no prefix gives 42.
                edag.m_lev.meldingsId = (_prefix == null) ? MyExtensionSupport.ts(m_data.repLog.CurrentJobId) :
                    _prefix + MyExtensionSupport.ts(m_data.repLog.CurrentJobId);
                if (_replacePrev)
                {
                    // Points the new message at the last valid message of the log's current
                    // period, so the receiver treats it as a replacement.
                    edag.m_lev.erstatterMeldingsId = ((MessageLog)m_data.repLog).GetLastValidIDForPeriodWithPrefix(
                        m_data.repLog.currentPeriod, m_data.repLog.currentYear);
                }
            }
            else
                edag.m_lev.meldingsId = "PROVE";

            // The reporting organisation number comes from the Job, not from the constructor
            // arguments.
            edag.m_lev.opplysningspliktig.norskIdentifikator = m_data.getReportingMVAnumber(true);
            edag.m_lev.spraakForTilbakemelding = _lang;
            // Runs before AddEmployees and adds nothing for years before 2021. Any exception
            // inside it is rethrown, so it leaves OnDoWork through the exception rather than
            // through this error report.
            if (!AddPensjonsinnretning())
            {
                if (!this.CancellationPending) ReportError("Error adding pensjonsinnretning ");
                return;
            }
            // Each cancel check sets e.Cancel and stops m_timer, so the completed event reports
            // the run as canceled rather than failed.
            if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }

            statusString = "Legger inn ansatte";
            step(stepper++, totalSteps);

            // Builds the organisations, recipients and employments that later transaction phases
            // attach to. They must exist first so that GetEmployeeNode can find them.
            if (!AddEmployees()) { if (!this.CancellationPending) ReportError("Error adding employees "); return; }

            // Only when check was true in the constructor. This compares the message with the
            // previous period's message and carries forward employments that still need to be
            // reported.
            if (m_bcheck)
            {
                if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }
                statusString = "Kontrollerer ansatte";
                step(stepper++, totalSteps);


                CheckEmployees();
                if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }
            }

            // A control-sum run ends here with employees and employments only. No transactions,
            // tax lines or payment totals are added, and e.Cancel is not set.
            if (type == MELDINGSTYPE.kontrollsum) { m_timer.Stop(); return;  } 

            if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }

            statusString = "Legger inn fradrag";
            step(stepper++, totalSteps);
            if (!AddDeductions()) { if (!this.CancellationPending) ReportError("Error adding decuctions"); return; }

            if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }
            statusString = "Legger inn subsidier";
            step(stepper++, totalSteps);
            if (!AddSubsidy()) { if (!this.CancellationPending) ReportError("Error adding subsidy"); return; }

            if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }
            statusString = "Legger inn inntekt";
            step(stepper++, totalSteps);
            // Salary income is added first. If it fails, the || skips AddCorporateIncome, and one
            // shared error is reported.
            if (!AddIncome() || !AddCorporateIncome()) { if (!this.CancellationPending) ReportError("Error adding income "); return; }

            if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }
            statusString = "Legger inn skattetrekk";
            step(stepper++, totalSteps);
            if (!AddTaxDraw()) { if (!this.CancellationPending) ReportError("Error adding taxdraw"); return; }

            if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }
            statusString = "Legger inn arbeidsgiveravgift";
            step(stepper++, totalSteps);
            if (!AddAGA()) { if (!this.CancellationPending) ReportError("Error adding AGA "); return; }

            // Finance tax has no failure result. It only sets a payment total when the Job returns
            // a nonzero value.
            AddFinanceTax();


            if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }
            statusString = "Legger inn pensjon og sosial";
            step(stepper++, totalSteps);
            if (!AddPensionAndSocial()) { if (!this.CancellationPending) ReportError("Error adding pension and social"); return; }

            if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }
            // The year is read back from the kalendermaaned string built above. For years before
            // 2021, the utleggstrekk phase and its progress step are skipped.
            if (MyExtensionSupport.GetSafeDecimal(edag.m_lev.kalendermaaned.Split('-')[0]) >= 2021)
            {
                statusString = "Legger inn utleggstrekk";
                step(stepper++, totalSteps);
                if (!AddUtleggstrekk()) { if (!this.CancellationPending) ReportError("Error adding utleggstrekk"); return; }
                if (CancellationPending) { e.Cancel = true; m_timer.Stop(); return; }
            }

            m_timer.Stop();
        }

        /// <summary>
        /// Writes str to a temp log file when WriteLogFile is true and level does not exceed
        /// logLevel. The file is opened on the first such call, named with today's short date,
        /// started with a header line, and then reused. Every call in this class passes level 0, so
        /// all of them are written whenever logging is on.
        /// </summary>
        private void Log(string str, int level = 0)
        {
            if (WriteLogFile == true)
            {
                if (lw == null)
                {
                    lw = new LogWriter(LogWriter.GetTempFilePath("eDagGenerator" + DateTime.Now.ToShortDateString() + ".txt"));
                    lw.WritePrettyHeader("Starting Generator Log - Loglevel:" + logLevel.ToString());
                }
                if (level <= logLevel) lw.WriteLineToFile(str);
            }
        }

        /// <summary>
        /// Raises errorHandler with the message and optional caption when a subscriber exists. With
        /// no subscriber, the error is dropped.
        /// </summary>
        private void ReportError(string msg, string caption = null)
        {
            if (errorHandler != null) errorHandler(msg, caption);
        }

        /// <summary>
        /// Same pattern as ReportError, but for informationHandler.
        /// </summary>
        private void ReportInfo(string msg, string caption = null)
        {
            if (informationHandler != null) informationHandler(msg, caption);
        }
        public event ErrorOccured errorHandler;
        public event InfoHandler informationHandler;

        /// <summary>
        /// Opens the message log record for this user, period, year, prefix and message type, and
        /// is skipped in test runs. The constructor calls it, so repLog.CurrentJobId is ready
        /// before OnDoWork builds meldingsId.
        /// </summary>
        public void InstanceAbClass(int period, int year)
        {
            if (bTestRunner) return;    // No abclass for test run
            m_data.repLog.Init(m_user, period, year, _prefix, type);
        }
        /// <summary>
        /// Records that a database row of kind tb with this id went into the message. Does nothing
        /// in test runs.
        /// </summary>
        public void AddAbEntry(LOG_DBTABLE tb, int id)
        {
            if (bTestRunner) return;    // No ab for test run
            m_data.repLog.AddLogEntry(tb, id);
        }

        /// <summary>
        /// Walks the previous message's organisations that had recipients. An organisation missing
        /// from the current message goes to CheckEmployeesOnOrg to find employments that must still
        /// be reported there. For an organisation that exists, each previous recipient with
        /// employments is checked against it by CheckEmployeeAndEmployments.
        /// </summary>
        private void CheckEmployees()
        {
            // Uses the cached previous message. Returns at once when there is none, when
            // skipPreviousMsgCheck is set, or when reading it failed.
            if (!LoadPreviousAmelding()) return;
            if (m_prevAmld.Msg?.m_lev?.oppgave?.virksomhet == null) return;
            if (this.edag?.m_lev?.oppgave?.virksomhet == null) return;

            foreach (pelbenor.edag.xml.Virksomhet virPre in m_prevAmld.Msg.m_lev.oppgave.virksomhet)
            {
                // Organisations that had no recipients last period have nothing to carry forward.
                if ((virPre?.inntektsmottaker?.Count ?? 0) == 0) continue;
                // Previous and current organisations are matched by organisation number.
                Virksomhet vir = this.edag.m_lev.oppgave.GetVirksomhet(virPre.norskIdentifikator);
                if (vir == null)
                {
                    CheckEmployeesOnOrg(virPre);
                }
                else
                {
                    foreach (pelbenor.edag.xml.InntektsMottaker mot in virPre.inntektsmottaker)
                    {
                        if ((mot.arbeidsforhold?.Count ?? 0) == 0) continue;
                        // Exceptions are caught per recipient, so one failing recipient is
                        // reported and the loop moves on to the next.
                        try
                        {
                            CheckEmployeeAndEmployments(mot, vir);
                        }
                        catch (Exception e)
                        {
                            ReportError(e.Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the current message already has this employee number with this
        /// employment id under a different organisation. That means the employment moved between
        /// organisations rather than disappeared, so CheckEmployeesOnOrg does not add it again.
        /// Organisations with the same number as currentOrg are skipped.
        /// </summary>
        private bool IsVirksomhetsnummerSwap(
            string currentOrg, string ansattnummer, string arbeidsforholdsid)
        {
            // Look for the same employment on another organization in this message
            foreach (pelbenor.edag.xml.Virksomhet vir in this.edag.m_lev.oppgave.virksomhet)
            {
                if (vir.norskIdentifikator != currentOrg)
                {
                    pelbenor.edag.xml.InntektsMottaker mot = vir.GetInntektsMottaker(ansattnummer);
                    if (mot != null && mot.GetArbeidsforhold(arbeidsforholdsid) != null)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// For each employment the recipient had in the previous message, reloads the current
        /// employment row. If IncludeEmploymentOnEndDateChanged says it must still be reported, the
        /// method makes sure the recipient exists under addTov and adds the employment there. A
        /// missing recipient is created through AddEmployee by employee number; if that fails, the
        /// employment is skipped.
        /// </summary>
        private void CheckEmployeeAndEmployments(InntektsMottaker preMott, Virksomhet addTov)
        {
            if ((preMott?.arbeidsforhold?.Count ?? 0) == 0) return;

            foreach (Arbeidsforhold prePos in preMott.arbeidsforhold)
            {
                // Returns null when the employment no longer exists or has no start date, and then
                // nothing is added for it.
                System.Data.DataRow posInAml = GetEmploymentForAddition(
                    prePos.arbeidsforholdId.GetSafeInt());
                if (posInAml != null &&
                    IncludeEmploymentOnEndDateChanged(prePos, 
                    posInAml, m_prevAmld.InCurrentPeriod))
                {
                    InntektsMottaker currMott = addTov.GetInntektsMottaker(preMott.identifiserendeInformasjon.ansattnummer);

                    if (!this.HasEmployeeWithEmpno(prePos.arbeidsforholdId, (posInAml.Field<int>("ID")).ToString()))
                    {
                        // Lag en mott hvis ikke denne er her (konstater at da må det vært en endring i arbeidsforholdet, og den må rapporteres)
                        if (currMott == null)
                        {
                            AddEmployee(addTov.norskIdentifikator, preMott.identifiserendeInformasjon.ansattnummer.GetSafeInt());
                            // Looks the recipient up again after AddEmployee, which returns
                            // nothing and adds no recipient when the employee details cannot be
                            // loaded.
                            currMott = addTov.GetInntektsMottaker(preMott.identifiserendeInformasjon.ansattnummer);
                            if (currMott == null)
                            {
                                continue;
                            }
                        }

                        if (currMott.arbeidsforhold == null)
                            currMott.arbeidsforhold = new List<Arbeidsforhold>();

                        // Dette er en stilling som må legges til
                        if (currMott.GetArbeidsforhold((posInAml.Field<int>("ID")).ToString()) == null
                            && !CheckEmploymentAlreadyExist(posInAml.Field<int>("ID")))
                            this.AddEmployment(currMott, posInAml);
                    }
                }
            }
        }
        /// <summary>
        /// Scans every employment of every recipient in every organisation for the id, comparing
        /// the stored id text after GetSafeInt conversion.
        /// </summary>
        private bool CheckEmploymentAlreadyExist(int aID)
        {
            foreach (pelbenor.edag.xml.Virksomhet vi in this.edag.m_lev.oppgave.virksomhet)
            {
                foreach (pelbenor.edag.xml.InntektsMottaker m in vi.inntektsmottaker)
                {
                    foreach (pelbenor.edag.xml.Arbeidsforhold p in m.arbeidsforhold)
                    {
                        if (p.arbeidsforholdId.GetSafeInt() == aID) return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True when some organisation has a recipient with employee number empno that holds
        /// employment aid.
        /// </summary>
        private bool HasEmployeeWithEmpno(string empno, string aid)
        {
            foreach (pelbenor.edag.xml.Virksomhet vi in this.edag.m_lev.oppgave.virksomhet)
            {
                pelbenor.edag.xml.InntektsMottaker m = vi.GetInntektsMottaker(empno);
                if (m != null)
                {
                    if (m.GetArbeidsforhold(aid) != null) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Decides whether an employment reported last period must be reported again. Null
        /// arguments give false. If the previous message belongs to the current period, or its
        /// employment had no end date, the result is true. Otherwise the result is true only when
        /// the end date is unchanged and falls after the report month. With period 5, an unchanged
        /// end date in month 7 of the same year gives true, one in month 5 gives false, and any end
        /// date that differs gives false.
        /// </summary>
        public bool IncludeEmploymentOnEndDateChanged(
            Arbeidsforhold PreviousReported,
            DataRow UpdatedEmployment, 
            bool PreviousInCurrentPeriod)
        {
            if (UpdatedEmployment == null) return false;

            if (PreviousReported == null) return false;

            if (PreviousInCurrentPeriod)
                return true;

            if (!PreviousReported.sluttdatoSpecified) return true;

            DateTime prepDt = PreviousReported.sluttdato;
            // A null end date in the database becomes default(DateTime), so it only equals a
            // previous end date that is also the default.
            DateTime curDt = (UpdatedEmployment["enddate"] != System.DBNull.Value) ?
               UpdatedEmployment.Field<DateTime>("enddate") : new DateTime();

            if (prepDt == curDt)
            {
                // Unchanged end date: include only if it lies after the current period
                if (curDt.Year < m_data.year || (curDt.Year == m_data.year && curDt.Month <= m_data.period))
                {
                    return false;
                }
                return true;
            };
            return false;
        }

        /// <summary>
        /// Handles an organisation that had recipients last period but is absent now. For each
        /// previous employment that still exists with a start date, it skips employments that moved
        /// to another organisation and those IncludeEmploymentOnEndDateChanged rejects. It then
        /// creates the organisation and recipient through AddEmployee as needed and adds the
        /// current employment row.
        /// </summary>
        private void CheckEmployeesOnOrg(pelbenor.edag.xml.Virksomhet previr)
        {
            if (this.edag?.m_lev?.oppgave == null) return;
            if ((previr?.inntektsmottaker?.Count ?? 0) == 0) return;

            // Naa maa vi finne ut hvem og hva som mangler paa denne org.nr
            foreach (pelbenor.edag.xml.InntektsMottaker mot in previr.inntektsmottaker)
            {
                if ((mot.arbeidsforhold?.Count ?? 0) == 0) continue;
                foreach (pelbenor.edag.xml.Arbeidsforhold pre in mot.arbeidsforhold)
                {
                    // The current row must exist with a start date; otherwise this previous
                    // employment is dropped.
                    System.Data.DataRow p = GetEmploymentForAddition(pre.arbeidsforholdId.GetSafeInt());
                    if (p == null) continue;
                    // Sjekk om dette er en ren organisasjonsendring i fra a til b
                    if (IsVirksomhetsnummerSwap(previr.norskIdentifikator, mot.identifiserendeInformasjon.ansattnummer, 
                        pre.arbeidsforholdId))
                    {
                        continue; // Gaa videre til neste
                    }
                    if (!IncludeEmploymentOnEndDateChanged(pre, p, m_prevAmld.InCurrentPeriod)) continue;
                    {
                        pelbenor.edag.xml.InntektsMottaker mottak = null;
                        // The recipient is looked up by the employee number in the current row,
                        // not the number in the previous message. The organisation can still be
                        // missing here, which the ?. handles.
                        mottak = this.edag.m_lev.oppgave.GetVirksomhet(previr.norskIdentifikator)?.GetInntektsMottaker(MyExtensionSupport.ts(p["empno"]));
                        if (mottak == null)
                        {
                            // AddEmployee creates the organisation node when needed, so the lookup
                            // on the next line can call GetVirksomhet without a null check.
                            AddEmployee(previr.norskIdentifikator, (int)p["empno"]);
                            mottak = this.edag.m_lev.oppgave.GetVirksomhet(previr.norskIdentifikator).GetInntektsMottaker(MyExtensionSupport.ts(p["empno"]));
                        }
                        AddEmployment(mottak, p);
                    }
                }
            }
        }
        /// <summary>
        /// Takes the first row of the employment from the Job. Returns null when there is no table
        /// or when StartDate is null, so callers treat employments without a start date as not to
        /// be added.
        /// </summary>
        private System.Data.DataRow GetEmploymentForAddition(int arbeidsforholdID)
        {
            System.Data.DataRow r = m_data.GetEmployment(arbeidsforholdID)?.Rows[0];
            if (r == null) return null;

            if (r["StartDate"] == System.DBNull.Value)
                return null;

            return r;
        }

        /// <summary>
        /// Makes sure organisation orgno exists in the message and holds a recipient for
        /// employeenumber, loading the employee's details from the Job when the recipient is
        /// missing. Returns quietly when the message has no task node or no details are found.
        /// </summary>
        private void AddEmployee(string orgno, int employeenumber)
        {
            if (this.edag?.m_lev?.oppgave == null) return;
            if (this.edag.m_lev.oppgave.virksomhet == null)
                this.edag.m_lev.oppgave.virksomhet = new List<Virksomhet>();
            // A new organisation is created with only its number; recipients are added below.
            if (this.edag.m_lev.oppgave.GetVirksomhet(orgno) == null)
            {
                this.edag.m_lev.oppgave.virksomhet.Add(
                    new Virksomhet() { norskIdentifikator = orgno });
            }
            Virksomhet hoved = this.edag.m_lev.oppgave.GetVirksomhet(orgno);

            // Check om employee exist;
            if (hoved.inntektsmottaker == null) hoved.inntektsmottaker = new List<InntektsMottaker>();
            if (hoved.GetInntektsMottaker(employeenumber.ts()) == null)
            {
                DataTable data = m_data.GetEmployeeDetails(employeenumber.ts());

                if (data == null) { return; }
                AddEmployee(hoved, data.Rows[0]);
                hoved.GetInntektsMottaker(employeenumber.ts());
            }
        }


        /// <summary>
        /// Sums this recipient's sailor day rows by type: type 1 rows go into antallDoegnOmbord and
        /// type 2 rows into antallDoegnOmbordUtenDekkedeSmaautgifter. Two type 1 rows of 3 and 4
        /// and one type 2 row of 2 give 7 and 2. The sailor block is created only when a sum is
        /// nonzero, and a zero sum leaves its own field unset.
        /// </summary>
        private void AddSailorDays(DataTable ds, InntektsMottaker mott)
        {
            int totalTabellDager = 0;
            int totalAndreDager = 0;
            if (ds != null)
            {
                if (ds.Rows.Count > 0)
                {
                    // Without identifying information there is no employee number to match
                    // against, so nothing is added.
                    if (mott.identifiserendeInformasjon == null) return;
                    foreach (DataRow r in ds.Rows)
                    {
                        if (MyExtensionSupport.GetSafeInt(r["empno"]) ==
                            MyExtensionSupport.GetSafeInt(mott.identifiserendeInformasjon.ansattnummer))
                        {
                            if (MyExtensionSupport.GetSafeInt(r["sailordaytype"]) == 1)
                            {
                                totalTabellDager = totalTabellDager + MyExtensionSupport.GetSafeInt(r["amount"]);
                            }
                            else if (MyExtensionSupport.GetSafeInt(r["sailordaytype"]) == 2)
                            {
                                totalAndreDager = totalAndreDager + MyExtensionSupport.GetSafeInt(r["amount"]);
                            }
                        }
                    }
                    if (totalTabellDager != 0 || totalAndreDager != 0)
                    {
                        if (mott.sjoefolksrelatertInformasjon == null)
                            mott.sjoefolksrelatertInformasjon = new SjoefolkrelatertInformasjon();
                        if (totalTabellDager != 0)
                            mott.sjoefolksrelatertInformasjon.antallDoegnOmbord = totalTabellDager;
                        if (totalAndreDager != 0)
                            mott.sjoefolksrelatertInformasjon.antallDoegnOmbordUtenDekkedeSmaautgifter = totalAndreDager;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false while the clock is before a fixed cutoff and true from then on.
        /// AddEmployment uses it to choose between the older and newer handling of
        /// loennsansiennitet and loennstrinn.
        /// </summary>
        private bool F187_expired()
        {
            if (DateTime.Compare(DateTime.Now, new DateTime(2015, 11, 30)) < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the last valid message of the previous period into m_prevAmld and returns whether
        /// one is available. For period 1 the previous period is period 12 of the year before; any
        /// other period steps back one month in the same year. The receipt attachment is read from
        /// FileData. If its first two bytes carry the compressed-data marker it is decompressed;
        /// otherwise it is read as UTF-8 text. It is then deserialized, and any failure clears Msg
        /// and returns false.
        /// </summary>
        private bool LoadPreviousAmelding(bool reload = false)
        {
            // Skipping clears Msg even when it was loaded earlier.
            if (this.skipPreviousMsgCheck)
            {
                m_prevAmld.Msg = null;
                return false;
            }

            // Don't load again
            if (!reload && m_prevAmld.Msg != null) { return true; }

            int replaceID = 0;
            replaceID = ((MessageLog)m_data.repLog).GetLastValidIDForPeriod(
                (m_data.period == 1) ? 12 : m_data.period - 1,
                (m_data.period == 1) ? m_data.year - 1 : m_data.year);

            // The message is loaded from the previous period, so InCurrentPeriod is false.
            // IncludeEmploymentOnEndDateChanged then applies its end date tests.
            m_prevAmld.InCurrentPeriod = false;

            // No valid message in the previous period means there is nothing to compare with.
            if (replaceID == 0) return false;

            try
            {
                FileData fd = new FileData();

                // Attachment is compressed
                byte[] buffer = fd.GetAttachementData(((MessageLog)m_data.repLog).MessageReceiptId(replaceID));

                if (buffer[0] == 0x50 && buffer[1] == 0x4B)
                {
                    string innbake;

                    m_prevAmld.Msg = DeserializationHelper.deSerializeAmelding(
                        melding.DecompressStream(buffer,out innbake));
                }
                else
                {
                    m_prevAmld.Msg = DeserializationHelper.deSerializeAmelding(
                        System.Text.Encoding.UTF8.GetString(buffer));
                }
            }
            catch
            {
                m_prevAmld.Msg = null;
                return false;
            }
            return (m_prevAmld.Msg != null);
        }

        /// <summary>
        /// From 2021 on, adds one pension scheme entry per row returned by the Job, taking the
        /// identifier from the first column. Earlier years and a null table count as success.
        /// Exceptions are rethrown, so a failure here leaves OnDoWork through the exception instead
        /// of a false result.
        /// </summary>
        private bool AddPensjonsinnretning()
        {
            try
            {
                if (m_data.year < 2021) return true;
                
                DataTable table = m_data.GetPensjonsinnretning();
                if (table == null) return true; // Not an error

                // Add them
                foreach (DataRow r in table.Rows)
                {
                    this.edag.m_lev.oppgave.pensjonsinnretning.Add(new Pensjonsinnretning()
                    {
                        identifikator = MyExtensionSupport.ts(r[0])
                    });
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return true;
        }

        /// <summary>
        /// Adds each employee row from the Job. The organisation, keyed by the digits of orgno, and
        /// its recipient list are created when missing; then come the recipient, its sailor days
        /// and its employments. Progress is reported per row as a share of the table, so 4 rows
        /// give 25, 50, 75 and 100. On cancellation it returns true so that OnDoWork sets e.Cancel
        /// instead of reporting an error.
        /// </summary>
        private bool AddEmployees()
        {

            double total = 0;
            double step = 0;

            try
            {
                // Avoid possible lock when updating in edit
                m_data.UpdateEmploymentLocation();
                // Sailor days are read once for all employees and filtered per recipient in
                // AddSailorDays.
                DataTable sailor = m_data.GetSailorDays();

                // A null table is treated as no employees and counts as success.
                DataTable table = m_data.GetEmployees();
                if (table == null) return true;

                total = table.Rows.Count;
                step = 1;


                // Cancellation is checked once per row, after that row's progress report.
                foreach (DataRow dr in table.Rows)
                {
                    // Check cancel flag on worker 
                    if (this.WorkerReportsProgress)
                        ReportProgress(MyExtensionSupport.GetSafeInt(step++ / ((total == 0) ? 1 : total) * 100));
                    if (CancellationPending) return true;

                    // Add an organization node in the xml
                    if (this.edag.m_lev.oppgave.GetVirksomhet(
                        MyExtensionSupport.OnlyNumbers(MyExtensionSupport.ts(dr["orgno"]))) == null)
                    {
                        edag.m_lev.oppgave.virksomhet.Add(new Virksomhet()
                        {
                            norskIdentifikator = MyExtensionSupport.OnlyNumbers(
                            MyExtensionSupport.ts(dr["orgno"]))
                        });
                    }
                    if (this.edag.m_lev.oppgave.GetVirksomhet(
                        MyExtensionSupport.OnlyNumbers(MyExtensionSupport.ts(dr["orgno"]))).inntektsmottaker == null)
                    {
                        this.edag.m_lev.oppgave.GetVirksomhet(
                            MyExtensionSupport.OnlyNumbers(MyExtensionSupport.ts(dr["orgno"])))
                            .inntektsmottaker = new List<InntektsMottaker>();
                    }

                    Virksomhet vir = this.edag.m_lev.oppgave.GetVirksomhet(
                        MyExtensionSupport.OnlyNumbers(
                        MyExtensionSupport.ts(dr["orgno"])));

                    // An existing recipient is left as it is, so an employee listed twice for one
                    // organisation gets only one recipient node.
                    AddEmployee(vir, dr);

                    InntektsMottaker mott = vir.GetInntektsMottaker(MyExtensionSupport.ts(dr["employeenumber"]));

                    // Add any sailordays (should only be done once per sailor)
                    AddSailorDays(sailor, mott);

                    if (mott.arbeidsforhold == null) mott.arbeidsforhold = new List<Arbeidsforhold>();

                    // Now add the Employments
                    DataTable empl = m_data.GetEmployments(
                        MyExtensionSupport.OnlyNumbers(
                        MyExtensionSupport.ts(dr["orgno"])),
                        (int)dr["employeenumber"]);
                    // Employments are fetched per organisation and employee number, so an employee
                    // in two organisations gets each set under the matching recipient.
                    AddEmployments(mott, empl);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole phase: the message is reported with its inner
                // message when there is one, logged, and false is returned.
                if (ex.InnerException != null)
                {
                    ReportError(ex.Message + ":" + ex.InnerException.Message, "AddEmployees");
                    Log("AddEmployees - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError(ex.Message, "AddEmployees");
                    Log("AddEmployees - error :" + ex.Message, 0);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds each employment row to mott. A null or empty table, or a null recipient, adds
        /// nothing. The results of AddEmployment are not checked, so one failing row does not stop
        /// the rest.
        /// </summary>
        private void AddEmployments(InntektsMottaker mott, DataTable employments)
        {
            if ((employments?.Rows?.Count ?? 0) == 0) return; // No employments
            if (mott == null) return; // Not created

            foreach (DataRow r in employments.Rows)
            {
                AddEmployment(mott, r);
            }
        }
        /// <summary>
        /// Converts one employment row into an Arbeidsforhold on mott and records it in the message
        /// log. Type 4 rows get a reduced entry. Other types get dates, occupation, work
        /// percentage, ship data for type 2, working time, end reason and employment form from
        /// 2021, and leaves. A duplicate id is logged and returns false; any exception is reported
        /// and returns false.
        /// </summary>
        private bool AddEmployment(InntektsMottaker mott, System.Data.DataRow employment)
        {
            try
            {

                // From period 10 of 2020, an employment that is placed on the main organisation
                // number itself and is not of type 4 is handled specially. With no end date it is
                // still added, but an ErrorInformation is queued for the user. With an end date it
                // is left out and true is returned. Period 9 of 2020 does not enter this branch.
                if ((m_data.year > 2020 || (m_data.year == 2020 && m_data.period >= 10)) &&  m_data.getMVAnumber(true)==MyExtensionSupport.ts(employment["orgno"])
                    && MyExtensionSupport.ts(employment["arbeidsforhold"])!="4" )
                {
                    if (string.IsNullOrEmpty(MyExtensionSupport.ts(employment["enddate"])))
                    {

                        ErrorInformation info = new ErrorInformation("Ansattnummer: " + mott.identifiserendeInformasjon.ansattnummer + ", " + mott.identifiserendeInformasjon.navn, 
                            string.Format("Stilling med ID: {0} er registrert på juridisk enhet/hovedorganisajonsnummer {1}. Fra og med " +
                            "periode 10-2020 er det påkrevd å benytte virksomhetsnummer på denne stillingen. Dette må korrigeres før innsending. Du må få rapportert sluttdato på stillingen på periode 9 først, og så " +
                            "må du opprette ny stilling med virksomhetsnummer i feltet Lokalisering.", 
                            employment["id"], employment["orgno"]),
                            "Stilling rapporteres på juridisk enhet, a-melding vil bli avvist.");
                        // Collected in the public error list for the caller to show; the
                        // employment is still added below.
                        error.Add(info);
                    }
                    else
                    {
                        // True counts the row as handled even though nothing was added or logged.
                        return true;
                    }
                }

                // Don't accept duplicates
                if (mott.GetArbeidsforhold(MyExtensionSupport.ts(employment["id"])) != null)
                {
                    Log("AddEmployees - Attempt to add position " + MyExtensionSupport.ts(employment["id"]) +
                        " to employee " + MyExtensionSupport.ts(employment["empno"]) + " several times ", 0);
                    // False marks the duplicate, but callers such as AddEmployments do not stop on
                    // it.
                    return false;
                }

                if (mott.arbeidsforhold == null) mott.arbeidsforhold = new List<Arbeidsforhold>();

                // Type 4 entries carry only the id, the type, the default flag, and the seniority
                // or pay step chosen by F187_expired.
                if (MyExtensionSupport.GetSafeInt(employment["arbeidsforhold"]) == 4)
                {
                    // Avloenningstype = none, and work percentage - no startdate etc
                    mott.arbeidsforhold.Add(new Arbeidsforhold()
                    {
                        arbeidsforholdId = MyExtensionSupport.ts(employment["id"]),
                        typeArbeidsforhold = Arbeidsforhold.GetArbeidsforhold(MyExtensionSupport.GetSafeInt(employment["arbeidsforhold"])),
                        loennsansiennitet = (!F187_expired() ? new DateTime() : MyExtensionSupport.GetSafeDateTime(employment["stat_servicestart"])),
                        loennstrinn = (F187_expired() ? MyExtensionSupport.ts(employment["RegulativeStep"]) : null),
                        bIsDefaultpos = (MyExtensionSupport.GetSafeInt(employment["standard"]) == 0) ? false : true
                    });
                }
                else
                {
                    // After the employment is added, it is fetched back from mott by id so that
                    // the optional fields below are set on the stored object.
                    mott.arbeidsforhold.Add(new Arbeidsforhold()
                    {
                        arbeidsforholdId = MyExtensionSupport.ts(employment["id"]),
                        sisteLoennsendringsdato = MyExtensionSupport.GetSafeDateTime(employment["loennsendring"]),
                        sluttdato = MyExtensionSupport.GetSafeDateTime(employment["enddate"]),
                        startdato = MyExtensionSupport.GetSafeDateTime(employment["startdate"]),
                        yrke = MyExtensionSupport.ts(employment["jobcode"]),
                        loennsansiennitet = (MyExtensionSupport.GetSafeDateTime(employment["stat_servicestart"])),
                        bIsDefaultpos = (MyExtensionSupport.GetSafeInt(employment["standard"]) == 0) ? false : true
                    });
                    Arbeidsforhold arb = mott.GetArbeidsforhold(MyExtensionSupport.ts(employment["id"]));

                    // Type 2 employments get a vessel node. Each ship field is set only when its
                    // column is not null.
                    if (employment["arbeidsforhold"] != System.DBNull.Value
                        && MyExtensionSupport.GetSafeInt(employment["arbeidsforhold"]) == 2)
                    {
                        arb.fartoey = new Fartoy();
                        if (employment["shiptype"] != System.DBNull.Value)
                        {
                            arb.fartoey.skipstype = Arbeidsforhold.GetShipType(MyExtensionSupport.GetSafeInt(employment["shiptype"]));
                        }
                        if (employment["shipreg"] != System.DBNull.Value)
                        {
                            arb.fartoey.skipsregister = Arbeidsforhold.GetShipReg(MyExtensionSupport.GetSafeInt(employment["shipreg"]));
                        }
                        if (employment["shiparea"] != System.DBNull.Value)
                        {
                            arb.fartoey.fartsomraade = Arbeidsforhold.GetShipArea(MyExtensionSupport.GetSafeInt(employment["shiparea"]));
                        }
                        // Before the cutoff, types 2 and 3 reset loennsansiennitet to its default
                        // value.
                        if (!F187_expired()) { arb.loennsansiennitet = new DateTime(); }
                    }
                    if (MyExtensionSupport.GetSafeInt(employment["arbeidsforhold"]) == 3)
                    {
                        if (!F187_expired()) { arb.loennsansiennitet = new DateTime(); }
                    }

                    // A nonempty regulative step becomes loennstrinn. Before the cutoff, type 3
                    // employments are left without it; after the cutoff, every type gets it.
                    if (employment["regulativestep"] != System.DBNull.Value && MyExtensionSupport.ts(employment["regulativestep"]).Length > 0)
                    {
                        if (!F187_expired())
                        {
                            if (MyExtensionSupport.GetSafeInt(employment["arbeidsforhold"]) != 3)
                            {
                                // Only add this if we are after 2015/11 or it is not public
                                arb.loennstrinn = MyExtensionSupport.ts(employment["RegulativeStep"]);
                            }
                        }
                        else
                        {
                            arb.loennstrinn = MyExtensionSupport.ts(employment["RegulativeStep"]);
                        }
                    }
                    if (employment["stat_Shiftwork"] != System.DBNull.Value)
                        arb.arbeidstidsordning = Arbeidsforhold.GetArbeidstidsOrdning(MyExtensionSupport.GetSafeInt(employment["stat_Shiftwork"]), m_data.year);
                    // avloenningstype is written only for years before AVLONNINGSTYPE_OBSOLETE.
                    if (employment["stat_paymentform"] != System.DBNull.Value && m_data.year < AVLONNINGSTYPE_OBSOLETE)
                        arb.avloenningstype = Arbeidsforhold.GetAvlonningsType(MyExtensionSupport.GetSafeInt(employment["stat_Paymentform"]));

                    // A null work percentage becomes 0, and in that case no change date is set on
                    // the next lines.
                    if (employment["work_percent"] != System.DBNull.Value)
                    {
                        arb.stillingsprosent = MyExtensionSupport.GetSafeDecimal(employment["Work_percent"]);
                    }
                    else
                    {
                        arb.stillingsprosent = 0;
                    }
                    if (employment["work_percent"] != System.DBNull.Value)
                        arb.sisteDatoForStillingsprosentendring = MyExtensionSupport.GetSafeDateTime(employment["Work_percent_changed"]);
                    if (employment["arbeidsforhold"] != System.DBNull.Value)
                        arb.typeArbeidsforhold = Arbeidsforhold.GetArbeidsforhold(MyExtensionSupport.GetSafeInt(employment["arbeidsforhold"]));
                    if (employment["HoursPerWeek"] != System.DBNull.Value && MyExtensionSupport.GetSafeInt(employment["HoursPerWeek"]) > 0)
                    {
                        arb.antallTimerPerUkeSomEnFullStillingTilsvarer = MyExtensionSupport.GetSafeDecimal(employment["HoursPerWeek"]);
                    }
                    // From 2021, the end reason is set for every employment that reaches this
                    // point, and the employment form only for types 1 and 2.
                    if (m_data.year >= 2021)
                    {
                        arb.aarsakTilSluttdato = Arbeidsforhold.GetAarsakSluttdato(MyExtensionSupport.GetSafeInt(employment["sluttaarsak"]));
                        if (MyExtensionSupport.GetSafeInt(employment["arbeidsforhold"]) == 1 ||
                            MyExtensionSupport.GetSafeInt(employment["arbeidsforhold"]) == 2)
                        {
                            arb.formForAnsettelse = Arbeidsforhold.GetFormForAnsettelse(MyExtensionSupport.GetSafeInt(employment["ansettelsesform"]));
                        }
                    }

                    // Add any leaves
                    if (MyExtensionSupport.GetSafeInt(employment["arbeidsforhold"]) != 3)
                    {
                        // Leaves are loaded per employee and employment. Type 3 employments get
                        // none, because this block is skipped for them.
                        DataTable tdata = m_data.GetPerms((int)employment["empno"], (int)employment["id"]);
                        if (tdata != null)
                        {
                            foreach (DataRow p in tdata.Rows)
                            {
                                if (p["leavepercent"] != System.DBNull.Value || (MyExtensionSupport.GetSafeInt(p["leavepercent"]) > 0))
                                {
                                    Permisjon per = new Permisjon();
                                    per.startdato = MyExtensionSupport.GetSafeDateTime(p["fromdate"]);
                                    per.permisjonsprosent = MyExtensionSupport.GetSafeDouble(p["leavepercent"]);
                                    if (p["todate"] != System.DBNull.Value) per.sluttdato = MyExtensionSupport.GetSafeDateTime(p["todate"]);
                                    per.permisjonId = MyExtensionSupport.ts(p["id"]);
                                    // Leave type ids are mapped through AllowedPerms for the
                                    // report year, so an unknown id gives an empty description.
                                    per.beskrivelse = GetLeaveType(MyExtensionSupport.GetSafeInt(p["leavetypeid"]));
                                    if (arb.permisjon == null) arb.permisjon = new List<Permisjon>();
                                    arb.permisjon.Add(per);
                                    // Each leave that is added is logged with its own id.
                                    AddAbEntry(LOG_DBTABLE.leave, (int)p["id"]);
                                }
                            }
                        }
                    }
                }
                // Reached for both the reduced and the full form. Rows dropped at the main-number
                // check or as duplicates are not logged.
                AddAbEntry(LOG_DBTABLE.employment, System.Convert.ToInt32(employment["id"]));
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ReportError(ex.Message + ":" + ex.InnerException.Message, "AddEmployees");
                    Log("AddEmployees - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError(ex.Message, "AddEmployees");
                    Log("AddEmployees - error :" + ex.Message, 0);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks typeid up in AllowedPerms for the job year. Ids outside that table give an empty
        /// description.
        /// </summary>
        public string GetLeaveType(int typeid)
        {
            string asString = "";

            Dictionary<int, string> allowedperms = AllowedPerms(m_data.year);
            
            if (allowedperms.ContainsKey(typeid))
            {
                asString = allowedperms[typeid];
            }
            return asString;
        }

        /// <summary>
        /// Adds a recipient for the employee row to vir. An existing recipient with the same
        /// employee number is kept and counts as success. An 11-character social security number
        /// makes a Norwegian identified recipient, with an international id attached only when one
        /// is stored. Otherwise the international id row is required and becomes the
        /// identification. Exceptions, including a missing international id row, are reported and
        /// return false.
        /// </summary>
        private bool AddEmployee(Virksomhet vir, System.Data.DataRow dr)
        {
            try
            {

                if (vir.GetInntektsMottaker(MyExtensionSupport.ts(dr["employeenumber"])) != null)
                {
                    Log("AddEmployee - Attempt to add employee " + MyExtensionSupport.ts(dr["employeenumber"]) +
                        " to Virksomhet " + vir.norskIdentifikator + " several times ", 0);
                    return true;

                }
                if (MyExtensionSupport.ts(dr["sosialsecuritynumber"]).Length == 11)
                {
                    Log("AddEmployee - Adding Employee  " + MyExtensionSupport.ts(dr["employeenumber"]), 0);
                    string id = MyExtensionSupport.ts(dr["sosialsecuritynumber"]);


                    // On this path the international id is optional and is added only when the
                    // stored identifier is not blank.
                    InternasjonalIdentifikator i = null;
                    DataTable international_id = m_data.GetInternationalID(Convert.ToInt32(dr["employeenumber"]));
                    if (international_id != null && international_id.Rows.Count > 0)
                    {
                        if (!String.IsNullOrEmpty(MyExtensionSupport.ts(international_id.Rows[0]["international_ident"]).Trim()))
                        {
                            i = new InternasjonalIdentifikator()
                            {
                                identifikator = MyExtensionSupport.ts(international_id.Rows[0]["international_ident"]),
                                identifikatortype = InternasjonalIdentifikator.GetInternationalIDType(MyExtensionSupport.GetSafeInt(
                                international_id.Rows[0]["international_type"])),
                                land = MyExtensionSupport.ts(international_id.Rows[0]["international_land"])
                            };
                        }
                    }

                    DateTime bd;
                    // When the birthdate column does not parse, the date is built from the id
                    // digits: positions 1 to 2 give the day, 3 to 4 the month, 5 to 6 a two-digit
                    // year, and the seventh digit chooses the century. Digits 150685 followed by 2
                    // give day 15, month 6 of 1985; followed by 5 they give 2085. If that also
                    // fails, bd keeps the DateTime.MinValue that TryParse set.
                    if (!DateTime.TryParse(MyExtensionSupport.ts(dr["birthdate"]), out bd))
                    {
                        Log("AddEmployee - Birthdate not given - trying to extract from pnr", 0);
                        // Lag bursdag ut i fra foedselsnummer:
                        try
                        {
                            if (Convert.ToInt32(id.Substring(6, 1)) > 4)
                            {
                                bd = new DateTime(Convert.ToInt32("20" + id.Substring(4, 2)), Convert.ToInt32(id.Substring(2, 2)), Convert.ToInt32(id.Substring(0, 2)));
                            }
                            else
                            {
                                bd = new DateTime(Convert.ToInt32("19" + id.Substring(4, 2)), Convert.ToInt32(id.Substring(2, 2)), Convert.ToInt32(id.Substring(0, 2)));
                            }
                        }
                        catch (Exception)
                        {
                            Log("AddEmployee - Could not extract birthdate", 0);
                        }
                    }

                    // bIsSailor is true for any nonzero value in the sailor column.
                    vir.inntektsmottaker.Add(new InntektsMottaker()
                    {
                        norskIdentifikator = MyExtensionSupport.ts(dr["sosialsecuritynumber"]),
                        internasjonalIdentifikator = i,

                        identifiserendeInformasjon = new IdentifiserendeInformasjon()
                        {
                            navn = MyExtensionSupport.ts(dr["name"]),
                            ansattnummer = MyExtensionSupport.ts(dr["employeenumber"]),
                            foedselsdato = bd
                        },
                        bIsSailor = (MyExtensionSupport.GetSafeInt(dr["sailor"]) != 0) ? true : false
                    });
                }
                else
                {
                    //Lack of a pnr. Id the user as international.
                    DataTable international_id = m_data.GetInternationalID(Convert.ToInt32(dr["employeenumber"]));
                    Log("AddEmployee - Adding user with international id " + MyExtensionSupport.ts(dr["employeenumber"]), 0);
                    vir.inntektsmottaker.Add(new InntektsMottaker()
                    {
                        norskIdentifikator = MyExtensionSupport.ts(dr["sosialsecuritynumber"]),

                        internasjonalIdentifikator = new InternasjonalIdentifikator()
                        {
                            identifikator = MyExtensionSupport.ts(international_id.Rows[0]["international_ident"]),
                            identifikatortype = InternasjonalIdentifikator.GetInternationalIDType(MyExtensionSupport.GetSafeInt(
                                international_id.Rows[0]["international_type"])),
                            land = MyExtensionSupport.ts(international_id.Rows[0]["international_land"])

                        },
                        identifiserendeInformasjon = new IdentifiserendeInformasjon()
                        {
                            navn = MyExtensionSupport.ts(dr["name"]),
                            ansattnummer = MyExtensionSupport.ts(dr["employeenumber"]),
                            foedselsdato = MyExtensionSupport.GetSafeDateTime(dr["birthdate"])

                        },
                        bIsSailor = (MyExtensionSupport.GetSafeInt(dr["sailor"]) != 0) ? true : false
                    });

                    Log("AddEmployee - International ID " + MyExtensionSupport.ts(international_id.Rows[0]["international_ident"]) +
                        " type " + InternasjonalIdentifikator.GetInternationalIDType(MyExtensionSupport.GetSafeInt(
                                international_id.Rows[0]["international_type"])) +
                        " c " + MyExtensionSupport.ts(international_id.Rows[0]["international_land"]), 0);

                }
                // Logged on both the Norwegian and the international path, but not when the
                // recipient already existed.
                AddAbEntry(LOG_DBTABLE.employee, MyExtensionSupport.GetSafeInt(dr["employeenumber"]));
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ReportError(ex.Message + ":" + ex.InnerException.Message, "AddEmployee");
                    Log("AddEmployee - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError(ex.Message, "AddEmployee");
                    Log("AddEmployee - error :" + ex.Message, 0);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds each Fradrag transaction as a deduction on its recipient, found or created by
        /// GetEmployeeNode. A row whose recipient cannot be found is reported, logged and skipped.
        /// This method has no exception handling, so a failure leaves OnDoWork and ends up in the
        /// worker's completion result.
        /// </summary>
        private bool AddDeductions()
        {
            bool ok = true;
            double total = 0;
            double step = 0;
            // A null table means no deductions and counts as success.
            DataTable table = m_data.GetTransactions("Fradrag");
            if (table == null) return ok;

            total = table.Rows.Count;
            step = 1;
            foreach (DataRow r in table.Rows)
            {
                // Check cancel flag on worker 
                if (this.WorkerReportsProgress)
                    ReportProgress(MyExtensionSupport.GetSafeInt(step++ / ((total == 0) ? 1 : total) * 100));
                // Returns true on cancellation, so OnDoWork marks the run as canceled rather than
                // failed.
                if (CancellationPending) return true;

                InntektsMottaker mott = null;
                // An employmentid that GetSafeInt turns into 0 or less sends GetEmployeeNode to
                // its search by employee number only.
                mott = GetEmployeeNode(MyExtensionSupport.ts(r["empno"]), r["employmentid"].GetSafeInt());
                if (mott == null)
                {
                    ReportError("Did not find employee in a-melding (AddDeductions, empno: " + MyExtensionSupport.ts(r["empno"]) + ")");
                    Log("AddDeductions - Did not find employee in a-melding (AddDeductions, empno: "
                        + MyExtensionSupport.ts(r["empno"]) + ")", 0);
                    continue;
                }
                Fradrag fradrag = new Fradrag();

                fradrag.beloep = r["total"].GetSafeDouble();
                fradrag.beskrivelse = MyExtensionSupport.ts(r["edagdescription"]);
                if (mott.fradrag == null) mott.fradrag = new List<Fradrag>();
                mott.fradrag.Add(fradrag);
                AddAbEntry(LOG_DBTABLE.trans, (int)r["id"]);
            }
            return ok;
        }

        /// <summary>
        /// Finds the recipient node that a transaction for employee emp belongs to, creating the
        /// organisation and recipient when needed. With an employment id above 0, the organisation
        /// is the one of that employment. Without one, an employee found in exactly one
        /// organisation is taken from there. Otherwise the organisation of the employee's standard
        /// employment is used, then the sub-organisation number, and if that is blank the main
        /// organisation number.
        /// </summary>
        private InntektsMottaker GetEmployeeNode(string emp, int employment)
        {
            try
            {
                Log("GetEmployeeNode - Trying to find employee " + emp + " on employment " + employment.ToString(), 0);

                Virksomhet vir = null;
                // A positive id ties the transaction to the organisation of that employment.
                if (employment > 0)
                {
                    // The organisation number is reduced to digits so that it matches the keys
                    // AddEmployees created.
                    string o = m_data.GetOrgNumberOnEmployment(employment).OnlyNumbers();

                    vir = this.edag.m_lev.oppgave.GetVirksomhet(o);
                    if (vir == null)
                    {
                        Log("GetEmployeeNode for emp " + employment.ToString() + " not found", 0);
                        Log("GetEmployeeNode - vir == null. Adding " + m_data.GetOrgNumberOnEmployment(employment) + "(" + o + ")", 0);
                        this.edag.m_lev.oppgave.virksomhet.Add(new Virksomhet()
                        {
                            norskIdentifikator = o
                        });
                        vir = this.edag.m_lev.oppgave.GetVirksomhet(o);
                    }
                    // An existing recipient is returned; otherwise one is created from the
                    // employee details below.
                    InntektsMottaker mot = vir.GetInntektsMottaker(emp);
                    if (mot != null) return mot;
                    
                    if (vir.inntektsmottaker == null) { vir.inntektsmottaker = new List<InntektsMottaker>(); }
                    Log("GetEmployeeNode - Adding employee " + emp + " to " + vir.norskIdentifikator, 0);
                    // A missing details row makes Rows[0] throw, which ends in the catch below and
                    // gives null.
                    DataTable data = m_data.GetEmployeeDetails(emp);
                    AddEmployee(vir, data.Rows[0]);
                    return vir.GetInntektsMottaker(emp);
                }
                else
                {

                    // First see if this is the only employmentstate on a person - i that case there is no need to do more.
                    if (this.edag.m_lev.oppgave.GetNumbeOfOrganisationsForEmployee(emp) == 1)
                    {
                        // With only one organisation there is nothing to choose, so the result is
                        // taken directly.
                        return this.edag.m_lev.oppgave.GetFirstArbeidsforhold(emp);
                    }

                    // Find the standard arbeidsforhold. check the orgnumber corrosponding to that id
                    Arbeidsforhold standard = this.edag.m_lev.oppgave.GetStandardArbeidsforhold(emp);
                    if (standard != null)
                    {
                        // The standard employment's id gives the organisation number through the
                        // Job.
                        return this.edag.m_lev.oppgave.GetVirksomhet(m_data.GetOrgNumberOnEmployment(MyExtensionSupport.GetSafeInt(standard.arbeidsforholdId))).GetInntektsMottaker(emp);
                    }
                    else
                    {
                        Log("GetEmployeeNode - Check if under-orgnumber is extracted", 0);
                        // dert er et utfall i det at arbeidsforhold ikke finnes (at hoved er legacy). I disse tilfellene så må vi 
                        // typisk legge inn uten for en stund. (retiros / sluttvederlag)


                        string undernrtmp = m_data.getMVAUnderOrgNumber(true);
                        // A sub-organisation number of one character or less is treated as absent,
                        // and the main number is used instead.
                        if (undernrtmp.Length > 1)
                        {
                            vir = this.edag.m_lev.oppgave.GetVirksomhet(undernrtmp);
                            if (vir == null)
                            {
                                Log("GetEmployeeNode - underorg not extracted, adding it " + undernrtmp, 0);
                                this.edag.m_lev.oppgave.virksomhet.Add(new Virksomhet()
                                {
                                    norskIdentifikator = undernrtmp
                                });
                                vir = this.edag.m_lev.oppgave.GetVirksomhet(undernrtmp);
                            }
                        }
                        else
                        {
                            Log("GetEmployeeNode - Check if main orgnumber is extracted", 0);
                            vir = this.edag.m_lev.oppgave.GetVirksomhet(m_data.getMVAnumber(true));
                            if (vir == null)
                            {
                                Log("GetEmployeeNode - main org number not extracted, adding it " + m_data.getMVAnumber(true), 0);
                                this.edag.m_lev.oppgave.virksomhet.Add(new Virksomhet()
                                {
                                    norskIdentifikator = (m_data.getMVAnumber(true))
                                });
                                vir = this.edag.m_lev.oppgave.GetVirksomhet(m_data.getMVAnumber(true));
                            }
                        }

                        if (vir.inntektsmottaker == null) vir.inntektsmottaker = new List<InntektsMottaker>();

                        Log("GetEmployeeNode - Adding employee " + emp + " to org " + vir.norskIdentifikator, 0);
                        DataTable data = m_data.GetEmployeeDetails(emp);
                        AddEmployee(vir, data.Rows[0]);
                        return vir.GetInntektsMottaker(emp);
                    }
                }

            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ReportError("GetEmployeeNode: (" + emp + ")" + ex.Message + ":" + ex.InnerException.Message);
                    Log("GetEmployeeNode - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError("GetEmployeeNode: (" + emp + ")" + ex.Message);
                    Log("GetEmployeeNode - error :" + ex.Message, 0);
                }
            }

            // Reached only after an exception, because every branch above returns.
            Log("GetEmployeeNode - Could not find employee " + emp + " on employment " + employment.ToString(), 0);
            return null;
        }

        /// <summary>
        /// Sets the message's small-subsidy node to whatever the Job returns. Exceptions are
        /// reported and give false.
        /// </summary>
        private bool AddSubsidy()
        {
            try
            {
                this.edag.m_lev.oppgave.annenBagatellmessigStoette = m_data.GetSubsidy();
                return true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ReportError(ex.Message + ":" + ex.InnerException.Message, "AddSubsidy");
                    Log("AddSubsidy - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError(ex.Message, "AddSubsidy");
                    Log("AddSubsidy - error :" + ex.Message, 0);
                }
            }
            return false;
        }

        /// <summary>
        /// Adds each Lønn transaction as an Inntekt with a Loennsinntekt on its recipient. For each
        /// row it fills the tax rule, benefit, amount, employer-tax and withholding flags, optional
        /// earning period, count and supplementary information, then applies the net-salary and
        /// Svalbard rules. Rows without a recipient are reported and skipped; exceptions end the
        /// phase with false.
        /// </summary>
        private bool AddIncome()
        {
            bool ok = true;
            double total = 0;
            double step = 0;
            DataTable table = m_data.GetTransactions("Lønn");
            if (table == null) { return ok; }

            total = table.Rows.Count;
            step = 1;
            try
            {
                foreach (DataRow dr in table.Rows)
                {
                    // Check cancel flag on worker 
                    if (this.WorkerReportsProgress)
                        ReportProgress(MyExtensionSupport.GetSafeInt(step++ / ((total == 0) ? 1 : total) * 100));
                    if (CancellationPending) return true;

                    string Skatteavgiftsregel = null;
                    // A null rule column leaves skatteOgAvgiftsregel null, which skips the
                    // net-salary and Svalbard handling further down.
                    if (!dr["skavgregel"].Equals(System.DBNull.Value))
                    {
                        //0 = Ikke oppgitt
                        //1 = Ikke til trekk og ingen arbeidsgiveravgift. Brukes blant annet i forbindelse med utstedelse av fribeløpskort for rebell.
                        //2 = Nettoløn.Ikke aktuelt for private
                        //3 = Skal ikke trekkes skatt av noen utbetalinger
                        //4 = Skal ikke trekkes skatt av denne utbetalingen.
                        Skatteavgiftsregel = Inntekt.GetSkatteOgAvgiftsregel(MyExtensionSupport.GetSafeInt(dr["skavgregel"]));
                    }
                    InntektsMottaker mott = null;

                    mott = GetEmployeeNode(MyExtensionSupport.ts(dr["empno"]), dr["employmentid"].GetSafeInt());
                    if (mott == null)
                    {
                        ReportError("Did not find employee in a-melding (AddIncome, empno " + MyExtensionSupport.ts(dr["empno"]) + ")");
                        Log("AddIncome - Did not find employee in a-melding " + MyExtensionSupport.ts(dr["empno"]), 0);
                        continue;
                    }
                    if (mott.inntekt == null) { mott.inntekt = new List<Inntekt>(); }

                    Inntekt inn = new Inntekt();

                    inn.skatteOgAvgiftsregel = Skatteavgiftsregel;
                    inn.fordel = MyExtensionSupport.ts(dr["edagbenefit"]);
                    inn.beloep = dr["total"].GetSafeDecimal();

                    // The Job sets both flags by reference from the transaction's code.
                    m_data.AgaAndTaxOnCode(MyExtensionSupport.ts(dr["edaggf_code"]), ref inn.utloeserArbeidsgiveravgift, ref inn.inngaarIGrunnlagForTrekk);

                    // The earning period is written only when both dates parse, fall in the same
                    // month, that month differs from the report period, and start is not after
                    // end. With period 5, dates in month 3 are written and dates in month 5 are
                    // not. Only month numbers are compared, so the same month in another year
                    // counts as the report month.
                    if (dr["startdate"] != System.DBNull.Value && dr["enddate"] != System.DBNull.Value)
                    {
                        var isdate = DateTime.TryParse(MyExtensionSupport.ts(dr["startdate"]), out DateTime start);
                        var eddate = DateTime.TryParse(MyExtensionSupport.ts(dr["enddate"]), out DateTime end);
                        if (isdate && eddate && start.Month == end.Month && start.Month != m_data.period && start <= end)
                        {
                            inn.startdatoOpptjeningsperiode = start;
                            inn.sluttdatoOpptjeningsperiode = end;
                        }
                    }


                    inn.loennsinntekt = new Loennsinntekt() { beskrivelse = MyExtensionSupport.ts(dr["edagdescription"]) };

                    // Types listed in AntallRequired get a count: 0 when antallnull is set or
                    // systemtype is 10, otherwise the amount column. All other types mark the
                    // count as not specified.
                    if (AntallRequired(inn.loennsinntekt.beskrivelse))
                    {
                        if (MyExtensionSupport.GetSafeInt(dr["antallnull"]) != 0)
                        {
                            inn.loennsinntekt.antall = 0;
                        }
                        else if (dr["systemtype"] != System.DBNull.Value && dr["systemtype"].ToString().Equals("10"))
                        {
                            inn.loennsinntekt.antall = 0;
                        }
                        else
                        {
                            inn.loennsinntekt.antall = MyExtensionSupport.GetSafeDecimal(dr["amount"]);
                        }
                    }
                    else
                    {
                        inn.loennsinntekt.antallSpecified = false;
                    }

                    // Vacation deduction rows change the description after the count decision. The
                    // count therefore follows the original description, while
                    // adjust_AntallRequired below sees the new one.
                    if (MyExtensionSupport.GetSafeInt(dr["VacationDeduction"]) == 1)
                    {
                        inn.loennsinntekt.beskrivelse = "trekkILoennForFerie";
                    }

                    mott.inntekt.Add(inn);

                    // AddTillegg replaces tilleggsinformasjon when supplementary rows exist. It
                    // must therefore run before the net-salary block adds to that node and before
                    // adjust_AntallRequired reads persontype from it.
                    AddTillegg(inn.loennsinntekt, dr);
                    adjust_AntallRequired(inn.loennsinntekt);

                    if (inn.skatteOgAvgiftsregel != null)
                    {
                        // For net salary without an earning country in spesifikasjon, a nettoloenn
                        // node is ensured. If no table number came from the supplementary rows,
                        // the employee's table number is fetched.
                        if (inn.skatteOgAvgiftsregel.Equals("nettoloenn"))
                        {
                            bool addTable = false;
                            if (inn.loennsinntekt.spesifikasjon != null)
                            {
                                // If opptjeningsland is set in spesifikasjon, then don't add table numre
                                if (string.IsNullOrEmpty(inn.loennsinntekt.spesifikasjon.opptjeningsland))
                                {
                                    if (inn.loennsinntekt.tilleggsinformasjon == null)
                                    {
                                        inn.loennsinntekt.tilleggsinformasjon = new Tilleggsinformasjon();
                                    }
                                    if (inn.loennsinntekt.tilleggsinformasjon.nettoloenn == null)
                                    {
                                        inn.loennsinntekt.tilleggsinformasjon.nettoloenn = new Nettoloenn();
                                    }
                                    addTable = true;
                                }
                            }
                            else
                            {
                                if (inn.loennsinntekt.tilleggsinformasjon == null)
                                {
                                    inn.loennsinntekt.tilleggsinformasjon = new Tilleggsinformasjon();
                                }
                                if (inn.loennsinntekt.tilleggsinformasjon.nettoloenn == null)
                                {
                                    inn.loennsinntekt.tilleggsinformasjon.nettoloenn = new Nettoloenn();
                                }
                                addTable = true;
                            }
                            // A table number supplied by the supplementary rows is kept; a value
                            // of 0 means none was given.
                            if (addTable && inn.loennsinntekt.tilleggsinformasjon.nettoloenn.oppgrossingstabellnummer == 0)
                            {
                                inn.loennsinntekt.tilleggsinformasjon.nettoloenn.oppgrossingstabellnummer = m_data.GetTableNumber(MyExtensionSupport.GetSafeInt(dr["empno"]));
                            }
                        }
                        else if (inn.skatteOgAvgiftsregel.Equals("svalbard") || inn.skatteOgAvgiftsregel.Equals("janMayenOgBilandene"))
                        {
                            // Svalbard and Jan Mayen income adds its amount to a zero-rate
                            // employer-tax line and attaches the employee's stays.
                            AddSvalbardOppholdAndNullAgaOnEmployee(mott, inn, dr["employmentid"], true);
                        }
                    }
                    AddAbEntry(LOG_DBTABLE.trans, (int)dr["id"]);
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ReportError(ex.Message + ":" + ex.InnerException.Message, "AddIncome");
                    Log("AddIncome - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError(ex.Message, "AddIncome");
                    Log("AddIncome - error :" + ex.Message, 0);
                }
                return false;
            }
            return ok;
        }

        /// <summary>
        /// Finds the organisation holding mot, optionally adds inn's amount to that organisation's
        /// zero-rate svalbard employer-tax line, and attaches the employee's stays. A row without
        /// an employment id looks up stays by organisation number and returns early if no
        /// organisation was found. A row with an id looks up stays on that employment. Without an
        /// earning period it takes the currently active stays; with one, it takes those active on
        /// the start date and on the end date.
        /// </summary>
        private void AddSvalbardOppholdAndNullAgaOnEmployee(InntektsMottaker mot,
                                                Inntekt inn, object employmentID, bool bAddAga = true)
        {

            Virksomhet vir = null;
            bool bReportOnMainEmployment = true;
            int employmentIDInt = 0;

            // Find the org reported on
            foreach (Virksomhet org in this.edag.m_lev.oppgave.virksomhet)
            {
                // mot is matched by Equals. If no organisation holds it, vir stays null.
                foreach (InntektsMottaker ansatt in org.inntektsmottaker)
                {
                    if (mot.Equals(ansatt))
                    {
                        vir = org;
                        break;
                    }
                }
            }


            // DBNull or 0 means the income is not tied to a specific employment.
            if (employmentID == DBNull.Value || employmentID.GetSafeInt() == 0)
            {
                bReportOnMainEmployment = false;    // Not a main employment
                if (vir == null || vir.norskIdentifikator == null) return;
            }
            else
            {
                // Direct cast, so the value must be a boxed int here.
                employmentIDInt = (int)employmentID;   // Tie to the employment
            }

            // Add amount on dummy AGA
            if (bAddAga) AddZeroAgaBaseValue(vir, inn.beloep);

            // Hent aktive oppholdsbevis pa org
            if (!inn.startdatoOpptjeningsperiodeSpecified)
            {
                DataTable dt;
                if (bReportOnMainEmployment)
                {
                    dt = m_data.GetActiveSvalbardOpphold(
                        mot.identifiserendeInformasjon.ansattnummer.GetSafeInt(), employmentIDInt);
                }
                else
                {
                    dt = m_data.GetActiveSvalbardOppholdOnOrgnumber(
                        mot.identifiserendeInformasjon.ansattnummer.GetSafeInt(), vir.norskIdentifikator);
                }

                if (dt.ContainsData())
                {
                    // Without an earning period, the stay list is replaced with a new one before
                    // the active stays are added. Stays attached to this recipient by earlier
                    // transactions are therefore dropped.
                    mot.oppholdPaaSvalbardJanMayenOgBilandene = new List<OppholdPaaSvalbardJanMayenOgBilandene>();
                    foreach (DataRow r in dt.Rows)
                    {
                        OppholdPaaSvalbardJanMayenOgBilandene opp = new OppholdPaaSvalbardJanMayenOgBilandene();

                        opp.beskrivelse = OppholdPaaSvalbardJanMayenOgBilandene.GetBeskrivelse((int)r["Svalbard_JanMayen"]);
                        opp.oppholdsId = MyExtensionSupport.ts(r["id"]);

                        DateTime d1;
                        // Rows whose start date does not parse are skipped. An end date that is
                        // blank or does not parse leaves sluttdato unset.
                        if (MyExtensionSupport.ts(r["startdate"]) != null &&
                            DateTime.TryParse(MyExtensionSupport.ts(r["startdate"]), out d1))
                        {
                            opp.startdato = d1;
                            if (!string.IsNullOrEmpty(MyExtensionSupport.ts(r["enddate"])))
                            {
                                DateTime d2;
                                if (DateTime.TryParse(MyExtensionSupport.ts(r["enddate"]), out d2))
                                {
                                    opp.sluttdato = d2;
                                }
                            }
                            AddAndLogSvalbardOpphold(mot,opp);
                        }
                    }
                }
            }
            else
            {
                DataTable dt;
                if (bReportOnMainEmployment)
                {
                    dt = m_data.GetActiveSvalbardOppholdOnDate(
                        mot.identifiserendeInformasjon.ansattnummer.GetSafeInt(), employmentIDInt, inn.startdatoOpptjeningsperiode);
                }
                else
                {
                    dt = m_data.GetActiveSvalbardOppholdOnOrgOnDate(
                    mot.identifiserendeInformasjon.ansattnummer.GetSafeInt(), vir.norskIdentifikator, inn.startdatoOpptjeningsperiode);
                }

                // Stays active on the start date. Stays that also turn up in the end date lookup
                // below are filtered out by AddAndLogSvalbardOpphold through oppholdsId.
                if (dt.ContainsData())
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        OppholdPaaSvalbardJanMayenOgBilandene opp = new OppholdPaaSvalbardJanMayenOgBilandene();

                        opp.beskrivelse = OppholdPaaSvalbardJanMayenOgBilandene.GetBeskrivelse((int)r["Svalbard_JanMayen"]);
                        opp.oppholdsId = MyExtensionSupport.ts(r["id"]);

                        DateTime d1;
                        if (MyExtensionSupport.ts(r["startdate"]) != null &&
                            DateTime.TryParse(MyExtensionSupport.ts(r["startdate"]), out d1))
                        {
                            opp.startdato = d1;
                            if (!string.IsNullOrEmpty(MyExtensionSupport.ts(r["enddate"])))
                            {
                                DateTime d2;
                                if (DateTime.TryParse(MyExtensionSupport.ts(r["enddate"]), out d2))
                                {
                                    opp.sluttdato = d2;
                                }
                            }
                            AddAndLogSvalbardOpphold(mot, opp);
                        }
                    }
                }

                // Second lookup, for the end date of the earning period. Stays already added from
                // the start date are not added again.
                if (bReportOnMainEmployment)
                {
                    dt = m_data.GetActiveSvalbardOppholdOnDate(
                        mot.identifiserendeInformasjon.ansattnummer.GetSafeInt(), employmentIDInt, inn.sluttdatoOpptjeningsperiode);
                }
                else
                {
                    dt = m_data.GetActiveSvalbardOppholdOnOrgOnDate(
                        mot.identifiserendeInformasjon.ansattnummer.GetSafeInt(), vir.norskIdentifikator, inn.sluttdatoOpptjeningsperiode);
                }
                if (dt.ContainsData())
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        OppholdPaaSvalbardJanMayenOgBilandene opp = new OppholdPaaSvalbardJanMayenOgBilandene();

                        opp.beskrivelse = OppholdPaaSvalbardJanMayenOgBilandene.GetBeskrivelse((int)r["Svalbard_JanMayen"]);
                        opp.oppholdsId = MyExtensionSupport.ts(r["id"]);

                        DateTime d1;
                        if (MyExtensionSupport.ts(r["startdate"]) != null &&
                            DateTime.TryParse(MyExtensionSupport.ts(r["startdate"]), out d1))
                        {
                            opp.startdato = d1;
                            if (!string.IsNullOrEmpty(MyExtensionSupport.ts(r["enddate"])))
                            {
                                DateTime d2;
                                if (DateTime.TryParse(MyExtensionSupport.ts(r["enddate"]), out d2))
                                {
                                    opp.sluttdato = d2;
                                }
                            }
                            AddAndLogSvalbardOpphold(mot, opp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one svalbard employer-tax line per organisation, with rate 0 and zone 5, and adds
        /// grlag to its base. Amounts of 10000 and then 5000 give a single line with a base of
        /// 15000.
        /// </summary>
        private void AddZeroAgaBaseValue(Virksomhet vir, decimal grlag)
        {
            if (vir.arbeidsgiveravgift == null) vir.arbeidsgiveravgift = new ArbeidsGiverAvgift();
            if (vir.arbeidsgiveravgift.loennOgGodtgjoerelse == null)
                vir.arbeidsgiveravgift.loennOgGodtgjoerelse = new List<ArbeidsgiveravgiftGrunnlag>();

            // Lines are matched by calculation code only, so the first svalbard line found
            // receives the amount.
            foreach (ArbeidsgiveravgiftGrunnlag t in vir.arbeidsgiveravgift.loennOgGodtgjoerelse)
            {
                if (t.beregningskodeForArbeidsgiveravgift.Equals("svalbard"))
                {
                    t.avgiftsgrunnlagBeloep = t.avgiftsgrunnlagBeloep + grlag;
                    return;
                }
            }
            ArbeidsgiveravgiftGrunnlag ag = new ArbeidsgiveravgiftGrunnlag();
            ag.beregningskodeForArbeidsgiveravgift = "svalbard";
            ag.prosentsatsForAvgiftsberegning = 0;
            ag.sone = "5";
            ag.avgiftsgrunnlagBeloep = grlag;
            vir.arbeidsgiveravgift.loennOgGodtgjoerelse.Add(ag);

        }
        /// <summary>
        /// Adds opp unless a stay with the same oppholdsId is already on the recipient, and logs
        /// only newly added stays. Returns whether the stay was added.
        /// </summary>
        private bool AddAndLogSvalbardOpphold(InntektsMottaker mott, OppholdPaaSvalbardJanMayenOgBilandene opp)
        {
            bool bAddAB = false;
            // Check dublicates
            if (mott.oppholdPaaSvalbardJanMayenOgBilandene == null)
            {
                mott.oppholdPaaSvalbardJanMayenOgBilandene = new List<OppholdPaaSvalbardJanMayenOgBilandene>();
                mott.oppholdPaaSvalbardJanMayenOgBilandene.Add(opp);
                bAddAB = true;
            }
            else
            {
                if (mott.oppholdPaaSvalbardJanMayenOgBilandene.FirstOrDefault(stay => stay.oppholdsId == opp.oppholdsId) == null)
                {
                    mott.oppholdPaaSvalbardJanMayenOgBilandene.Add(opp);
                    bAddAB = true;
                }
                else
                {
                    bAddAB = false; // Already there, don't add AB table.
                }
            }
            if (bAddAB) AddAbEntry(LOG_DBTABLE.stay, opp.oppholdsId.GetSafeInt());
            return bAddAB;
        }
        /// <summary>
        /// Sets antallSpecified for descriptions listed in AntallRequired, then turns it off for
        /// certain description and persontype combinations. These are administrativForpleining with
        /// the foreign commuter persontype, arbeidsoppholdKost with any other persontype, and
        /// home-visit car kilometres with the foreign-resident persontype. bolig also loses its
        /// count when there is no supplementary information or when net salary is set. Blank
        /// descriptions are left unchanged.
        /// </summary>
        private void adjust_AntallRequired(Loennsinntekt inn)
        {
            if (string.IsNullOrEmpty(inn.beskrivelse)) return;

            if (AntallRequired(inn.beskrivelse)) inn.antallSpecified = true;
            if (inn.tilleggsinformasjon != null)
            {
                if (inn.tilleggsinformasjon.reiseKostOgLosji != null && inn.tilleggsinformasjon.reiseKostOgLosji.persontype != null)
                {
                    if (inn.beskrivelse.Equals("administrativForpleining"))
                    {
                        if (inn.tilleggsinformasjon.reiseKostOgLosji.persontype.Equals("utenlandskPendlerMedSkattekortUtenStandardFradrag"))
                        {
                            inn.antallSpecified = false;
                        }
                    }
                    else if (inn.beskrivelse.Equals("arbeidsoppholdKost"))
                    {
                        if (!inn.tilleggsinformasjon.reiseKostOgLosji.persontype.Equals("utenlandskPendlerMedSkattekortUtenStandardFradrag"))
                        {
                            inn.antallSpecified = false;
                        }
                    }
                    else if (inn.beskrivelse.Equals("besoeksreiserHjemmetKilometergodtgjoerelseBil"))
                    {
                        if (inn.tilleggsinformasjon.reiseKostOgLosji.persontype.Equals("utlendingMedOppholdINorge"))
                        {
                            inn.antallSpecified = false;
                        }
                    }
                }
            }
            if (inn.beskrivelse.Equals("bolig"))
            { //Not supposed to have amount
                if (inn.tilleggsinformasjon == null)
                {
                    inn.antallSpecified = false;
                }
                else
                {
                    if (inn.tilleggsinformasjon.nettoloenn != null)
                    {
                        inn.antallSpecified = false;
                    }
                }
            }
        }

        /// <summary>
        /// True when beskrivelse is one of the income types listed here, which need a count
        /// (antall). The list is rebuilt and split on each call. Matching is exact and
        /// case-sensitive, and a null beskrivelse throws.
        /// </summary>
        private bool AntallRequired(string beskrivelse)
        {
            string[] elements = ("overtidsgodtgjoerelse" + ";" + "timeloenn" + ";" + "kostDager"
                        + ";" + "kostDoegn" + ";" + "kostbesparelseIHjemmet"
                + ";" + "kilometergodtgjoerelseBil"
                + ";" + "kilometergodtgjoerelseAndreFremkomstmidler"
                + ";" + "kilometergodtgjoerelseElBil" + ";" + "kilometergodtgjoerelsePassasjertillegg"
                + ";" + "friTransport" + ";" + "bolig" + ";" + "losji" + ";" + "reiseKostMedOvernatting"
                + ";" + "reiseKostMedOvernattingPaaHotellBeordringUtover28Doegn" + ";" + "reiseNattillegg"
                + ";" + "reiseKostUtenOvernatting" + ";" + "administrativForpleining"
                + ";" + "reiseKostMedOvernattingTilLangtransportsjaafoerForKjoeringIUtlandet"
                + ";" + "arbeidsoppholdKost" + ";" + "besoeksreiserHjemmetKilometergodtgjoerelseBil"
                + ";" + "overtidsmat" + ";" + "losjiEgenBrakkeCampingvogn"
                + ";" + "reiseKostMedOvernattingPaaPensjonat" + ";" + "reiseKostMedOvernattingPaaHybelBrakkePrivat"
                + ";" + "reiseKostMedOvernattingPaaHotell" + ";" + "arbeidsoppholdKost" + ";" + "yrkebilTjenestligbehovKilometer").Split(';');

            bool retval = false;
            foreach (String a in elements)
            {
                if (beskrivelse.Equals(a))
                {
                    retval = true;  // Should have
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// Same flow as AddIncome, but for Næringsinntekt rows. It builds a Naeringsinntekt with
        /// supplementary information, without count, earning period, net-salary or Svalbard
        /// handling.
        /// </summary>
        private bool AddCorporateIncome()
        {
            bool ok = true;
            double total = 0f;
            double step = 0f;
            DataTable table = m_data.GetTransactions("Næringsinntekt");
            if (table == null) return ok;

            total = table.Rows.Count;
            step = 1;
            try
            {
                foreach (DataRow dr in table.Rows)
                {
                    // Check cancel flag on worker 
                    if (this.WorkerReportsProgress)
                        ReportProgress(MyExtensionSupport.GetSafeInt(step++ / ((total == 0) ? 1 : total) * 100));
                    if (CancellationPending) return true;

                    string Skatteavgiftsregel = null;
                    if (!dr["skavgregel"].Equals(System.DBNull.Value))
                    {
                        //0 = Ikke oppgitt
                        //1 = Ikke til trekk og ingen arbeidsgiveravgift. Brukes blant annet i forbindelse med utstedelse av fribeløpskort for rebell.
                        //2 = Nettoløn.Ikke aktuelt for private
                        //3 = Skal ikke trekkes skatt av noen utbetalinger
                        //4 = Skal ikke trekkes skatt av denne utbetalingen.
                        Skatteavgiftsregel = Inntekt.GetSkatteOgAvgiftsregel(MyExtensionSupport.GetSafeInt(dr["skavgregel"]));
                    }
                    InntektsMottaker mott = null;

                    mott = GetEmployeeNode(MyExtensionSupport.ts(dr["empno"]), dr["employmentid"].GetSafeInt());

                    if (mott == null)
                    {
                        ReportError("Did not find employee in a-melding (AddCorporateIncome-empno:" + MyExtensionSupport.ts(dr["empno"]) + ")");
                        Log("AddIncome - Did not find employee in a-melding (AddCorporateIncome-empno:" + MyExtensionSupport.ts(dr["empno"]) + ")", 0);
                        continue;
                    }
                    if (mott.inntekt == null) { mott.inntekt = new List<Inntekt>(); }
                    Inntekt inntekt = new Inntekt();
                    inntekt.skatteOgAvgiftsregel = Skatteavgiftsregel;
                    inntekt.fordel = MyExtensionSupport.ts(dr["edagbenefit"]);
                    inntekt.beloep = dr["total"].GetSafeDecimal();

                    m_data.AgaAndTaxOnCode(MyExtensionSupport.ts(dr["edaggf_code"]),
                        ref inntekt.utloeserArbeidsgiveravgift,
                        ref inntekt.inngaarIGrunnlagForTrekk);

                    inntekt.naeringsinntekt = new Naeringsinntekt() { beskrivelse = MyExtensionSupport.ts(dr["edagdescription"]) };
                    AddTillegg(inntekt.naeringsinntekt, dr);

                    mott.inntekt.Add(inntekt);
                    AddAbEntry(LOG_DBTABLE.trans, (int)dr["id"]);
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ReportError(ex.Message + ":" + ex.InnerException.Message, "AddCorporateIncome");
                    Log("AddCorporateIncome - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError("AddCorporateIncome: " + ex.Message, "AddCorporateIncome");
                    Log("AddCorporateIncome - error :" + ex.Message, 0);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the supplementary rows of transaction trans and maps them onto inn. Rows with an
        /// edagspesification fill the matching group of a Tilleggsinformasjon by field name; rows
        /// without one fill a Spesifikasjon. The Spesifikasjon is attached only to a Loennsinntekt,
        /// while the Tilleggsinformasjon is attached by exact runtime type to Loennsinntekt,
        /// PensjonEllerTrygd, YtelseFraOffentlige or Naeringsinntekt. With no rows, inn is left
        /// untouched. Every path returns true.
        /// </summary>
        private bool AddTillegg(object inn, System.Data.DataRow trans)
        {

            Tilleggsinformasjon til = null;
            Spesifikasjon spesifikasjon = null;

            bool retval = true;

            // Direct cast, so the transaction id column must hold an int.
            DataTable dt = m_data.GetAllTilleggsopplysninger((int)trans["id"]);

            // Picks the value for one supplementary row. A FetchFromTransField of PERIOD or
            // TIDSROM, in any case, returns a DualDate built from the row's start and end dates.
            // Any other name returns that column of the same row, or null when it is DBNull. A
            // name that is not a column throws, is ignored, and falls through to the data type: 1
            // to 3 read ValueInt, 6 reads ValueMoney, 135 reads ValueDate, and 200 or any other
            // value reads ValueText.
            Func<DataRow, object> getvalue = delegate (DataRow dr)
            {
                object retobj = null;
                string fetchfromtrans = MyExtensionSupport.ts(dr["FetchFromTransField"]);
                if (fetchfromtrans.Length > 0)
                {
                    try
                    {
                        if (fetchfromtrans.ToUpper().Equals("PERIOD") || fetchfromtrans.ToUpper().Equals("TIDSROM"))
                        {
                            return new DualDate() { @from = dr["startdate"].GetSafeDateTime(), to = dr["enddate"].GetSafeDateTime() };
                        }
                        else
                        {
                            if (dr[fetchfromtrans] != System.DBNull.Value)
                            {
                                retobj = dr[fetchfromtrans];
                            }
                            return retobj;
                        }
                    }
                    catch (Exception)
                    {
                        // Hvis feltet ikke finnes for en gitt transaksjon så ignorerer vi det.
                    }
                }
                int datatype = MyExtensionSupport.GetSafeInt(dr["datatype"]);
                try
                {
                    switch (datatype)
                    {
                        case 1:
                        case 2:
                        case 3:
                            {
                                retobj = dr["ValueInt"];
                                break;
                            }
                        case 6:
                            {
                                retobj = dr["ValueMoney"];
                                break;
                            }
                        case 135:
                            {
                                retobj = dr["ValueDate"];
                                break;
                            }
                        case 200:
                            {
                                retobj = dr["ValueText"];
                                break;
                            }
                        default:
                            // Assume text
                            {
                                retobj = dr["ValueText"];
                                break;
                            }
                    }
                }
                catch (Exception)
                {
                }
                return retobj;
            };

            // Without supplementary rows, inn keeps its current values.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Specification rows go into a Tilleggsinformasjon, created on first use. Rows
                    // without a specification go to the Spesifikasjon branch at the end.
                    if (dr["edagspesification"] != System.DBNull.Value)
                    {
                        // Add this info
                        if (til == null) til = new Tilleggsinformasjon();

                        if (dr["edagspesification"].Equals("bilOgBaat"))
                        {
                            if (til.bilOgBaat == null) til.bilOgBaat = new BilOgBaat();

                            if (dr["name"].Equals("listeprisForBil"))
                            {
                                if (getvalue(dr) != null && getvalue(dr) != System.DBNull.Value)
                                    til.bilOgBaat.listeprisForBil = MyExtensionSupport.GetSafeDecimal(getvalue(dr));
                            }
                            else if (dr["name"].Equals("antallKilometer"))
                            {
                                if (getvalue(dr) != null && getvalue(dr) != System.DBNull.Value)
                                    til.bilOgBaat.antallKilometer = MyExtensionSupport.GetSafeDecimal(getvalue(dr));
                            }
                            else if (dr["name"].Equals("heravAntallKilometerMellomHjemOgArbeid"))
                            {
                                if (getvalue(dr) != null && getvalue(dr) != System.DBNull.Value)
                                    til.bilOgBaat.heravAntallKilometerMellomHjemOgArbeid = MyExtensionSupport.GetSafeDecimal(getvalue(dr));
                            }
                            else if (dr["name"].Equals("listeprisForBil"))
                            {
                                if (getvalue(dr) != null && getvalue(dr) != System.DBNull.Value)
                                    til.bilOgBaat.listeprisForBil = MyExtensionSupport.GetSafeDecimal(getvalue(dr));
                            }
                            else if (dr["name"].Equals("bilregistreringsnummer"))
                            {
                                if (getvalue(dr) != null && getvalue(dr) != System.DBNull.Value)
                                    til.bilOgBaat.bilregistreringsnummer = MyExtensionSupport.ts(getvalue(dr));
                            }
                            else if (dr["name"].Equals("erAnnenbil"))
                            {
                                // This branch only sets erAnnenBil to true; a zero value leaves it
                                // unspecified.
                                if (MyExtensionSupport.GetSafeInt(getvalue(dr)) != 0)
                                {
                                    til.bilOgBaat.erAnnenBil = true;
                                    til.bilOgBaat.erAnnenBilSpecified = true;
                                }
                            }
                            else if (dr["name"].Equals("erBilpool"))
                            {
                                til.bilOgBaat.erBilpool = MyExtensionSupport.GetBooleanValue(getvalue(dr));
                            }
                            else if (dr["name"].Equals("erBilUtenforStandardregelen"))
                            {
                                if (MyExtensionSupport.GetSafeInt(getvalue(dr)) != 0)
                                {
                                    til.bilOgBaat.erBilUtenforStandardregelen = true;
                                    til.bilOgBaat.erBilUtenforStandardregelenSpecified = true;
                                }
                                else
                                {
                                    til.bilOgBaat.erBilUtenforStandardregelen = false;
                                    til.bilOgBaat.erBilUtenforStandardregelenSpecified = true;
                                }
                            }
                            else if (dr["name"].Equals("personklassifiseringAvBilbruker"))
                            {
                                til.bilOgBaat.personklassifiseringAvBilbruker = MyExtensionSupport.ts(getvalue(dr));
                            }
                            else if (dr["name"].Equals("antallReiser"))
                            {
                                til.bilOgBaat.antallReiser = MyExtensionSupport.GetSafeInt(getvalue(dr));
                            }
                        }
                        else if (dr["edagspesification"].Equals("dagmammaIEgenBolig"))
                        {
                            if (til.dagmammaIEgenBolig == null) til.dagmammaIEgenBolig = new DagmammaIEgenBolig();

                            if (dr["name"].Equals("antallBarn"))
                            {
                                til.dagmammaIEgenBolig.antallBarn = MyExtensionSupport.GetSafeInt(getvalue(dr));
                            }
                            else if (dr["name"].Equals("antallMaaneder"))
                            {
                                til.dagmammaIEgenBolig.antallMaaneder = MyExtensionSupport.GetSafeInt(getvalue(dr));
                            }
                        }
                        else if (dr["edagspesification"].Equals("etterbetalingsperiode"))
                        {
                            if (til.etterbetalingsperiode == null) til.etterbetalingsperiode = new Etterbetalingsperiode();
                            // A date that GetSafeDateTime turns into null leaves the period
                            // unchanged. The field name decides whether the start or the end is
                            // set.
                            DateTime? tmpdt = MyExtensionSupport.GetSafeDateTime(getvalue(dr));
                            if (tmpdt != null)
                            {
                                if (dr["name"].Equals("startdato"))
                                {
                                    til.etterbetalingsperiode.startdato = (DateTime)tmpdt;
                                }
                                else if (dr["name"].Equals("sluttdato"))
                                {
                                    til.etterbetalingsperiode.sluttdato = (DateTime)tmpdt;
                                }
                            }

                        }
                        else if (dr["edagspesification"].Equals("inntektPaaNorskKontinentalsokkel"))
                        {
                            if (til.inntektPaaNorskKontinentalsokkel == null) til.inntektPaaNorskKontinentalsokkel = new InntektPaaNorskKontinentalsokkel();

                            if (dr["name"].Equals("gjelderLoennFoerste60Dager"))
                            {
                                til.inntektPaaNorskKontinentalsokkel.gjelderLoennFoerste60Dager = (MyExtensionSupport.GetSafeInt(getvalue(dr)) == 0) ? false : true;
                            }
                            else if (dr["name"].Equals("startdato"))
                            {
                                if (til.inntektPaaNorskKontinentalsokkel.tidsrom == null)
                                    til.inntektPaaNorskKontinentalsokkel.tidsrom = new Tidsrom();
                                til.inntektPaaNorskKontinentalsokkel.tidsrom.startdato = MyExtensionSupport.GetSafeDateTime(getvalue(dr));

                            }
                            else if (dr["name"].Equals("sluttdato"))
                            {
                                if (til.inntektPaaNorskKontinentalsokkel.tidsrom == null)
                                    til.inntektPaaNorskKontinentalsokkel.tidsrom = new Tidsrom();
                                til.inntektPaaNorskKontinentalsokkel.tidsrom.sluttdato = MyExtensionSupport.GetSafeDateTime(getvalue(dr));

                            }
                        }
                        else if (dr["edagspesification"].Equals("inntjeningsforhold"))
                        {
                            if (dr["name"].Equals("inntjeningsforhold"))
                            {
                                til.inntjeningsforhold = MyExtensionSupport.ts(getvalue(dr));
                            }
                        }
                        else if (dr["edagspesification"].Equals("livrente"))
                        {
                            if (til.livrente == null) til.livrente = new Livrente();

                            if (dr["name"].Equals("totalUtbetaltBeloep"))
                            {
                                til.livrente.totalUtbetaltBeloep = MyExtensionSupport.GetSafeDecimal(getvalue(dr));

                            }
                        }
                        else if (dr["edagspesification"].Equals("lottOgPart"))
                        {
                            if (til.lottOgPart == null) til.lottOgPart = new LottOgPart();

                            if (dr["name"].Equals("antallDager"))
                            {
                                til.lottOgPart.antallDager = MyExtensionSupport.GetSafeInt(getvalue(dr));

                            }
                        }
                        else if (dr["edagspesification"].Equals("nettoloenn"))
                        {
                            if (til.nettoloenn == null) til.nettoloenn = new Nettoloenn();

                            if (dr["name"].Equals("oppgrossingstabellnummer"))
                            {
                                til.nettoloenn.oppgrossingstabellnummer = MyExtensionSupport.GetSafeInt(getvalue(dr));

                            }
                            else if (dr["name"].Equals("betaltSkattebeloepIUtlandet"))
                            {
                                til.nettoloenn.betaltSkattebeloepIUtlandet = (decimal)(MyExtensionSupport.GetSafeInt(getvalue(dr)));
                            }
                            else if (dr["name"].Equals("bilregistreringsnummer"))
                            {
                                if (til.nettoloenn.bilinformasjon == null)
                                    til.nettoloenn.bilinformasjon = new BilOgBaat();
                                til.nettoloenn.bilinformasjon.bilregistreringsnummer = MyExtensionSupport.ts(getvalue(dr));
                            }
                            else if (dr["name"].Equals("listeprisForBil"))
                            {
                                if (til.nettoloenn.bilinformasjon == null)
                                    til.nettoloenn.bilinformasjon = new BilOgBaat();
                                til.nettoloenn.bilinformasjon.listeprisForBil = MyExtensionSupport.GetSafeDecimal(getvalue(dr));
                            }
                            else if (dr["name"].Equals("antallKilometer"))
                            {
                                if (til.nettoloenn.bilinformasjon == null)
                                    til.nettoloenn.bilinformasjon = new BilOgBaat();
                                til.nettoloenn.bilinformasjon.antallKilometer = MyExtensionSupport.GetSafeDecimal(getvalue(dr));
                            }
                            else if (dr["name"].Equals("antallReiser"))
                            {

                                if (til.nettoloenn.bilinformasjon == null)
                                    til.nettoloenn.bilinformasjon = new BilOgBaat();
                                til.nettoloenn.bilinformasjon.antallReiser = MyExtensionSupport.GetSafeInt(getvalue(dr));
                            }
                            else if (dr["name"].Equals("heravAntallKilometerMellomHjemOgArbeid"))
                            {

                                if (til.nettoloenn.bilinformasjon == null)
                                    til.nettoloenn.bilinformasjon = new BilOgBaat();
                                til.nettoloenn.bilinformasjon.heravAntallKilometerMellomHjemOgArbeid = (decimal)
                                    (MyExtensionSupport.GetSafeInt(getvalue(dr)));

                            }
                            else if (dr["name"].Equals("erBilpool"))
                            {

                                if (til.nettoloenn.bilinformasjon == null)
                                    til.nettoloenn.bilinformasjon = new BilOgBaat();
                                til.nettoloenn.bilinformasjon.erBilpool = MyExtensionSupport.GetBooleanValue(getvalue(dr));

                            }
                            else if (dr["name"].Equals("erAnnenBil"))
                            {

                                if (til.nettoloenn.bilinformasjon == null)
                                    til.nettoloenn.bilinformasjon = new BilOgBaat();
                                til.nettoloenn.bilinformasjon.erAnnenBil = MyExtensionSupport.GetBooleanValue(getvalue(dr));

                            }
                            else if (dr["name"].Equals("erBilUtenforStandardregelen"))
                            {

                                if (til.nettoloenn.bilinformasjon == null)
                                    til.nettoloenn.bilinformasjon = new BilOgBaat();
                                til.nettoloenn.bilinformasjon.erBilUtenforStandardregelen = MyExtensionSupport.GetBooleanValue(getvalue(dr));

                            }
                            else if (dr["name"].Equals("personklassifiseringAvBilbruker"))
                            {

                                if (til.nettoloenn.bilinformasjon == null)
                                    til.nettoloenn.bilinformasjon = new BilOgBaat();
                                til.nettoloenn.bilinformasjon.personklassifiseringAvBilbruker = MyExtensionSupport.ts(getvalue(dr));
                            }
                        }
                        else if (dr["edagspesification"].Equals("pensjon"))
                        {


                            if (til.pensjon == null) til.pensjon = new Pensjon();
                            if (dr["name"].Equals("grunnpensjonsbeloep"))
                            {
                                til.pensjon.grunnpensjonsbeloep = MyExtensionSupport.GetSafeDecimal(getvalue(dr));
                            }
                            else if (dr["name"].Equals("heravEtterlattepensjon"))
                            {
                                til.pensjon.heravEtterlattepensjon = MyExtensionSupport.GetSafeDecimal(getvalue(dr));
                            }
                            else if (dr["name"].Equals("pensjonsgrad"))
                            {
                                til.pensjon.pensjonsgrad = MyExtensionSupport.GetSafeInt(getvalue(dr));
                            }
                            else if (dr["name"].Equals("ufoeregrad"))
                            {
                                til.pensjon.ufoeregrad = MyExtensionSupport.GetSafeInt(getvalue(dr));
                            }
                            else if (dr["name"].Equals("startdato"))
                            {
                                if (til.pensjon.tidsrom == null) til.pensjon.tidsrom = new Tidsrom();
                                til.pensjon.tidsrom.startdato = MyExtensionSupport.GetSafeDateTime(getvalue(dr));
                            }
                            else if (dr["name"].Equals("sluttdato"))
                            {
                                if (til.pensjon.tidsrom == null) til.pensjon.tidsrom = new Tidsrom();
                                til.pensjon.tidsrom.sluttdato = MyExtensionSupport.GetSafeDateTime(getvalue(dr));
                            }
                        }
                        else if (dr["edagspesification"].Equals("reiseKostOgLosji"))
                        {
                            if (til.reiseKostOgLosji == null) til.reiseKostOgLosji = new ReiseKostOgLosji();

                            if (dr["name"].Equals("antallReiser"))
                            {
                                til.reiseKostOgLosji.antallReiser = MyExtensionSupport.GetSafeInt(getvalue(dr));
                            }
                            else if (dr["name"].Equals("persontype"))
                            {
                                til.reiseKostOgLosji.persontype = MyExtensionSupport.ts(getvalue(dr));
                            }
                        }
                        else if (dr["edagspesification"].Equals("utenlandskArtist"))
                        {
                            if (til.utenlandskArtist == null) til.utenlandskArtist = new UtenlandskArtist();

                            if (dr["name"].Equals("oppgrossingsgrunnlag"))
                            {
                                til.utenlandskArtist.oppgrossingsgrunnlag = MyExtensionSupport.GetSafeDecimal(getvalue(dr));
                            }
                            else if (dr["name"].Equals("trukketArtistskatt"))
                            {
                                til.utenlandskArtist.trukketArtistskatt = MyExtensionSupport.GetSafeInt(getvalue(dr));
                            }
                            else if (dr["name"].Equals("inntektsaar"))
                            {
                                til.utenlandskArtist.inntektsaar = MyExtensionSupport.GetSafeInt(getvalue(dr));
                            }
                        }
                        else if (dr["edagspesification"].Equals("bonusFraForsvaret"))
                        {
                            if (til.bonusFraForsvaret == null) til.bonusFraForsvaret = new BonusFraForsvaret();

                            if (dr["name"].Equals("aaretUtbetalingenGjelderFor"))
                            {
                                til.bonusFraForsvaret.aaretUtbetalingenGjelderFor = MyExtensionSupport.GetSafeInt(getvalue(dr));
                            }
                        }
                    }
                    else
                    {
                        if (spesifikasjon == null) spesifikasjon = new Spesifikasjon();


                        if (dr["name"].Equals("erOpptjentPaaHjelpefartoey"))
                        {
                            spesifikasjon.erOpptjentPaaHjelpefartoey = (MyExtensionSupport.GetBooleanValue(getvalue(dr)));
                        }
                        else if (dr["name"].Equals("erOpptjentPaaKontinentalsokkel"))
                        {
                            spesifikasjon.erOpptjentPaaKontinentalsokkel = (MyExtensionSupport.GetBooleanValue(getvalue(dr)));
                        }
                        else if (dr["name"].Equals("opptjeningsland"))
                        {
                            // Country codes are stored in upper case.
                            spesifikasjon.opptjeningsland = MyExtensionSupport.ts(getvalue(dr)).ToUpper();
                        }
                        else if (dr["name"].Equals("skattemessigBosattILand"))
                        {
                            spesifikasjon.skattemessigBosattILand = MyExtensionSupport.ts(getvalue(dr)).ToUpper();
                        }
                    }
                }

                // Spesifikasjon is attached only to a Loennsinntekt, so for other income kinds it
                // is dropped.
                if (spesifikasjon != null)
                {
                    if (inn as Loennsinntekt != null)
                    {
                        ((Loennsinntekt)inn).spesifikasjon = spesifikasjon;
                    }
                }

                // Exact type comparison, so a subclass of these types would get no supplementary
                // information.
                if (inn.GetType() == typeof(Loennsinntekt))
                {
                    ((Loennsinntekt)inn).tilleggsinformasjon = til;
                }
                else if (inn.GetType() == typeof(PensjonEllerTrygd))
                {
                    ((PensjonEllerTrygd)inn).tilleggsinformasjon = til;
                }
                else if (inn.GetType() == typeof(YtelseFraOffentlige))
                {
                    ((YtelseFraOffentlige)inn).tilleggsinformasjon = til;
                }
                else if (inn.GetType() == typeof(Naeringsinntekt))
                {
                    ((Naeringsinntekt)inn).tilleggsinformasjon = til;
                }
            }

            return retval;
        }

        /// <summary>
        /// Adds each Forskuddstrekk row as withholding on its recipient, with the description only
        /// when one is stored, and sums the converted amounts. Rows without a recipient are
        /// reported and not added. After the loop the sum is negated into sumForskuddstrekk: rows
        /// of -3000 and -2000 give -5000 and a total of 5000.
        /// </summary>
        private bool AddTaxDraw()
        {
            bool ok = true;
            double total = 0f;
            double step = 0f;
            decimal totaltrekk = 0;
            DataTable table = m_data.GetTransactions("Forskuddstrekk");
            if (table == null) return ok;

            total = table.Rows.Count;
            step = 1;
            try
            {
                foreach (DataRow dr in table.Rows)
                {
                    // Check cancel flag on worker 
                    if (this.WorkerReportsProgress)
                        ReportProgress(MyExtensionSupport.GetSafeInt(step++ / ((total == 0) ? 1 : total) * 100));
                    if (CancellationPending) return true;

                    InntektsMottaker mott = null;
                    mott = GetEmployeeNode(MyExtensionSupport.ts(dr["empno"]), dr["employmentid"].GetSafeInt());

                    if (mott == null)
                    {
                        ReportError("Did not find employee in a-melding (AddTaxDraw, empno:" + dr["empno"] + ")");
                    }
                    else
                    {
                        if (mott.forskuddstrekk == null) { mott.forskuddstrekk = new List<Forskuddstrekk>(); }

                        if (dr["edagdescription"] != System.DBNull.Value && MyExtensionSupport.ts(dr["edagdescription"]).Length > 0)
                        {
                            mott.forskuddstrekk.Add(new Forskuddstrekk()
                            {
                                beloep = MyExtensionSupport.GetSafeSKDInt(dr["total"]),
                                beskrivelse = MyExtensionSupport.ts(dr["edagdescription"])
                            });
                        }
                        else
                        {
                            mott.forskuddstrekk.Add(new Forskuddstrekk()
                            {
                                beloep = MyExtensionSupport.GetSafeSKDInt(dr["total"])
                            });
                        }
                        // The sum uses the same GetSafeSKDInt conversion as the stored amount, so
                        // the total matches the lines.
                        totaltrekk += MyExtensionSupport.GetSafeSKDInt(dr["total"]);
                    }
                    // Logged even when the recipient was not found, unlike in the other
                    // transaction phases.
                    AddAbEntry(LOG_DBTABLE.trans, (int)dr["id"]);
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ReportError(ex.Message + ":" + ex.InnerException.Message, "AddTaxDraw");
                    Log("AddTaxDraw - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError("GetEmploymentNode: " + ex.Message, "AddTaxDraw");
                    Log("AddTaxDraw - error :" + ex.Message, 0);
                }
                return false;
            }
            if (this.edag.m_lev.oppgave.betalingsinformasjon == null)
                this.edag.m_lev.oppgave.betalingsinformasjon = new Betalingsinformasjon();
            this.edag.m_lev.oppgave.betalingsinformasjon.sumForskuddstrekk = MyExtensionSupport.GetSafeSKDInt(totaltrekk) * -1;
            return ok;
        }

        /// <summary>
        /// Writes the finance tax total from 2017 on when the Job reports a nonzero value. A zero
        /// value leaves the field untouched.
        /// </summary>
        private void AddFinanceTax()
        {
            int val = m_data.GetFinanceTax();
            if (val != 0 && m_data.year >= 2017)
            {

                if (this.edag.m_lev.oppgave.betalingsinformasjon == null)
                    this.edag.m_lev.oppgave.betalingsinformasjon = new Betalingsinformasjon();
                this.edag.m_lev.oppgave.betalingsinformasjon.sumFinansskattLoenn = val;
            }

        }

        /// <summary>
        /// Turns each employer-tax row from the Job into a basis line on its organisation and sums
        /// the computed tax into sumArbeidsgiveravgift. The row kind is chosen by the first flag
        /// that is set, in the order is_utl1, is_utr1, is_utl2, is_pension, is_refund, with
        /// ordinary salary as the fallback. Amount lines add value times rate divided by 100, so
        /// 100000 at 14.1 adds 14100.
        /// </summary>
        private bool AddAGA()
        {
            decimal totalaga = 0;
            double total = 0f;
            double step = 0f;
            bool retVal = true;

            DataTable table = m_data.GetAGA();
            if (table == null) return true;

            total = table.Rows.Count;
            step = 1;
            try
            {
                foreach (DataRow dr in table.Rows)
                {

                    // Check cancel flag on worker 
                    if (this.WorkerReportsProgress)
                        ReportProgress(MyExtensionSupport.GetSafeInt(step++ / ((total == 0) ? 1 : total) * 100));
                    if (CancellationPending) return true;

                    string beregning;
                    // Rows without a special rule use the system-wide calculation code.
                    if (MyExtensionSupport.GetSafeInt(dr["aga_special_rule"]) == 0)
                    {
                        beregning = ArbeidsgiveravgiftGrunnlag.GetBeregningskodeString(m_data.GetSystemAGACodeInt());
                    }
                    else
                    {
                        beregning = ArbeidsgiveravgiftGrunnlag.GetBeregningskodeString(MyExtensionSupport.GetSafeInt(dr["aga_special_rule"]));
                    }
                    Virksomhet vir = edag.m_lev.oppgave.GetVirksomhet(
                        MyExtensionSupport.OnlyNumbers(MyExtensionSupport.ts(dr["orgno"])));
                    // An unknown organisation is created only when the message has no
                    // organisations at all. Otherwise the row is reported and skipped.
                    if (vir == null)
                    {
                        // This will happen if the company does not have any transactions, just agastubs
                        if ((this.edag.m_lev.oppgave.virksomhet == null) || (this.edag.m_lev.oppgave.virksomhet.Count == 0))
                        {
                            vir = new Virksomhet();
                            vir.norskIdentifikator = MyExtensionSupport.OnlyNumbers(MyExtensionSupport.ts(dr["orgno"]));
                            if (this.edag.m_lev.oppgave.virksomhet == null)
                                this.edag.m_lev.oppgave.virksomhet = new List<Virksomhet>();
                            this.edag.m_lev.oppgave.virksomhet.Add(vir);
                        }
                        else
                        {
                            ReportError("Failed to add AGA. Could not find orgnumber " + 
                                MyExtensionSupport.OnlyNumbers(MyExtensionSupport.ts(dr["orgno"])) 
                                + " Most probable reason is that there has been calculated AGA on an org that has no transactions");
                            continue;
                        }
                    }
                    if (vir.arbeidsgiveravgift == null) vir.arbeidsgiveravgift = new ArbeidsGiverAvgift();

                    // Foreign employees with a special rate get a base and rate line for each row.
                    if (MyExtensionSupport.GetSafeInt(dr["is_utl1"]) != 0)
                    {
                        UtenlandskeMedSaerskiltProsentsats nysats = new UtenlandskeMedSaerskiltProsentsats();
                        nysats.avgiftsgrunnlagBeloep = MyExtensionSupport.GetSafeSKDInt(dr["value"]);
                        nysats.prosentsatsForAvgiftsberegning = MyExtensionSupport.GetSafeDecimal(dr["rate"]);
                        totalaga += (nysats.avgiftsgrunnlagBeloep * nysats.prosentsatsForAvgiftsberegning) / 100;

                        if (vir.arbeidsgiveravgift.utenlandskeMedSaerskiltProsentsats == null)
                            vir.arbeidsgiveravgift.utenlandskeMedSaerskiltProsentsats = new List<UtenlandskeMedSaerskiltProsentsats>();

                        vir.arbeidsgiveravgift.utenlandskeMedSaerskiltProsentsats.Add(nysats);
                    }
                    else if (MyExtensionSupport.GetSafeInt(dr["is_utr1"]) != 0)
                    {
                        FradragIGrunnlagetForUtenlandsk oldsats = new FradragIGrunnlagetForUtenlandsk();
                        oldsats.avgiftsfradragBeloep = MyExtensionSupport.GetSafeSKDInt(dr["value"]);
                        oldsats.prosentsatsForAvgiftsberegning = MyExtensionSupport.GetSafeDecimal(dr["rate"]);
                        totalaga += (oldsats.avgiftsfradragBeloep * oldsats.prosentsatsForAvgiftsberegning) / 100;

                        if (vir.arbeidsgiveravgift.fradragIGrunnlagetForUtenlandsk == null)
                            vir.arbeidsgiveravgift.fradragIGrunnlagetForUtenlandsk =
                                new List<FradragIGrunnlagetForUtenlandsk>();

                        vir.arbeidsgiveravgift.fradragIGrunnlagetForUtenlandsk.Add(oldsats);
                    }
                    else if (MyExtensionSupport.GetSafeInt(dr["is_utl2"]) != 0)
                    {
                        // A fixed amount per person uses one entry per organisation. The first row
                        // sets the rate and count. Later rows add their count to it, and each row
                        // adds the rate times its count to the total. Three rows of 1 person at 100
                        // give a count of 3 and 300 in the total.
                        if (vir.arbeidsgiveravgift.utenlandskeMedFastAvgiftsbeloep == null)
                        {
                            UtenlandskeMedFastAvgiftsbeloep nybelop = new UtenlandskeMedFastAvgiftsbeloep();
                            nybelop.beloepssatsForAvgiftsberegning = MyExtensionSupport.GetSafeDecimal(dr["rate"]);
                            totalaga += nybelop.beloepssatsForAvgiftsberegning * MyExtensionSupport.GetSafeInt(dr["antall"]);
                            nybelop.antallAvgiftsgrunnlagPersoner = MyExtensionSupport.GetSafeInt(dr["antall"]);
                            vir.arbeidsgiveravgift.utenlandskeMedFastAvgiftsbeloep =
                                new List<UtenlandskeMedFastAvgiftsbeloep>();
                            vir.arbeidsgiveravgift.utenlandskeMedFastAvgiftsbeloep.Add(nybelop);
                        }
                        else
                        {
                            totalaga += vir.arbeidsgiveravgift.utenlandskeMedFastAvgiftsbeloep[0].beloepssatsForAvgiftsberegning * MyExtensionSupport.GetSafeInt(dr["antall"]);
                            vir.arbeidsgiveravgift.utenlandskeMedFastAvgiftsbeloep[0].antallAvgiftsgrunnlagPersoner +=
                                MyExtensionSupport.GetSafeInt(dr["antall"]);
                        }
                    }
                    else if (MyExtensionSupport.GetSafeInt(dr["is_pension"]) != 0)
                    {
                        ArbeidsgiveravgiftGrunnlag tilsk = new ArbeidsgiveravgiftGrunnlag();
                        tilsk.avgiftsgrunnlagBeloep = MyExtensionSupport.GetSafeSKDInt(dr["value"]);
                        tilsk.beregningskodeForArbeidsgiveravgift = beregning;
                        // Zones come from GetTaxregion, so a stored 41 becomes 4a.
                        string sone = GetTaxregion(MyExtensionSupport.GetSafeInt(dr["taxregion"]));
                        tilsk.sone = sone;
                        tilsk.prosentsatsForAvgiftsberegning = MyExtensionSupport.GetSafeDecimal(dr["rate"]);
                        totalaga += tilsk.avgiftsgrunnlagBeloep * tilsk.prosentsatsForAvgiftsberegning / 100;

                        if (vir.arbeidsgiveravgift.tilskuddOgPremieTilPensjon == null)
                            vir.arbeidsgiveravgift.tilskuddOgPremieTilPensjon = new List<ArbeidsgiveravgiftGrunnlag>();

                        vir.arbeidsgiveravgift.tilskuddOgPremieTilPensjon.Add(tilsk);

                    }
                    else if (MyExtensionSupport.GetSafeInt(dr["is_refund"]) != 0)
                    {
                        FradragIGrunnlagetForSone tilsk = new FradragIGrunnlagetForSone();
                        tilsk.avgiftsfradragBeloep = MyExtensionSupport.GetSafeSKDInt(dr["value"]);
                        tilsk.beregningskodeForArbeidsgiveravgift = beregning;
                        string sone = GetTaxregion(MyExtensionSupport.GetSafeInt(dr["taxregion"]));
                        tilsk.sone = sone;
                        tilsk.prosentsatsForAvgiftsberegning = MyExtensionSupport.GetSafeDecimal(dr["rate"]);
                        totalaga += (tilsk.avgiftsfradragBeloep * tilsk.prosentsatsForAvgiftsberegning) / 100;

                        if (vir.arbeidsgiveravgift.fradragIGrunnlagetForSone == null)
                            vir.arbeidsgiveravgift.fradragIGrunnlagetForSone = new List<FradragIGrunnlagetForSone>();

                        vir.arbeidsgiveravgift.fradragIGrunnlagetForSone.Add(tilsk);

                    }
                    else // Finally, lets just assume it is just normal loenn
                    {
                        ArbeidsgiveravgiftGrunnlag tilsk = new ArbeidsgiveravgiftGrunnlag();
                        tilsk.avgiftsgrunnlagBeloep = MyExtensionSupport.GetSafeSKDInt(dr["value"]);
                        tilsk.beregningskodeForArbeidsgiveravgift = beregning;
                        string sone = GetTaxregion(MyExtensionSupport.GetSafeInt(dr["taxregion"]));
                        tilsk.sone = sone;
                        tilsk.prosentsatsForAvgiftsberegning = MyExtensionSupport.GetSafeDecimal(dr["rate"]);
                        totalaga += tilsk.avgiftsgrunnlagBeloep * tilsk.prosentsatsForAvgiftsberegning / 100;

                        if (vir.arbeidsgiveravgift.loennOgGodtgjoerelse == null)
                            vir.arbeidsgiveravgift.loennOgGodtgjoerelse = new List<ArbeidsgiveravgiftGrunnlag>();

                        vir.arbeidsgiveravgift.loennOgGodtgjoerelse.Add(tilsk);
                    }
                }

                // The total is set only after all rows are processed, so a run canceled inside the
                // loop leaves it unset.
                if (this.edag.m_lev.oppgave.betalingsinformasjon == null)
                    edag.m_lev.oppgave.betalingsinformasjon = new Betalingsinformasjon();
                edag.m_lev.oppgave.betalingsinformasjon.sumArbeidsgiveravgift = MyExtensionSupport.GetSafeSKDInt(totalaga);

            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ReportError(ex.Message + ":" + ex.InnerException.Message, "AddAGA");
                    Log("AddAGA - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError("AddAGA: " + ex.Message, "AddAGA");
                    Log("AddAGA - error :" + ex.Message, 0);
                }
                retVal = false;
            }
            return retVal;
        }

        private bool AddYtelseFraOffentlige()
        {
            return true;
        }

        /// <summary>
        /// Adds each PensjonEllerTrygd row as income with a PensjonEllerTrygd node and its
        /// supplementary information; no tax rule is set here. Rows without a recipient are
        /// reported and are not logged. Exceptions give false.
        /// </summary>
        private bool AddPensionAndSocial()
        {
            bool ok = true;
            double total = 0;
            double step = 0;
            DataTable table = m_data.GetTransactions("PensjonEllerTrygd");
            if (table == null) return ok;

            total = table.Rows.Count;
            step = 1;
            try
            {
                foreach (DataRow dr in table.Rows)
                {
                    // Check cancel flag on worker 
                    if (this.WorkerReportsProgress)
                        ReportProgress(MyExtensionSupport.GetSafeInt(step++ / ((total == 0) ? 1 : total) * 100));
                    if (CancellationPending) return true;

                    InntektsMottaker mott = null;

                    mott = GetEmployeeNode(MyExtensionSupport.ts(dr["empno"]), dr["employmentid"].GetSafeInt());
                    if (mott == null)
                    {
                        ReportError("Did not find employee in a-melding (AddPensionandSocial, empno:" + MyExtensionSupport.ts(dr["empno"]) + ")");
                        Log("AddIncome - Did not find employee in a-melding (AddPensjonAndSocial, empno: " + MyExtensionSupport.ts(dr["empno"]) + ")", 0);
                    }
                    else
                    {

                        if (mott.inntekt == null) { mott.inntekt = new List<Inntekt>(); }

                        Inntekt inn = new Inntekt();
                        inn.fordel = MyExtensionSupport.ts(dr["edagbenefit"]);
                        inn.beloep = dr["total"].GetSafeDecimal();
                        m_data.AgaAndTaxOnCode(MyExtensionSupport.ts(dr["edaggf_code"]), ref inn.utloeserArbeidsgiveravgift,
                            ref inn.inngaarIGrunnlagForTrekk);


                        inn.pensjonEllerTrygd = new PensjonEllerTrygd() { beskrivelse = MyExtensionSupport.ts(dr["edagdescription"]) };
                        AddTillegg(inn.pensjonEllerTrygd, dr);

                        mott.inntekt.Add(inn);
                        AddAbEntry(LOG_DBTABLE.trans, (int)dr["id"]);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ReportError(ex.Message + ":" + ex.InnerException.Message, "AddPensionAndSocial");
                    Log("AddPensionAndSocial - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError("AddPensionAndSocial: " + ex.Message, "AddPensionAndSocial");
                    Log("AddPensionAndSocial - error :" + ex.Message, 0);
                }
                return false;

            }
            return true;
        }

        // Lagt til etter eDag 2.2
        private bool AddUtleggstrekk()
        {
            // Adds each Utleggstrekk row to its recipient and sums the amounts. The negated sum
            // becomes sumUtleggstrekk, so rows of -400 and -600 give 1000. OnDoWork calls this
            // method only for years from 2021.
            bool ok = true;
            double total = 0;
            double step = 0;
            double totaltrekk = 0;
            DataTable table = m_data.GetTransactions("Utleggstrekk");
            if (table == null) return ok;

            total = table.Rows.Count;
            step = 1;
            try
            {
                foreach (DataRow dr in table.Rows)
                {
                    // Check cancel flag on worker 
                    if (this.WorkerReportsProgress)
                        ReportProgress(MyExtensionSupport.GetSafeInt(step++ / ((total == 0) ? 1 : total) * 100));
                    if (CancellationPending) return true;

                    InntektsMottaker mott = null;
                    mott = GetEmployeeNode(MyExtensionSupport.ts(dr["empno"]), dr["employmentid"].GetSafeInt());
                    if (mott == null)
                    {
                        ReportError("Did not find employee in a-melding (Utleggstrekk, empno: " + MyExtensionSupport.ts(dr["empno"]) + ")");
                        Log("AddDeductions - Did not find employee in a-melding (Utleggstrekk, empno: "
                            + MyExtensionSupport.ts(dr["empno"]) + ")", 0);
                        continue;
                    }
                    Utleggstrekk inn = new Utleggstrekk();

                    inn.beloep = MyExtensionSupport.GetSafeSKDInt(dr["total"]);
                    inn.beskrivelse = MyExtensionSupport.ts(dr["edagdescription"]);
                    if (mott.utleggstrekk == null) mott.utleggstrekk = new List<Utleggstrekk>();
                    mott.utleggstrekk.Add(inn);
                    AddAbEntry(LOG_DBTABLE.trans, (int)dr["id"]);

                    totaltrekk += inn.beloep;
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ReportError(ex.Message + ":" + ex.InnerException.Message, "AddUtleggstrekk");
                    Log("AddUtleggstrekk - error :" + ex.Message + ":" + ex.InnerException.Message, 0);
                }
                else
                {
                    ReportError("AddUtleggstrekk: " + ex.Message, "AddUtleggstrekk");
                    Log("AddUtleggstrekk - error :" + ex.Message, 0);
                }
                return false;
            }
            if (this.edag.m_lev.oppgave.betalingsinformasjon == null)
                this.edag.m_lev.oppgave.betalingsinformasjon = new Betalingsinformasjon();
            this.edag.m_lev.oppgave.betalingsinformasjon.sumUtleggstrekk = MyExtensionSupport.GetSafeSKDInt(totaltrekk) * -1;
            return true;
        }

        /// <summary>
        /// Converts a stored tax region number to a zone code. Numbers up to 10 are returned as
        /// text. Above 10, the digits before the last give the zone, and a last digit of 1 adds the
        /// letter a: 41 gives 4a, 42 gives 4, 20 gives 2, and 10 gives 10.
        /// </summary>
        private string GetTaxregion(int taxregionNumber)
        {
            int sone = taxregionNumber;
            if (taxregionNumber > 10)
            {
                sone -= (taxregionNumber % 10);
                sone = sone / 10;
                if ((taxregionNumber % 10) == 1)
                {
                    return (sone.ToString() + "a");
                }
                else
                {
                    return sone.ToString();
                }
            }
            else return (taxregionNumber.ToString());
        }

        /// <summary>
        /// Maps 00, 0 or blank, after trimming, to NO. Any other input is returned upper-cased
        /// without trimming.
        /// </summary>
        private string GetLandKode(string basis)
        {
            if (basis.Trim().Equals("00"))
            {
                return "NO";
            }
            else if (basis.Trim().Equals("0"))
            {
                return "NO";
            }
            else if (basis.Trim().Length == 0)
            {
                return "NO";
            }
            return basis.ToUpper();
        }

        private void InitializeComponent()
        {
        }
    }
}
