/*
 * Generates and sends A-melding reports. An entry dialog collects the period, organisation number,
 * prefix and options. It then starts an ExportRunner background worker for either a test run or a
 * real run. The worker's progress and completion events come back through bg_progressChanged and
 * bg_completed, which pass the built edag to RealRunFinished or TestRunFinished. Those methods
 * validate the XML, run integrity checks and show a summary. A real run then sends the serialized
 * envelope with the report attached as zip or plain XML through the Altinn communicator, or saves
 * it for manual upload, and records the receipt in the message log. Shared fields carry the
 * progress window, envelope, report and option flags from the start of a run to the handlers that
 * finish it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;
using pelbenor.edag.data;
using pelbenor.edag.xml;
using System.Linq;
using System.Text;
using Ionic.Zip;

namespace pelbenor.edag.lps
{
    public class Generator
    {

        /// <summary>
        /// Passed unchanged to every ExportRunner. AMelding(string) sets it to null when the given
        /// string is blank.
        /// </summary>
        string connString = null;
        /// <summary>
        /// Progress window created by RealRun or TestRun. The worker event handlers and the finish
        /// methods read it, and the finish methods close it.
        /// </summary>
        private Progress prg = null;
        /// <summary>
        /// Context object taken from the context singleton in the constructor. It stays null if
        /// that lookup throws. It is passed to comHelper to get the client year and the current
        /// user.
        /// </summary>
        private object _us;

        public bool WriteLogFile { get; set; }
        public int logLevel { get; set; }

        LogWriter lw;
        /// <summary>
        /// Writes only when WriteLogFile is true and level is at most logLevel. The log file is
        /// created on the first call made while logging is enabled, so nothing is created when
        /// logging stays off.
        /// </summary>
        private void Log(string str, int level = 0)
        {
            if (WriteLogFile)
            {
                if (lw == null)
                {
                    // The file name includes the short date, so calls on the same day share one
                    // file name.
                    lw = new LogWriter(LogWriter.GetTempFilePath(@"eDagGenerator" + DateTime.Now.ToShortDateString() + ".txt"));
                    lw.WritePrettyHeader("Starting Generator Log - Loglevel:" + logLevel.ToString());
                }

                if (level <= this.logLevel)
                    lw.WriteLineToFile(str, true, true, false);
            }
        }

        /// <summary>
        /// Constructor exceptions from the context lookup are swallowed, but the PensionPart Load
        /// call is not guarded.
        /// </summary>
        public Generator()
        {
            try
            {
                var usCtx = Pelbenor.BizFactory.PelbenorContextSingleton.Get();
                _us = usCtx.GetV3Context();
            }
            catch (Exception) { /*ignored*/ }
            m_error = "";
            logLevel = 0;
            WriteLogFile = false;
            m_log = new MessageLog();
            m_altinn = new AltInn();
            m_pension = new PensionPart();
            m_pension.Load();
        }


        #region Events

        /// <summary>
        /// Runs on the UI thread for each ReportProgress from an ExportRunner. It also polls the
        /// progress window's cancel state, because cancellation is requested from here rather than
        /// from the window itself.
        /// </summary>
        private void bg_progressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (null != prg)
            {
                // Once the user has pressed cancel, every later progress event re-requests
                // cancellation and shows the cancelling status instead of updating progress.
                if (prg.Canceled())
                {
                    try
                    {
                        ((BackgroundWorker)sender).CancelAsync();
                        prg.SetStepVal(0);
                        prg.SetStatus(@"Avbryter....");
                        prg.Refresh();
                    }
                    catch (Exception) { /*ignored*/ }
                    return;
                }

                if (sender.GetType().Equals(typeof(ExportRunner)))
                {
                    ExportRunner er = (ExportRunner)sender;
                    // The runner's status text is shown only when it changed or when the bar is
                    // still at zero. The flag is then cleared so the same text is not set again.
                    if (er.statusChanged || prg.StepVal() == 0)
                    {
                        prg.SetStatus(er.statusString);
                        er.statusChanged = false;
                    }
                }
                if (e.ProgressPercentage == 0)
                    prg.SetStatus(@"Henter data....");

                prg.SetStepVal(e.ProgressPercentage);
                prg.Refresh();
            }
        }
        /// <summary>
        /// Copies the built report from the runner into edag before dispatching, because the finish
        /// methods validate, check and send that field.
        /// </summary>
        private void bg_completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (sender.GetType().Equals(typeof(ExportRunner)))
            {
                ExportRunner r = (ExportRunner)sender;
                edag = r.edag;
                bool bUserCancelled = e.Cancelled;
                // A run counts as cancelled only if the worker reports Cancelled and the progress
                // window also says the user cancelled.
                if (bUserCancelled)
                    bUserCancelled = prg.Canceled();

                if (r.testRunner)
                    TestRunFinished(bUserCancelled, r.m_timer.Elapsed, r.type, r.error);
                else
                    RealRunFinished(bUserCancelled, r.MeldingsID, r.m_timer.Elapsed, r.type, r.error);
            }
        }


        void ErrorHandler(string msg, string caption)
        {
            ReportError(msg, caption);
        }

        /// <summary>
        /// Expects prg to be set, which holds while a run started by RealRun or TestRun is active.
        /// </summary>
        void InformationHandler(string msg, string caption)
        {
            prg.SetStatus(msg);
        }

        #endregion


        /// <summary>
        /// Builds a timestamp for file names as the four-digit year followed by day, month, hour,
        /// minute and second, each padded to two digits. For example, day 5 becomes "05". Note that
        /// day comes before month.
        /// </summary>
        static internal string GetFileTimeString()
        {
            string str = "";
            DateTime dt = DateTime.Now;
            str += dt.Year.ToString();
            String day = (dt.Day >= 10) ? dt.Day.ToString() : "0" + dt.Day.ToString();
            str += day;
            String month = (dt.Month >= 10) ? dt.Month.ToString() : "0" + dt.Month.ToString();
            str += month;
            String hour = (dt.Hour >= 10) ? dt.Hour.ToString() : "0" + dt.Hour.ToString();
            str += hour;
            String minute = (dt.Minute >= 10) ? dt.Minute.ToString() : "0" + dt.Minute.ToString();
            str += minute;
            String second = (dt.Second >= 10) ? dt.Second.ToString() : "0" + dt.Second.ToString();
            str += second;
            return str;
        }


        public AltInn m_altinn = null;
        public PensionPart m_pension = null;
        /// <summary>
        /// Sends an empty A-melding that replaces message IdToNull. It returns the receipt id from
        /// SendMelding, or -1 if the message is missing, already replaced, cannot be built, is
        /// declined or fails to send.
        /// </summary>
        internal int SendNullMelding(int IdToNull, string org, string prefix)
        {
            DataTable dtOldMessageInfo = m_log.GetOldMessageInfo(IdToNull);
            if (!dtOldMessageInfo.ContainsData())
            {
                System.Windows.Forms.MessageBox.Show("Meldingsid ble ikke funnet", "Feil");
                return -1;
            }

            // A positive replaced_by value means another message already replaced this one, so a
            // second replacement is refused.
            if (MyExtensionSupport.GetSafeInt(dtOldMessageInfo.Rows[0]["replaced_by"]) > 0)
            {
                System.Windows.Forms.MessageBox.Show("Meldingsid " + IdToNull.ToString() + " er allerede erstattet av meldingsid " + dtOldMessageInfo.Rows[0]["replaced_by"]?.ToString(), "Feil");
                return -1;
            }

            ReportedLog rl = new ReportedLog();
            int retSend = -1;
            

            try
            {
                DataRow dr = dtOldMessageInfo.Rows[0];
                // Init opens a new job in the reported log. Its CurrentJobId becomes the numeric
                // part of the new message id, and it is the job rolled back if the send is
                // declined or fails.
                rl.Init(comHelper.GetCurrentUser(_us), (int)dr["period"], (int)dr["year"], prefix, MELDINGSTYPE.AMELDING);
                main = new CEnvelope();
                main.m_info.innsender.norskIdentifikator = org;
                main.m_inns.innsending.meldingsId = prefix + rl.CurrentJobId.ToString();
                // Formats the month as year-dash-period with the period padded to two digits. For
                // example, period 3 gives "-03".
                main.m_inns.innsending.kalendermaaned = string.Format("{0}-{1:D2}", (int)dr["year"], (int)dr["period"]);

                edag = new CXmlEdag();
                edag.m_lev.kalendermaaned = main.m_inns.innsending.kalendermaaned;
                edag.m_lev.leveringstidspunkt = DateTime.Now;
                edag.m_lev.kildesystem = @"Pelbenor Økonomi";
                edag.m_lev.meldingsId = prefix + rl.CurrentJobId.ToString();
                // The replaced message id is rebuilt as the stored prefix, or an empty string if
                // null, followed by the stored ID, with surrounding spaces removed.
                edag.m_lev.erstatterMeldingsId = string.Format("{0}{1}", dr["prefix"]??"", (int)dr["ID"]).Trim();
                edag.m_lev.opplysningspliktig.norskIdentifikator = Utils.getReportingMVAnumber(true);

                // SendMelding reads this field after a successful send to mark the old message as
                // replaced by the new job.
                m_erstattermelding = IdToNull;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Melding feilet: " + e.Message);
                return -1;
            }
            // In manual mode no confirmation is asked, because SendMelding asks its own question
            // before saving.
            if (!m_bSendManually)
            {
                if (System.Windows.MessageBox.Show("Klar til å sende inn en tom A-melding som erstatning for melding " + IdToNull.ToString() + " periode " +
                            rl.currentPeriod.ToString() + ", vil du fortsette?", "Send", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    m_log.RollBackJob(rl.CurrentJobId);
                    return -1;
                }
            }
            retSend = SendMelding(rl.CurrentJobId);
            if (retSend > 0)
                System.Windows.MessageBox.Show(@"A-melding er sendt (" + retSend.ToString() + ")");
            else
            {
                m_log.RollBackJob(rl.CurrentJobId);
                if (!m_bSendManually)
                    System.Windows.MessageBox.Show("Innsending feilet");
            }
            return retSend;
        }

        /// <summary>
        /// Asks for a target file and writes the serialized edag to it. It returns false if the
        /// dialog is not confirmed or writing throws. The generated time-based filename is not
        /// passed to the dialog.
        /// </summary>
        bool SaveMelding()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            string filename = GetFileTimeString() + ".xml";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    using (Stream s = sfd.OpenFile())
                    {
                        StreamWriter sw = new StreamWriter(s);
                        sw.Write(Serialize(edag));
                        sw.Flush();
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                System.Windows.MessageBox.Show(@"A-melding lagret til fil " + sfd.FileName, "Fullført");
                return true;
            }
            return false;
        }
        int m_erstattermelding = 0;
        /// <summary>
        /// Returns a positive value on success and -1 on failure or refusal. In manual mode it
        /// returns 1 after a successful save to file, so callers treat the job as sent and do not
        /// roll it back.
        /// </summary>
        int SendMelding(int jobID)
        {
            if (m_bSendManually)
            {
                string msgManual = layhandler.GetLayoutString(c_layname, "msgManual", "Ved manuell innsending må du selv laste opp a-meldingen til AltInn. Systemet vil merke innsendingen som sent til AltInn, og behandle den deretter." + Environment.NewLine + "Vil du fortsette?",
                    1, 2, "latCtrls").Replace("\n", Environment.NewLine);
                string msgMCaption = layhandler.GetLayoutString(c_layname, "msgmMnual", "Manuell", 1, 3, "latCtrls");

                if (System.Windows.MessageBox.Show("Ved manuell innsending må du selv laste opp a-meldingen til AltInn. Systemet vil merke innsendingen som sent til AltInn, og behandle den deretter." + Environment.NewLine + "Vil du fortsette?", "Send", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    return -1;

                if (!SaveMelding()) return -1;
                return 1;
            }
            // Init must succeed before Communicator is used. If it fails, the user sees an error
            // and nothing is sent.
            if (!m_altinn.Init())
            {
                string msg = layhandler.GetLayoutString(c_layname, "AltInn_settingsFailed", @"Kunne ikke hente innstillinger for AltInn. Sjekk at innstillingene for AltInn er satt", 1, 2, "latCtrls");
                string caption = layhandler.GetLayoutString(c_layname, "AltInn_settingsFailed", @"AltinnFeil", 1, 3, "latCtrls");
                System.Windows.MessageBox.Show(msg, caption, System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                return -1;
            }


            string internalvedleggName = "amelding_" + GetFileTimeString() + ".xml";
            byte[] file = null;
            // m_bSkipZip is set by RealRun. Without it, the attachment is a zip holding one entry
            // named with the time string.
            if (m_bSkipZip)
            {
                try
                {
                    file = System.Text.Encoding.UTF8.GetBytes(Serialize(edag));
                }
                catch (System.Exception ex)
                {
                    ReportError(ex.Message);
                    return -1;
                }
            }
            else
            {
                try
                {
                    file = CompressString(Serialize(edag), internalvedleggName, System.Text.Encoding.UTF8).ToArray();
                }
                catch (System.Exception ex)
                {
                    ReportError(ex.Message);
                    return -1;
                }
            }

            string vedleggName = @"vedlegg." + (m_bSkipZip ? "xml": "zip");
            // The envelope goes as serialized XML and the report as the attachment bytes.
            // vedleggName's extension matches the chosen attachment format.
            int retid = m_altinn.Communicator.SendAmelding(Serialize(main), file, "4166", 35895, "3357",
                130429, vedleggName, "Amelding", "A-melding");
            if (retid > 0)
            {
                m_log.SetReceiptID(jobID, retid);
                // A replacement is recorded only when the report names a message it replaces and
                // m_erstattermelding holds a positive id.
                if (!string.IsNullOrEmpty(edag.m_lev.erstatterMeldingsId) && m_erstattermelding > 0)
                    m_log.ReplaceMessage(m_erstattermelding, jobID);
            }
            return retid;

        }

        public void Debug()
        {
            System.Windows.MessageBox.Show("invalid version");
        }

        public void ShowMeldingsOversikt()
        {
            Choice.ShowMeldingsOversikt();
        }
        /// <summary>
        /// Displays a previously sent report from its stored attachment. It returns false if the
        /// receipt has no attachment data or the summary dialog is not confirmed with OK.
        /// </summary>
        public bool ShowSumUp(string msgId, string message)
        {
            FileData fd = new FileData();

            int recid = m_log.MessageReceiptId(msgId);
            byte[] file = fd.GetAttachementData(recid);
            string filename = fd.GetAttachmentFileName(recid);
            if (file == null) return false;

            string content, fileName;

            // An attachment with no stored file name, or one ending in .zip, is treated as a zip
            // and decompressed. Any other attachment is read as UTF-8 XML.
            if ((string.IsNullOrEmpty(filename) || filename.ToLower().EndsWith(@".zip")))
                content = melding.DecompressStream(file, out fileName);
            else
            {
                content = System.Text.Encoding.UTF8.GetString(file);
                fileName = filename;
            }
            sumView sv = new sumView(DeserializationHelper.deSerializeAmelding(content), true, message);
            if (sv.ShowDialog() == DialogResult.OK)
                return true;
            return false;
        }

        public void AMelding(string cs)
        {
            connString = cs;
            if (string.IsNullOrEmpty(connString.Trim()))
                connString = null;

            AMelding();
        }

        /// <summary>
        /// Entry point for the interactive flow. The dialog result chooses the path: Cancel stops,
        /// Ignore starts a test run, and any other result checks the Altinn settings before a null
        /// report or a real run.
        /// </summary>
        public void AMelding()
        {
            logLevel = 1;

            Choice ch = new Choice(this);
            ch.year = comHelper.GetClientYear(_us);
            ch.txtInnNr.Text = Utils.getMVAnumber(true);
            ch.prefix = Utils.GetLastPrefix();
            DialogResult dr = ch.ShowDialog();
            // The selected type is read before the cancel check, so the dialog needs an item
            // selected in cmbType when it closes.
            KeyValuePair<int, String> kvp = (KeyValuePair<int, String>)ch.cmbType.SelectedItem;
            if (dr == DialogResult.Cancel)
                return;

            MELDINGSTYPE tp;
            if (dr == DialogResult.Ignore)
            {
                MELDINGSTYPE type = (MELDINGSTYPE)kvp.Key;
                this.TestRun(ch.cmbPeriode.SelectedItem.GetSafeInt(), ch.txtInnNr.Text, ch.prefix, ch.language, ch.chkRebuildAGA.Checked, type, ch.bSkipLastCheck);
            }
            else
            {
                AltInnInfo info = new AltInnInfo();
                if (!info.InitOK)
                {
                    System.Windows.MessageBox.Show("Kunne ikke hente innstillinger for AltInn. Sjekk at innstillingene for AltInn er satt opp", "Altinn Feil",
                        System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                m_bSendManually = ch.bManual;
                // A positive Nullstill value sends an empty replacement for that message id
                // instead of generating a report from data.
                if (ch.Nullstill > 0)
                {
                    SendNullMelding(ch.Nullstill, ch.txtInnNr.Text, ch.prefix);
                    return;
                }

                tp = (MELDINGSTYPE)kvp.Key;
                RealRun(ch.cmbPeriode.SelectedItem.GetSafeInt(), ch.txtInnNr.Text, ch.prefix, ch.language, ch.chkIntegrityTest.Checked, ch.chkPreView.Checked, ch.chkRebuildAGA.Checked, ch.chkReplace.Checked, ch.bDoNotZip, tp, ch.bSkipLastCheck);
            }
        }

        /// <summary>
        /// Stores the option flags that RealRunFinished and SendMelding read later. It builds the
        /// envelope and starts the worker, then returns right away; the rest of the flow continues
        /// in bg_completed.
        /// </summary>
        void RealRun(int period, string org, string prefix, string language, bool bIntegCheck, bool bPreview, bool bAgaRebuild, bool replace, bool bSkipZip, MELDINGSTYPE type, bool bSkipLastMsgCheck)
        {
            int year = comHelper.GetClientYear(_us);
            m_bDoIntegCheck = bIntegCheck;
            m_bPrevw = bPreview;
            m_bSkipZip = bSkipZip;
            prg = new Progress();
            prg.Show();
            prg.Step();
            prg.Refresh();

            prg.SetStatus(@"Genererer konvolutt");
            prg.SetStepVal(1);
            prg.Refresh();
            ExportRunner er;
            // Replace mode is passed to the runner only when the log has a last valid message for
            // the period. Otherwise the run creates a new, non-replacing message.
            if (replace)
            {
               string str = m_log.GetLastValidIDForPeriodWithPrefix(period, year);
                if (str != null && str.Length > 0)
                {
                    er = new ExportRunner(period, year, false, prefix, language, bAgaRebuild, replace, comHelper.GetCurrentUser(_us), type, connString, bIntegCheck);
                    // The id the runner will replace is kept so that SendMelding can mark it
                    // replaced after a successful send.
                    m_erstattermelding = er.replaces;
                }
                else
                {
                    er = new ExportRunner(period, year, false, prefix, language, bAgaRebuild, false, comHelper.GetCurrentUser(_us), type, connString, bIntegCheck);
                }
            }
            else
            {
                er = new ExportRunner(period, year, false, prefix, language, bAgaRebuild, false, comHelper.GetCurrentUser(_us), type, connString, bIntegCheck);
            }
            
            er.skipPreviousMsgCheck = bSkipLastMsgCheck;
            main = new CEnvelope();
            main.m_info.innsender.norskIdentifikator = org;
            main.m_inns.innsending.meldingsId = prefix + er.MeldingsID.ToString();
            // Uses the same zero padding as SendNullMelding. For example, period 11 stays "11" and
            // period 4 becomes "04".
            main.m_inns.innsending.kalendermaaned = year.ToString() + "-" + (period > 9 ? period.ts() : "0" + period);

            er.WorkerReportsProgress = true;
            er.WorkerSupportsCancellation = true;
            er.ProgressChanged += new ProgressChangedEventHandler(bg_progressChanged);
            er.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_completed);
            er.errorHandler += new ErrorOccured(this.ErrorHandler);
            er.informationHandler += new InfoHandler(this.InformationHandler);
            er.RunWorkerAsync();
        }
        /// <summary>
        /// Finishes a real run on the UI thread. Each early return rolls back the job, whether from
        /// a user cancel, a cancel in the error view, a preview that is not confirmed or a declined
        /// send. A failed send also rolls back.
        /// </summary>
        void RealRunFinished(bool UserCancelled, int jobid, TimeSpan elapsed, MELDINGSTYPE tp, List<ErrorInformation> error)
        {
            string validErr = "";
            if (null != prg)
                prg.Close();
            if (UserCancelled)
            {
                m_log.RollBackJob(jobid);
                return;
            }
            XMLValidator validator = new XMLValidator();
            validator.Validate(Serialize(edag), "");
            if (validator.ValidationFailed())
            {
                validErr = "<br/><br/>Validering av xml feilet. Dersom meldingen likevel sendes til AltInn vil den bli avvist. " + Environment.NewLine + validator.ValidationErrorText();
                Log("Validering av xml feilet" + validator.ValidationErrorText());
            }
            // The error view opens only when integrity checking was requested. Without that
            // option, validation errors are written to the log but not shown before sending.
            if (m_bDoIntegCheck)
            {
                // For an INNTEKTSMELDING only the employee check runs. Other types run the full
                // set of checks.
                string strIntegErr = DoIntegrityCheck(tp == MELDINGSTYPE.INNTEKTSMELDING);
                if (!string.IsNullOrEmpty(strIntegErr) || validator.ValidationFailed() || error.Count > 0)
                {
                    ErrorView ev;
                    if (validator.ValidationFailed())
                        ev = new ErrorView(validErr, strIntegErr, error);
                    else
                        ev = new ErrorView(null, strIntegErr, error);
                    comHelper.SetIcon(ev.Handle, "Pelbenor");
                    ev.ShowDialog();
                    if (ev.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        m_log.RollBackJob(jobid);
                        return;
                    }
                }
            }
            if (m_bPrevw)
            {
                if (!ShowSumUp(false, elapsed, "A-meldingen er klar til å sendes.\r\nHusk å hente og kontrollere tilbakemeldingen."))
                {
                    m_log.RollBackJob(jobid);
                    return;
                }
            }

            if (!m_bSendManually)
            {
                if (System.Windows.MessageBox.Show(@"Klar til å sende inn A-melding, vil du fortsette?", "Send", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    m_log.RollBackJob(jobid);
                    return;
                }
            }
            int ret = SendMelding(jobid);
            if (ret > 0)
            {
                if (!m_bSendManually)
                    System.Windows.MessageBox.Show(string.Format(layhandler.GetLayoutString(c_layname, "sendtmelding", "A-Meldingen er sendt ({0}). " +
                        "Så snart meldingen er behandlet vil det komme en tilbakemelding du må kontrollere for eventuelle avvik i innsendingen", 1, 2, "latCtrls"), 
                        ret),
                            layhandler.GetLayoutString(c_layname, "sentcaption", "Sendt", 1, 2, "latCtrls"), 
                            MessageBoxButton.OK, 
                            MessageBoxImage.Asterisk);
            }
            else
            {
                m_log.RollBackJob(jobid);
                if (!m_bSendManually)
                    System.Windows.MessageBox.Show(@"Innsending feilet");
            }
        }
        bool m_bDoIntegCheck = true;
        bool m_bPrevw = true;
        bool m_bSendManually = false;
        bool m_bSkipZip = false;
        /// <summary>
        /// Starts a test generation with the test flag and integrity check enabled in the runner.
        /// No envelope is built and no job is rolled back later, because TestRunFinished never
        /// sends.
        /// </summary>
        void TestRun(int period, string org, string prefix, string language, bool bAgaRebuild, MELDINGSTYPE type, bool bSkipLastMsgCheck)
        {
            int year = comHelper.GetClientYear(_us);
            prg = new Progress();
            prg.Show();
            prg.Step();
            prg.SetStatus("Genererer melding");
            prg.SetStepVal(1);
            prg.Refresh();
            prg.Step();
            prg.SetStatus("Oppretter A-melding");
            prg.Refresh();

            ExportRunner ers = new ExportRunner(period, year, true, prefix, language, bAgaRebuild, false,
                comHelper.GetCurrentUser(_us), type, connString, true);
            
            ers.skipPreviousMsgCheck = bSkipLastMsgCheck;
            ers.WorkerReportsProgress = true;
            ers.WorkerSupportsCancellation = true;
            ers.ProgressChanged += new ProgressChangedEventHandler(bg_progressChanged);
            ers.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_completed);
            ers.errorHandler += new ErrorOccured(this.ErrorHandler);
            ers.informationHandler += new InfoHandler(this.InformationHandler);
            ers.RunWorkerAsync();
        }


        /// <summary>
        /// Shows validation, integrity and runner errors in the error view. Unless the user cancels
        /// there, it shows the summary. The summary message is null when there were errors, and
        /// "Melding er generert" when there were none.
        /// </summary>
        void TestRunFinished(bool UserCancelled, TimeSpan elapsed, MELDINGSTYPE tp, List<ErrorInformation> error)
        {
            
            bool bErr = false;
            string validErr = "";
            if (null != prg)
                prg.Close();
            if (UserCancelled)
            {
                return;
            }
            XMLValidator validator = new XMLValidator();
            validator.Validate(Serialize(edag), "");
            if (validator.ValidationFailed())
            {
                validErr = "Validering av xml feilet " + Environment.NewLine + validator.ValidationErrorText();
                Log("Validering av xml feilet" + validator.ValidationErrorText());
            }

            string error_msg = DoIntegrityCheck(tp == MELDINGSTYPE.INNTEKTSMELDING);

            if (!string.IsNullOrEmpty(error_msg) || validator.ValidationFailed() || error.Count > 0)
            {
                bErr = true;
                ErrorView ev;
                if (validator.ValidationFailed())
                    ev = new ErrorView(validErr, error_msg, error);
                else
                    ev = new ErrorView(null, error_msg, error);
                comHelper.SetIcon(ev.Handle, "Pelbenor");
                ev.ShowDialog();
                if (ev.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                    return;
            }
            else
                bErr = false;

            string xml = Serialize(edag);
            ShowSumUp(true, elapsed, (bErr ? null : @"Melding er generert"));
        }

        /// <summary>
        /// Writes edag as a zip file containing one entry. GetBuffer is limited to Length because
        /// the buffer can be larger than the data written. Any exception returns false.
        /// </summary>
        private bool CompressEdagToFile(string filename, string internalFileName = "Vedlegg.xml")
        {
            try
            {
                using (var ex = CompressString(Serialize(edag), internalFileName, System.Text.Encoding.UTF8))
                {
                    ex.Position = 0;
                    using (var fs = File.Create(filename))
                    {
                        var buffer = ex.GetBuffer();
                        fs.Write(buffer, 0, (int)ex.Length);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates or overwrites zipfilename with one entry. enc goes only to the ZipFile
        /// constructor, and the entry content is always UTF-8 bytes. Any exception returns false.
        /// </summary>
        private bool CompressToFile(string content, string filename, string zipfilename, Encoding enc)
        {
            try
            {
                using (ZipFile zip = new ZipFile(zipfilename, enc))
                {
                    zip.AddEntry(filename, Encoding.UTF8.GetBytes(content));
                    zip.Save();
                }
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds an in-memory zip with one UTF-8 entry. The stream is rewound to position 0 so
        /// callers read it from the start.
        /// </summary>
        private MemoryStream CompressString(string content, string filename, Encoding enc)
        {
            MemoryStream ms = null;
            ZipFile zip = new ZipFile();
            zip.AddEntry(filename, Encoding.UTF8.GetBytes(content));
            ms = new MemoryStream();
            zip.Save(ms);
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        /// <summary>
        /// Returns null when every check passed, or the checker's error text otherwise. The checks
        /// run in order, and a failure sets a flag without stopping the later checks. With
        /// bOnlyEmps, only the employee check runs.
        /// </summary>
        private string DoIntegrityCheck(bool bOnlyEmps = true)
        {
            IntegrityCheck ic = new IntegrityCheck(edag);
            bool bRet = false;
            Progress p = new Progress();
            p.SetStatus(@"Kontrollerer ansattopplysninger");
            p.SetStepVal(15);
            if (!ic.CheckAllEmployees())
                bRet = true;
            if (bOnlyEmps)
            {
                p.Close();
                if (bRet)
                    return ic.ErrorText;
                return null;
            }
            p.SetStatus(@"Kontrollerer summer");
            p.SetStepVal(40);
            if (!ic.CheckSums())
                bRet = true;

            p.SetStatus(@"Kontrollerer transer");
            p.SetStepVal(65);
            if (!ic.CheckTranses())
                bRet = true;
            p.SetStatus(@"Kontrollerer virksomhet");
            p.SetStepVal(75);
            if (!ic.CheckVirksomheter())
                bRet = true;
            p.SetStatus(@"Kontrollerer skattetrekk");
            p.SetStepVal(95);
            if (!ic.CheckTaxdrawSettingOnTranses())
                bRet = true;

            p.Close();
            if (bRet)
                return ic.ErrorText;
            return null;
        }

        /// <summary>
        /// Shows the summary of the current edag. It returns true only when the dialog closes with
        /// OK, which RealRunFinished treats as permission to continue.
        /// </summary>
        bool ShowSumUp(bool bTestRun, TimeSpan elapsed, string message)
        {
            sumView sv = new sumView(edag, bTestRun, elapsed, message);
            if (sv.ShowDialog() == DialogResult.OK)
                return true;
            return false;
        }
        private const string c_layname = "a-ordning";
        CEnvelope main;
        CXmlEdag edag;
        /// <summary>
        /// The m_error text is always appended below the message. The caption defaults to "Error".
        /// </summary>
        void ReportError(string msg, string caption = null)
        {
            System.Windows.MessageBox.Show(msg + Environment.NewLine + m_error, caption ?? "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }
        void ReportInfo(string msg, string caption = null)
        {
            System.Windows.MessageBox.Show(msg + Environment.NewLine + m_error, caption ?? "Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }


        /// <summary>
        /// Serializes any object to an XML string and returns an empty string after showing an
        /// error box if serialization throws. For CXmlEdag, the v2_2 namespace is declared as the
        /// default with no prefix.
        /// </summary>
        internal static string Serialize(Object o)
        {
            try
            {
                XmlSerializer xz = new XmlSerializer(o.GetType());
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                if (o.GetType() == typeof(CXmlEdag))
                    ns.Add(@"", @"urn:ske:fastsetting:innsamling:a-meldingen:v2_2");

                MemoryStream stream = new MemoryStream();
                StreamWriter tw = new StreamWriter(stream, System.Text.Encoding.UTF8);
                xz.Serialize(tw, o, ns);
                StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                stream.Position = 0;
                // Reading the clock year: before the threshold year, the v2_2 namespace text is
                // replaced with v2_0 for any object type, ahead of the report-month check below.
                if (DateTime.Now.Year < 2017)
                    return sr.ReadToEnd().Replace(@"urn:ske:fastsetting:innsamling:a-meldingen:v2_2", @"urn:ske:fastsetting:innsamling:a-meldingen:v2_0");
                if(o.GetType() == typeof(CXmlEdag))
                {
                    var ce = o as CXmlEdag;
                    // Reading the year part of kalendermaaned, before the dash: a report whose
                    // year is below the threshold gets its namespace text changed to v2_1.
                    if(double.Parse(ce.m_lev.kalendermaaned.Split('-')[0]) < 2021.0)
                        return sr.ReadToEnd().Replace(@"urn:ske:fastsetting:innsamling:a-meldingen:v2_2", @"urn:ske:fastsetting:innsamling:a-meldingen:v2_1");
                }
                return sr.ReadToEnd();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, @"ERROR SERIALIZING XML", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            return "";
        }

        /// <summary>
        /// Writes the serialized object to toFile. Exceptions are swallowed, so a failed write
        /// leaves no sign to the caller.
        /// </summary>
        internal static void SerializeToFile(Object o, string toFile)
        {
            try
            {
                using (TextWriter tw = File.CreateText(toFile))
                {
                    tw.Write(Serialize(o));
                }
            }
            catch (Exception) { /*ignored*/ }
        }


        #region Variables

        /// <summary>
        /// Extra text appended to every ReportError and ReportInfo message. The constructor sets it
        /// to an empty string.
        /// </summary>
        private string m_error;

        /// <summary>
        /// Message log used to look up old messages, roll back jobs, store receipt ids and record
        /// replacements.
        /// </summary>
        MessageLog m_log = null;
        #endregion
    }
}
