using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Pelbenor.Automation.Logging;
using Pelbenor.BizFactory.Logger;
using Pelbenor.Common.Settings;

namespace Pelbenor.Automation.Common
{
    /// <summary>
    /// What the tasks share: their options and their entries in the automation log.
    /// </summary>
    public abstract class AutomationTaskBase
    {
        public abstract string TaskKey { get; }

        protected List<PelbenorTaskOption> _options;

        /// <summary>
        /// The value chosen in the scheduler (setting "Automation"/TaskKey), else the default of the
        /// option in _options, else defaultValue.
        /// </summary>
        protected T p_GetOptionValue<T>(string key, T defaultValue)
        {
            var fallback = defaultValue;
            var optionDefault = _options?.FirstOrDefault(o => o.Key == key)?.DefaultValue;
            try
            {
                if (optionDefault != null)
                    fallback = (T)Convert.ChangeType(optionDefault, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            return GSettings.Get("Automation", TaskKey).GetSetting(key, fallback);
        }

        protected void p_LogTaskItemProcessed(IAutomatedTask task, StackFrame sf, string message, int itemId = 0, AutomationLogType logType = AutomationLogType.Done)
        {
            AutomationLoggerSingleton.Get().Log(task.TaskKey, logType, message, itemId, p_Source(sf));
        }

        protected void p_LogTaskItemError(IAutomatedTask task, StackFrame sf, Exception ex, int itemId = 0)
        {
            AutomationLoggerSingleton.Get().Log(task.TaskKey, AutomationLogType.Error, ex.Message, itemId, p_Source(sf));
        }

        /// <summary>Goes to the add-ons' debug log, not to the task's log.</summary>
        protected void p_DebugLog(IAutomatedTask task, string message)
        {
            LoggerSingleton.Get().NotifyLog(task.TaskKey + ": " + message, LogType.Debug);
        }

        private static string p_Source(StackFrame sf)
        {
            var method = sf?.GetMethod();
            return method == null ? "" : method.DeclaringType?.FullName + "." + method.Name;
        }
    }
}
