using System.Collections.Generic;
using System.Drawing;

namespace Pelbenor.Automation.Common
{
    /// <summary>
    /// A task the automation scheduler runs: it asks CanActivateTask when the task is switched on,
    /// CanExecuteTask and Execute on each run, and the rest to show the task and its settings.
    /// </summary>
    public interface IAutomatedTask
    {
        string TaskKey { get; }
        PelbenorTaskDomain TaskDomain { get; }
        string TaskDescription { get; }
        Image TaskImage { get; }
        bool CanActivateTask();
        bool CanExecuteTask();
        bool Execute();
        List<IAutomationCustomControl> GetCustomControls();
        List<PelbenorTaskSolution> GetSolutionAlternatives();
        List<PelbenorTaskOption> GetTaskOptions();
    }

    /// <summary>The area of the program a task belongs to.</summary>
    public enum PelbenorTaskDomain
    {
        GENERAL,
        Economy,
        SalesAndPurchase,
        EFAKTURA
    }

    /// <summary>A control the scheduler shows on a tab of its own for the task.</summary>
    public interface IAutomationCustomControl
    {
        string Title { get; }
    }

    /// <summary>A way out of a failed run that a task can offer; no task here offers any.</summary>
    public class PelbenorTaskSolution
    {
    }
}
