/*
 * Holds the four button texts a wizard uses. The flows show the cancel label on the close button
 * before the last page and the complete label on it. Defaults builds a new Norwegian set on each
 * access.
 */
namespace Pelbenor.WizardHelper
{
    public class FlowLabels
    {
        public string MovePreviousLabel { get; }
        public string MoveNextLabel { get; }
        public string CancelLabel { get; }
        public string CompleteLabel { get; }

        public FlowLabels(string movePreviousLabel, string moveNextLabel, string cancelLabel, string completeLabel)
        {
            MovePreviousLabel = movePreviousLabel;
            MoveNextLabel = moveNextLabel;
            CancelLabel = cancelLabel;
            CompleteLabel = completeLabel;
        }

        public static FlowLabels Defaults
        {
            get { return new FlowLabels("Forrige", "Neste", "Avbryt", "Ferdig"); }
        }
    }
}
