/*
 * Hosts a dimension-mapping control that fills the form, hands it the session only once the form
 * is shown, and sets IsMappingChanged when the control reports a save.
 */
using System;
using System.Windows.Forms;

namespace Pelbenor.Platform.UI
{
    public partial class frmDimensionMapping : Form
    {
        private PlatformSession _session;
        private UserControls.ucDimensionMapping ctrlDimMapping;
        /// <summary>
        /// Starts false, is only ever set to true and is never reset, so callers can still read it
        /// after the form closes.
        /// </summary>
        public bool IsMappingChanged { get; private set; }

        public frmDimensionMapping(PlatformSession session)
        {
            InitializeComponent();

            // A null session throws before any event is wired.
            if (session == null)
            {
                throw new ArgumentException("Session is null. Can not fetch data from web");
            }
            this.Icon = Pelbenor.Common.HelpLib.PELBENORHelper.GetIconFromID("pin_green", new System.Drawing.Size(16, 16));

            _session = session;

            ctrlDimMapping = new UserControls.ucDimensionMapping() { Dock = DockStyle.Fill };

            ctrlDimMapping.MappingSaved += CtrlDimMapping_MappingSaved;
            this.Controls.Add(ctrlDimMapping);

            this.Shown += FrmDimensionMapping_Shown;
        }

        private void CtrlDimMapping_MappingSaved(object sender, EventArgs e)
        {
            this.IsMappingChanged = true;
        }

        private void FrmDimensionMapping_Shown(object sender, EventArgs e)
        {
            // The control receives the session here rather than in the constructor.
            ctrlDimMapping.SetSession(_session);
            ctrlDimMapping.SetSaveButtonVisible(true);
        }
    }
}
