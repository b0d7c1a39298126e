/*
 * The control shown for a page; the view sizes it and the page gives it the flow control.
 */
namespace Pelbenor.WizardHelper
{
    public interface IPageContent
    {
        int Width { get; set; }
        int Height { get; set; }
        void Close();
        void AttachFlowControl(IFlowControl flowControl);
    }
}
