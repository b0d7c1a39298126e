/*
 * These are the navigation requests the view sends on button clicks. Each returns false when the
 * move or close did not happen.
 */
namespace Pelbenor.WizardHelper
{
    public interface IFlow
    {
        bool MovePrevious();
        bool MoveNext();
        bool Close();
    }
}
