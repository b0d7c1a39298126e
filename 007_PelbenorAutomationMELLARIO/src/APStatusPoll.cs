/*
 * Runs the EHF/E2B invoice status refresh as an automation task, at most once an hour unless runs
 * are forced. CanExecuteTask reads the access point setting from the client database and throws
 * unless the value is 1 or 3. Execute calls CanExecuteTask first, so a disabled access point ends
 * in a logged error. Execute then measures the time since the newest Done or Error log entry for
 * this task key, found by p_GetLastExecutionTime. Once an hour has passed, it creates the
 * uf_AccessPktLib COM object, hands it the V3 context and calls UpdateFileStatus. Any COM object
 * that was created is released in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using AdoWrapper;
using System.Drawing;
using Pelbenor.BizFactory;
using Pelbenor.Automation.Common;
using Pelbenor.Automation.Common.UI;
using Pelbenor.Automation.Logging;
using Pelbenor.Automation.MELLARIO.Properties;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.Settings;

namespace Pelbenor.Automation.MELLARIO
{
    public class APStatusPoll : AutomationTaskBase, IAutomatedTask
    {
        /// <summary>
        /// Also the key used to look up earlier log entries in p_GetLastExecutionTime, so a
        /// different key would start with no history for the hourly throttle.
        /// </summary>
        public override string TaskKey { get { return "APStatusPoll"; } }

        public PelbenorTaskDomain TaskDomain { get { return PelbenorTaskDomain.EFAKTURA; } }

        public string TaskDescription { get { return "Automatisk oppdater status på EHF/E2B faktura"; } }

        public Image TaskImage { get { return PELBENORHelper.GetImageFromIconID("eFaktura", new Size(16, 16)); } }

        /// <summary>
        /// Activation uses the same access point check, so it throws rather than returning false
        /// when the access point is off.
        /// </summary>
        public bool CanActivateTask() { return CanExecuteTask(); }

        public bool CanExecuteTask()
        {
            //Kontroller at Aksesspunkt er aktivert
            //00 = ikke aktiv
            //01 = test
            //03 = aktiv
            var _setting = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>(@"SELECT AccessPointSetting AS it FROM c..e2bClientSenderSettings", 0);

            // Any other value ends in an exception, so this method never returns false.
            if (_setting == 1 || _setting == 3)
                return true;
            else
                throw new Exception("Aksesspunkt er ikke aktivert for sending. Aksesspunkt må være aktivert for å kunne utføre status sjekk på EHF/E2B faktura");
        }

        /// <summary>
        /// Returns true after a successful refresh and false when the hourly throttle skips the
        /// run. After any exception it also returns false, because ret is never changed; the
        /// exception is logged rather than rethrown.
        /// </summary>
        public bool Execute()
        {
            //Declare
            object objResult = null;
            object objReceiver = null;
            var ret = false;

            try
            {
                //Sjekk at oppgaven kan kjøres
                CanExecuteTask();

                //Hent forrige dato for når task sist ble utført
                if (DateTime.Now.Subtract(p_GetLastExecutionTime()) > TimeSpan.FromHours(1) || AutomationSettings.Get().ForceRunTasks)
                {
                    //Kjør oppdatering av status

                    //Lag instans av biblioteket for status sjekk
                    var activexHelper = new ActivexHelper();
                    // The instance is stored in objReceiver so the finally block can release it
                    // even when a later call throws.
                    activexHelper.CreateObject("uf_AccessPktLib.uf_AccessPkt", ref objReceiver);

                    //Sett brukerintans
                    activexHelper.SetRefProperty(objReceiver, "us", PelbenorContextSingleton.Get().GetV3Context());

                    //Kjør status sjekk
                    activexHelper.CallFunction(objReceiver, "UpdateFileStatus", ref objResult);

                    // A null result and false both count as failure; the object's m_error text is
                    // then read into the same objResult variable.
                    if (objResult == null || !(bool)objResult)
                    {
                        activexHelper.GetProperty(objReceiver, "m_error", ref objResult);
                        var errorsMessage = objResult.SafeToString();
                        // A blank m_error falls back to a fixed message naming the library and
                        // method, so the exception always carries some detail.
                        if (string.IsNullOrWhiteSpace(errorsMessage))
                            errorsMessage = "Metodekall UpdateFileStatus i bibliotek uf_AccessPktLib.uf_AccessPkt feilet";
                        throw new Exception("Feil oppstod under oppdatering av status på EHF/E2B faktura. Detaljer: " + errorsMessage);
                    }

                    p_LogTaskItemProcessed(this, new StackFrame(), "Status oppfrisket på EHF/E2B faktura");

                    return true;
                }
                else
                {
                    // Only a run started from the UI gets a visible warning; scheduled runs write
                    // just a debug line. Example: with the last entry at 09:30 and the time now
                    // 10:15, 45 minutes have passed, which is under one hour, so this branch runs
                    // and false is returned.
                    if (AutomationUtils.IsExecutedFromUI())
                        p_LogTaskItemProcessed(this, new StackFrame(), "Oppdatering av status på EHF faktura ble ikke utført. Det er mindre enn 1 time siden sist sjekk", 0, AutomationLogType.Warning);
                    else
                        p_DebugLog(this, "Oppdatering av status på EHF faktura ble ikke utført. Det er mindre enn 1 time siden sist sjekk");

                    return false;
                }
            }
            catch (Exception ex)
            {
                // Errors from CanExecuteTask, COM creation or a failed refresh end up here and are
                // logged, so the caller sees only false.
                p_LogTaskItemError(this, new StackFrame(), ex);
            }
            finally
            {
                // The null check covers failures before the object was created, and IsComObject
                // keeps ReleaseComObject from being called on anything that is not a COM wrapper.
                if (objReceiver != null && Marshal.IsComObject(objReceiver))
                {
                    Marshal.ReleaseComObject(objReceiver);
                }
            }

            return ret;
        }

        public List<IAutomationCustomControl> GetCustomControls()
        {
            return null;
        }

        public List<PelbenorTaskSolution> GetSolutionAlternatives()
        {
            return null;
        }

        /// <summary>
        /// Creates an empty option list once and caches it in _options; this task defines no
        /// settings.
        /// </summary>
        public List<PelbenorTaskOption> GetTaskOptions()
        {
            if (_options == null)
            {
                _options = new List<PelbenorTaskOption>();
            }
            return _options;
        }

        /// <summary>
        /// Returns the date of the newest Done or Error log entry for TaskKey. It returns
        /// DateTime.MinValue when there is no entry, the date cannot be parsed or the lookup
        /// throws. With MinValue the elapsed time is far above one hour, so a task with no history
        /// runs at once.
        /// </summary>
        private DateTime p_GetLastExecutionTime()
        {
            try
            {
                var sentDT = AutomationLoggerSingleton.Get().GetTaskLogElements(TaskKey, new List<int> { (int)AutomationLogType.Done, (int)AutomationLogType.Error }, 1);
                if (!sentDT.IsNullOrEmpty())
                {
                    var strDate = sentDT.Rows[0]["Date"].SafeToString();
                    if (!string.IsNullOrEmpty(strDate))
                    {
                        var date = DateTime.MinValue;
                        if (DateTime.TryParse(strDate, out date))
                            return date;
                    }
                }
            }
            catch (Exception ex)
            {
                // Lookup failures are logged but swallowed, so Execute carries on using MinValue.
                p_LogTaskItemError(this, new StackFrame(), new Exception("Fant ikke dato for forrige oppdatering av faktureringsmåte: " + ex.Message));
            }
            return DateTime.MinValue;
        }
    }
}
