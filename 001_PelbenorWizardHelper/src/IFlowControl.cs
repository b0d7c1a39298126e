/*
 * These are what a page and its content may call back into the flow. They enable or disable
 * buttons, freeze or unfreeze all navigation, and redirect the previous or next step by page name.
 */
namespace Pelbenor.WizardHelper
{
    public interface IFlowControl
    {
        bool MovePreviousEnabled { set; }
        bool MoveNextEnabled { set; }
        bool CloseEnabled { set; }
        void SuspendFlow();
        void ResumeFlow();
        void SelectPreviousPage(string pageName);
        void SelectNextPage(string pageName);
    } 
}
