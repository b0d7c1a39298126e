namespace Pelbenor.Automation.Common
{
    /// <summary>
    /// The scheduler's settings. ForceRunTasks makes the tasks run now, past their own
    /// time-of-day and interval rules.
    /// </summary>
    public class AutomationSettings
    {
        private static readonly AutomationSettings _instance = new AutomationSettings();

        public static AutomationSettings Get() => _instance;

        public bool ForceRunTasks { get; set; }
    }
}
