/*
 * Defines one wizard step: its position, name, description, content and a veto check for each
 * move. Switch turns content caching on or off.
 */
using System;

namespace Pelbenor.WizardHelper
{
    public interface IPage
    {
        int Index { get; set; }
        string Name { get; }
        string Description { get; }
        void AttachFlowControl(IFlowControl flowControl);
        IPageContent GetContent();
        void Hide();
        void Close();
        bool ValidateMoveNext();
        bool ValidateMovePrevious();
        bool ValidateClose();
    }

    public enum Switch
    {
        Off,
        On
    }
}
