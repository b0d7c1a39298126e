using System.Windows.Forms;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform.UI
{
    public partial class frmWaitForIt : Form
    {
        public string WaitLabel 
        {
            get
            {
                return lblWaitText.Text;
            }
            set
            {
                lblWaitText.Text = value;
            }

        
        }
        public frmWaitForIt(string waitText)
        {
            InitializeComponent();
            this.Icon = PELBENORHelper.GetPelbenorIcon();
            lblWaitText.Text = waitText;

            this.FormClosing += new FormClosingEventHandler(FrmWaitForIt_FormClosing);
        }

        /// <summary>
        /// If the user closes the window by pressing the 'x' button, then we don't want it to be closed.
        /// The program must remember to explicity close this form. Else, the view will dissapear on the client pc
        /// even if the actual program is still running.
        /// </summary>
        private void FrmWaitForIt_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// These hide Form.Close and Form.Dispose instead of overriding them, so only calls made
        /// through a frmWaitForIt reference unhook the guard. A Close call through a Form reference
        /// is still cancelled.
        /// </summary>
        public new void Close()
        {
            // The guard is removed first; otherwise base.Close would raise FormClosing and be
            // cancelled like a user close.
            this.FormClosing -= new FormClosingEventHandler(FrmWaitForIt_FormClosing);
            base.Close();
        }

        public new void Dispose()
        {
            this.FormClosing -= new FormClosingEventHandler(FrmWaitForIt_FormClosing);
            base.Dispose();
        }

    }
}
