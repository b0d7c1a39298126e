/*
 * Creating an instance at once builds and shows a new import form, which is kept in a private
 * field.
 */
namespace Pelbenor.Platform.PayRollImport.UI
{
    public class PayRollImport
    {
        private frmPayRollImport _frmPayRollImport;

        public PayRollImport()
        {
            _frmPayRollImport = new frmPayRollImport();
            _frmPayRollImport.Show();
        }
    }
}
