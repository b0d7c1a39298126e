using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Pelbenor.Automation.Common;
using Pelbenor.BizFactory;

namespace Pelbenor.Automation.Logging
{
    /// <summary>
    /// Kinds of entries in the automation log. Done and Error are the older names of TypeFinished
    /// and TypeError, so a task reading either pair finds the same entries.
    /// </summary>
    public enum AutomationLogType
    {
        TypeInformation = 1,
        Warning = 2,
        TypeError = 3,
        Error = TypeError,
        TypeFinished = 4,
        Done = TypeFinished,
        ActionTypeTask = 5
    }

    /// <summary>
    /// The automation log of the client: one row per entry in c..AutomationLog, read by the tasks
    /// to find their last run and by the scheduler to show what happened.
    /// </summary>
    public class AutomationLoggerSingleton
    {
        private static readonly AutomationLoggerSingleton _instance = new AutomationLoggerSingleton();

        public static AutomationLoggerSingleton Get() => _instance;

        public void Log(string taskKey, AutomationLogType logType, string message, int itemId, string source)
        {
            AutomationDb.Execute("INSERT INTO c..AutomationLog (TaskKey, Date, LogType, Message, ItemID, Source, UserName) " +
                                 "VALUES (@TaskKey, @Date, @LogType, @Message, @ItemID, @Source, @UserName)",
                ("TaskKey", taskKey), ("Date", DateTime.Now), ("LogType", (int)logType), ("Message", message),
                ("ItemID", itemId), ("Source", source), ("UserName", PelbenorContextSingleton.Get().CurrentUserName));
        }

        /// <summary>The newest maxCount entries of the task of the given kinds, newest first.</summary>
        public DataTable GetTaskLogElements(string taskKey, List<int> logTypes, int maxCount)
        {
            return AutomationDb.Query($"SELECT TOP {maxCount} ID, TaskKey, Date, LogType, Message, ItemID, Source, UserName FROM c..AutomationLog " +
                                      $"WHERE TaskKey = @TaskKey AND LogType IN ({string.Join(",", logTypes.Select(t => t.ToString()))}) ORDER BY Date DESC, ID DESC",
                ("TaskKey", taskKey));
        }
    }
}
