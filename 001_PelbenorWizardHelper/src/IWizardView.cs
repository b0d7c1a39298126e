/*
 * The window a flow drives, with write-only button texts and states, a blocking Show, page updates
 * and Close. The flows dispose it when their own Show returns.
 */
using System;
using System.Windows.Forms;

namespace Pelbenor.WizardHelper
{
    public interface IWizardView : IDisposable
    {
        string MovePreviousLabel { set; }
        string MoveNextLabel { set; }
        string CloseLabel { set; }
        bool MovePreviousEnabled { set; }
        bool MoveNextEnabled { set; }
        bool CloseEnabled { set; }
        void Show(IWin32Window owner);
        void UpdatePage(string description, IPageContent content);
        void Close();
        void AttachFlow(IFlow flow);
    }
}
