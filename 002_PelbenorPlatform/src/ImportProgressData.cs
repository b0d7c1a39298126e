/*
 * Carries an import's progress percentage, a current task description and optionally a newly added
 * log element; the two constructors differ only in whether NewLogElement is set.
 */
using Pelbenor.Platform.Helpers;

namespace Pelbenor.Platform
{
    public class ImportProgressData
    {
        public 
            int Percent { get; set; }
        public  string CurrentTask { get; set; }
        public PlatformAPILogElement NewLogElement { get; set; } 

        public ImportProgressData(int percent, string currentTask)
        {
            this.Percent = percent;
            this.CurrentTask = currentTask;
        }

        public ImportProgressData(int percent, string currentTask, PlatformAPILogElement newElement)
        {
            this.Percent = percent;
            this.CurrentTask = currentTask;
            this.NewLogElement = newElement;
        }
    }
}
