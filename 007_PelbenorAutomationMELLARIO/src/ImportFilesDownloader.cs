using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.Settings;
using Pelbenor.Import.Settings;
using Pelbenor.Import.Source.Helpers;
using Pelbenor.Automation.Common;
using Pelbenor.Automation.Common.UI;
using Pelbenor.Automation.Logging;
using Pelbenor.Automation.MELLARIO.Properties;

namespace Pelbenor.Automation.MELLARIO
{
    public class ImportFilesDownloader : AutomationTaskBase, IAutomatedTask
    {
        private SemaphoreSlim _signal = null;

        /// <summary>
        /// Task domâ€¡ene som dekkes av tasken
        /// </summary>
        public  PelbenorTaskDomain TaskDomain
        { get { return PelbenorTaskDomain.SalesAndPurchase; } }

        /// <summary>
        /// Beskrivelse av Tasken
        /// </summary>
        public string TaskDescription
        { get { return "Hent varedata fra FTP (NOBB/NELFO)"; } }

        /// <summary>
        /// Bitmap som inneholder bilde av Tasken
        /// </summary>
        public System.Drawing.Image TaskImage
        { get { return PELBENORHelper.GetImageFromIconID("foresporsel_pa_bilag", new System.Drawing.Size(16, 16)); } }

        /// <summary>
        /// En unik nøkkel for Tasken (f eks "msgtestxxx"?)
        /// </summary>
        public override string TaskKey
        { get { return "ftp_download"; } }
      
        /// <summary>
        /// Return true if you can enable/activate the task
        /// </summary>
        public  bool CanActivateTask()
        { return true; }

        /// <summary>
        /// Return true if you can execute the task
        /// </summary>
        public bool CanExecuteTask()
        { return true; }


        /// <summary>
        /// Execute the task
        /// </summary>
        public  bool Execute()
        {
            return Task.Run(async () => { return await ExecuteAsync(); }).Result;
        }

        /// <summary>
        /// Oppdaterer varemodul med data fra fil.
        /// Hvis det finnes flere filer, vil metoden forsøke å importere alle filene/filmappene som ligger.
        /// </summary>
        public async Task<bool> ExecuteAsync()
        {
            try
            {
                // Skal taskens kjøring hoppes over?
                DateTime lastRun = p_GetLastExecutionTime();
                // Outside the UI, a run within three hours of the last logged run is skipped
                // unless ForceRunTasks is set; a run from the UI, or one more than three hours
                // after the last, always goes ahead. Example: last run 10:00, now 12:30 gives 2.5
                // hours, so it is skipped by default.
                bool forceRun = (!AutomationUtils.IsExecutedFromUI() &&
                    (DateTime.Now.Subtract(lastRun).TotalHours <= 3)) ? AutomationSettings.Get().ForceRunTasks
                    : true; // Combined with lastRun check, this forces a new run every three hours at least.

                if (forceRun)
                {
                    // A fresh semaphore with count 0 and max 1 per run, so the wait below blocks
                    // until the completion handler releases it once.
                    _signal = new SemaphoreSlim(0, 1);
                    bool workbegun = false;
                    
                    var worker = new FTPWorker();
                    // The handler is attached before any download starts, so a server that
                    // finishes at once still gets logged and can release the semaphore.
                    worker.FTPWorkCompleted += Worker_FTPWorkCompleted;

                    var ftpsettings = ImportFTPSettings.GetAll();
                    // Nothing to wait for when no server is active; the task logs this and still
                    // returns true.
                    if (ftpsettings.IsNullOrEmplty() 
                        || !ftpsettings.Any(s => s.IsActive == true))
                    {
                        p_LogTaskItemProcessed(this, new StackFrame(), "Ingen FTP-Servere er aktivert for nedlasting", 0, AutomationLogType.TypeInformation);
                    }
                    else
                    {
                        foreach (var f in ftpsettings)
                        {
                            if (f.IsActive)
                            {
                                // Every active server downloads into the same local import folder,
                                // overwriting whatever LocalPath the stored setting had.
                                f.LocalPath = ClientImportSettings.Get().LocalFolder;
                                worker.BeginDownloadFiles(f);
                                workbegun = true;
                            }
                        }

                        // Waiting only when at least one download was started; otherwise no
                        // completion event would come and the wait would always run to the
                        // timeout.
                        if (workbegun)
                        {
                            // The wait is capped at one hour; on timeout the method still returns
                            // true with downloads possibly still running.
                            await _signal.WaitAsync(new TimeSpan(1, 0, 0));
                        }
                    }
                }
                else
                {
                    p_DebugLog(this, "Sjekk mot FTP-Servere ikke gjennomført. Sjekk vil bli utført med 3 timers mellomrom");
                }
                return true;
            }
            catch (Exception ex)
            {
                p_LogTaskItemError(this, new StackFrame(), ex, 0);
            }
            return false;
        }

        /// <summary>
        /// Returns the date of the newest log entry of the listed types for this task key, or
        /// DateTime.MinValue when there is none or it cannot be parsed, which makes the three-hour
        /// check always pass.
        /// </summary>
        private DateTime p_GetLastExecutionTime()
        {
            var tbl = AutomationLoggerSingleton.Get().GetTaskLogElements(this.TaskKey,
                            new List<int>() {
                                 (int)AutomationLogType.ActionTypeTask,
                                 (int)AutomationLogType.TypeError,
                                 (int)AutomationLogType.TypeFinished },
                            1);
            if (!tbl.IsNullOrEmpty())
            {
                string lastrun = tbl.Rows[0]["Date"].SafeToString();
                if (!string.IsNullOrEmpty(lastrun))
                {
                    DateTime lastru = DateTime.MinValue;
                    DateTime.TryParse(lastrun, out lastru);

                    return lastru;
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Hvis tasken oppretter egne brukerinputkontroller i UI'et, kan disse hentes ut for dette.
        /// I UI'et vil uinputkontrollene presenteres i en egen fane ("Hjelp/info osv").
        /// </summary>
        /// <returns>en liste av IAutomationCustomControl, som innholder kontrollen + evt andre attributter</returns>
        public List<IAutomationCustomControl> GetCustomControls()
        {
            var item = new ucTaskInformation(Resources.importfiles_info_HTML, "Informasjon");
            return new List<IAutomationCustomControl>() { item };
        }

        /// <summary>
        /// Called once per server; errors are logged with the server description and do not stop
        /// the other servers.
        /// </summary>
        private void Worker_FTPWorkCompleted(object sender, DownloadResult result)
        {
            if (result.Error != null)
            {
                p_LogTaskItemError(this, new StackFrame(), 
                    new Exception($"{result.ServerDescription}: {result.Error.Message}", result.Error), 0);
            }
            else
            {
                string logEntry = null;
                if (result.FileCount == 0)
                {
                    logEntry = "Ingen nye filer funnet";
                }
                else
                {
                    logEntry = $"{result.FileCount} fil(er) ble lastet ned";
                }
                p_LogTaskItemProcessed(this, new StackFrame(), 
                    $"{result.ServerDescription}: {logEntry}", 0, AutomationLogType.ActionTypeTask);
            }

            // The semaphore is released only when the worker queue is empty, so the awaiting run
            // resumes after the last server and not the first.
            if (((Pelbenor.Import.Source.Helpers.FTPWorker)sender).QueueCount == 0)
            { _signal.Release(); }
        }

        /// <summary>
        /// Hvis tasken har muligheten for å utlede løsninger på feilsituasjoner, er dette tasken som beskriver løsningene.
        /// </summary>
        /// <returns>en liste av typen PelbenorTaskSolution som inneholde selve logikken for løsningen</returns>
        public List<PelbenorTaskSolution> GetSolutionAlternatives()
        { return null; }

        /// <summary>
        /// En liste som inneholder valgfrie innstillinger konfigurert for Tasken
        /// </summary>
        /// <returns>en liste med PelbenorTaskOptions</returns>
        public List<PelbenorTaskOption> GetTaskOptions()
        { return null; }





    }
}
