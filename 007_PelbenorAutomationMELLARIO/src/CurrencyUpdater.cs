/*
 * Downloads new currency rates through the uValutaKursLib COM library as a scheduled automation
 * task. CanExecuteTask first proves that the library can be instantiated and that the configured
 * download source is not nationalbanken.dk, and throws otherwise. Execute downloads only during
 * the hour chosen by the update_time option, or when runs are forced. It also downloads only if
 * the newest date in c..valuta_dag is older than the day whose rates should be out, counting times
 * before 16:00 as the previous day. Failures, including a long gap without new rates, are raised
 * inside Execute and logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using AdoWrapper;
using Pelbenor.Automation.Common;
using Pelbenor.Automation.Common.UI;
using Pelbenor.Automation.MELLARIO.Properties;
using Pelbenor.Automation.Logging;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.Settings;
using Pelbenor.BizFactory;

namespace Pelbenor.Automation.MELLARIO
{
    public class CurrencyUpdater : AutomationTaskBase, IAutomatedTask
    {
        /// <summary>
        /// Key identifier for implementation of IAutomatedTask
        /// </summary>
        public override string TaskKey { get { return "currency_updater"; } }

        /// <summary>
        /// Implementation of IAutomatedTask
        /// </summary>
        public PelbenorTaskDomain TaskDomain { get { return PelbenorTaskDomain.GENERAL; } }

        /// <summary>
        /// Task description identifier for implementation of IAutomatedTask
        /// </summary>
        public string TaskDescription { get { return "Oppdater valutakurser"; } }

        /// <summary>
        /// Task image
        /// </summary>
        public Image TaskImage { get { return PELBENORHelper.GetImageFromIconID("currency_euro", new Size(16, 16)); } }

        /// <summary>
        /// Check if task can be activated
        /// </summary>
        /// <returns></returns>
        public bool CanActivateTask() { return CanExecuteTask(); }

        /// <summary>
        /// Check if task can be executed
        /// </summary>
        /// <returns></returns>
        public bool CanExecuteTask()
        {
            //Check if libs are OK
            if (p_IsCurrencyLibOK())
                return p_IsDownloadSourceOk();
            else
                throw new Exception("Failed to create instance of COM library"); //Skal ikke komme hit
        }

        /// <summary>
        /// Execute task
        /// </summary>
        /// <returns></returns>
        public bool Execute()
        {
            // Declared outside the try so the finally block can release it.
            object objCurrency = null;
            object objResult = null;
            var activexHelper = new ActivexHelper();
            var ret = false;
            // forceRun is set only when the scheduled hour matches, or runs are forced, and newer
            // rates are due. clientNotUpdated records the case where the hour matched but the
            // rates were already current, and it selects the skip message.
            var forceRun = false;
            var clientNotUpdated = false;

            try
            {
                //Check if Task can be executed
                CanExecuteTask();

                //Check if Options to run task has changed
                GetTaskOptions();

                var lastClientCurrencyDate = DateTime.MinValue;

                // Only the hour part of the option is used: "18:00" splits to "18" and becomes 18.
                // The minutes never matter, and the check below holds for the whole hour from
                // 18:00 to 18:59.
                var updateTime = PELBENORConvert.ToInt(p_GetOptionValue<string>("update_time", "18:00").Split(':')[0]);

                // Example: a forced run at 10:00 is before C_CURRENCY_PUBLISH_HOUR, so the
                // previous day counts as current. If c..valuta_dag already holds that day, nothing
                // is downloaded. At 18:00 today counts, so a table ending yesterday triggers the
                // download. An empty table gives MinValue, which is older than any day, so the
                // download runs.
                if (DateTime.Now.Hour == updateTime || AutomationSettings.Get().ForceRunTasks)
                {

                    //Get last client currency date
                    lastClientCurrencyDate = p_GetClientCurrencyDate();
                    //Indentyfiser riktig nåværende dato/tid
                    var fixedCurrentDate = DateTime.Now.Hour < C_CURRENCY_PUBLISH_HOUR ? DateTime.Now.Subtract(TimeSpan.FromDays(1)) : DateTime.Now;
                    //Sjekk om noe ny burde lastes ned
                    if (fixedCurrentDate.Date <= lastClientCurrencyDate.Date)
                    {
                        //Ikke gjør ingenting
                        clientNotUpdated = true;
                    }
                    else
                        forceRun = true;
                }

                if (forceRun)
                {
                    // The boolean from CreateObject chooses between running the download and
                    // throwing an explicit exception.
                    if (activexHelper.CreateObject("uValutaKursLib.uValutaKurs", ref objCurrency))
                    {
                        //Set Pelbenor user
                        activexHelper.SetRefProperty(objCurrency, "us", PelbenorContextSingleton.Get().GetV3Context());
                        activexHelper.SetProperty(objCurrency, "SilentMode", true);

                        activexHelper.CallFunction(objCurrency, "DownloadNew", ref objResult);

                        // A null or false result is not yet an error: m_error is checked first,
                        // and only a non-empty message is thrown.
                        if (objResult != null && (bool)objResult)
                        {
                            p_LogTaskItemProcessed(this, new StackFrame(), "Valutakurser er oppdatert");
                            ret = true;
                        }
                        else
                        {
                            activexHelper.GetProperty(objCurrency, "m_error", ref objResult);
                            if (objResult.SafeToString().Length > 0)
                                throw new Exception(objResult.SafeToString());

                            // Without an error text, an empty download is accepted unless the last
                            // stored rate date is at least four days old. Example: a date five
                            // days back gives daysSince 5, and the message states 5 days. At 100
                            // days or more, including the MinValue case of an empty table, the
                            // generic message stays.
                            if (System.DateTime.Now.Subtract(lastClientCurrencyDate).TotalDays >= 4)
                            {
                                var daysSinceMsg = "OBS! Det er veldig lenge siden sist vellykket oppdatering av kurser";
                                var daysSince = (int)DateTime.Now.Subtract(lastClientCurrencyDate).TotalDays;
                                if (daysSince < 100) daysSinceMsg = $"OBS! Det er {daysSince} dager siden sist vellykket oppdatering av kurser";
                                throw new Exception("Ingen nye valutakurser funnet. " + daysSinceMsg);
                            }

                            // ret is set to true here as well, so a download that found nothing
                            // new within four days counts as a success.
                            ret = true;
                            p_LogTaskItemProcessed(this, new StackFrame(), "Ingen nye valutakurser tilgjengelig");
                        }
                    }
                    else
                        throw new Exception("Failed to create instance of uValutaKursLib.uValutaKurs");
                }
                else
                {
                    // A skipped run, whether outside the scheduled hour or because the rates are
                    // current, is also reported as success.
                    ret = true;

                    var message = "Oppdatering av valuta ble ikke gjennomført. Tidspunkt for oppdatering er satt til: " + p_GetOptionValue<string>("update_time", "18:00");
                    // The default message cites the configured time; when the hour matched but
                    // nothing newer was due, the current-rates message replaces it.
                    if (clientNotUpdated)
                    {
                        message = "Oppdatering av valuta ble ikke gjennomført. Siste tilgjengelige kurser er allerede hentet";
                    }

                    // Only runs started from the UI get a visible warning; scheduled runs log at
                    // debug level.
                    if (AutomationUtils.IsExecutedFromUI())
                        p_LogTaskItemProcessed(this, new StackFrame(), message, 0, AutomationLogType.Warning);
                    else
                        p_DebugLog(this, message);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including the m_error text and the stale-rates message, are logged
                // here instead of being rethrown.
                p_LogTaskItemError(this, new StackFrame(), ex);
            }
            finally
            {
                if (objCurrency != null && Marshal.IsComObject(objCurrency))
                {
                    Marshal.ReleaseComObject(objCurrency);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns Options GUI
        /// </summary>
        /// <returns></returns>
        public List<IAutomationCustomControl> GetCustomControls()
        {
            // Returns a single information panel built from the currency_info_HTML resource.
            IAutomationCustomControl customControl = new ucTaskInformation(Resources.currency_info_HTML, "Informasjon", "");
            return new List<IAutomationCustomControl>() { customControl };
        }

        /// <summary>
        /// Hour from which the current day's rates are treated as due; before it, Execute compares
        /// against the previous day.
        /// </summary>
        const int C_CURRENCY_PUBLISH_HOUR = 16;

        /// <summary>
        /// Get the last currency time from the client db
        /// </summary>
        /// <returns></returns>
        private DateTime p_GetClientCurrencyDate()
        {
            try
            {
                var strSQL = @"Select Max(vDato) from c..valuta_dag";
                var sLatest_valuta_dag = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<string>(strSQL,"");
                if (!string.IsNullOrEmpty(sLatest_valuta_dag))
                {
                    DateTime datLatest_valuta_dag = DateTime.MinValue;
                    if (DateTime.TryParse(sLatest_valuta_dag, out datLatest_valuta_dag))
                        return datLatest_valuta_dag;
                }
            }
            catch (Exception ex)
            {
                p_LogTaskItemError(this, new StackFrame(), new Exception("Fant ikke dato for forrige oppdatering av valuta: " + ex.Message));
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns available Task alternatives
        /// </summary>
        /// <returns></returns>
        public List<PelbenorTaskSolution> GetSolutionAlternatives() { return null; }

        /// <summary>
        /// Returns Task options
        /// </summary>
        /// <returns></returns>
        public List<PelbenorTaskOption> GetTaskOptions()
        {
            // The list is built once and cached in _options. Execute calls this method before
            // reading update_time, whose default is "18:00".
            if (_options == null)
            {
                _options = new List<PelbenorTaskOption>();

                PelbenorTaskOption option = new PelbenorTaskOption("update_time", "18:00");
                option.DataType = typeof(string);
                option.Description = "Tidspunkt for oppdatering";

                // Only whole hours are offered, which matches Execute's use of the hour part
                // alone.
                option.AddValueAlternatives(new string[] {"00:00", "01:00",
                                                          "02:00", "03:00",
                                                          "04:00", "05:00",
                                                          "06:00", "07:00",
                                                          "08:00", "09:00",
                                                          "10:00", "11:00",
                                                          "12:00", "13:00",
                                                          "14:00", "15:00",
                                                          "16:00", "17:00",
                                                          "18:00", "19:00",
                                                          "20:00", "21:00",
                                                          "22:00", "23:00"});

                _options.Add(option);
            }

            return _options;
        }

        /// <summary>
        /// Check if the configured download source is supported
        /// </summary>
        /// <returns></returns>
        private bool p_IsDownloadSourceOk()
        {
            //Check Source of download
            var downLoadSourceSetting = GSettings.Get("Valuta", "ValutaNedLasting", false).TextData;
            // Only this exact source string is rejected; any other value passes.
            if (downLoadSourceSetting == "nationalbanken.dk")
                throw new Exception("Automatisk nedlasting av valuta er ikke støttet når kurser blir hentet fra " + downLoadSourceSetting);
            else
                return true;
        }

        /// <summary>
        /// Check if libs are OK by creating them
        /// </summary>
        /// <returns></returns>
        private bool p_IsCurrencyLibOK()
        {
            //Create objects
            object objResult = null;
            // This instance only proves that the COM class can be created and is released in
            // finally; Execute creates its own.
            var activexHelper = new ActivexHelper();
            try
            {
                activexHelper.CreateObject("uValutaKursLib.uValutaKurs", ref objResult);
                if (objResult == null)
                    throw new Exception("CreateObject failed");
                return true;
            }
            catch (Exception e)
            {
                // A throwing CreateObject and a null object both end here, wrapped with a hint
                // that the module may be missing. This method therefore returns true or throws,
                // and the else branch in CanExecuteTask is never reached.
                throw new Exception("Kunne ikke opprette instans av biblioteket for valutakurser (uValutaKursLib.uValutaKurs). Mulig årsak: Modul ikke installert. Teknisk informasjon: " + e.Message);
            }
            finally
            {
                //Release COM object
                if (objResult != null && Marshal.IsComObject(objResult))
                {
                    Marshal.ReleaseComObject(objResult);
                }
            }
        }
    }
}
