// The host's automation scheduler, its shortest part: `automation <taskkey> [force]` creates the task with
// that TaskKey, asks CanActivateTask and CanExecuteTask, calls Execute, and prints the outcome and the
// task's log lines of this run (c..AutomationLog). "force" sets the scheduler's ForceRunTasks. A refusal
// (the checks throw their reason) is logged as the task's error, as the scheduler does.
using System;
using System.Data;
using System.Linq;
using Pelbenor.Automation.Common;
using Pelbenor.Automation.Logging;
using Pelbenor.Automation.MELLARIO;

namespace V3Host.Starts
{
    [HostStart("automation")]
    public static class Automation
    {
        public static int Run(string[] args)
        {
            var tasks = typeof(CurrencyUpdater).Assembly.GetTypes()
                .Where(t => typeof(IAutomatedTask).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IAutomatedTask)Activator.CreateInstance(t)).ToList();
            var task = tasks.FirstOrDefault(t => args.Length > 0 && t.TaskKey == args[0]);
            if (task == null)
            {
                Console.Error.WriteLine("Usage: automation <taskkey> [force]. Tasks: " + string.Join(", ", tasks.Select(t => t.TaskKey)));
                return 2;
            }

            AutomationSettings.Get().ForceRunTasks = args.Contains("force");
            var allTypes = Enum.GetValues(typeof(AutomationLogType)).Cast<int>().Distinct().ToList();
            var before = AutomationLoggerSingleton.Get().GetTaskLogElements(task.TaskKey, allTypes, 1);
            int lastId = before.Rows.Count > 0 ? Convert.ToInt32(before.Rows[0]["ID"]) : 0;
            bool ok = false;
            try
            {
                ok = task.CanActivateTask() && task.CanExecuteTask() && task.Execute();
            }
            catch (Exception ex)
            {
                AutomationLoggerSingleton.Get().Log(task.TaskKey, AutomationLogType.Error, ex.Message, 0, "scheduler");
            }

            Console.WriteLine($"{task.TaskKey} ({task.TaskDescription}): {(ok ? "OK" : "not done")}");
            var log = AutomationLoggerSingleton.Get().GetTaskLogElements(task.TaskKey, allTypes, 1000);
            foreach (var row in log.Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["ID"]) > lastId).Reverse())
                Console.WriteLine($"{Convert.ToDateTime(row["Date"]):yyyy-MM-dd HH:mm:ss} {(AutomationLogType)Convert.ToInt32(row["LogType"])}: {row["Message"]}");
            return ok ? 0 : 1;
        }
    }
}
