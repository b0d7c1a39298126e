/*
 * Wizard page where the user picks between posting only new entities and also updating existing
 * ones. The constructor restores the last choice from the "PlatformWizard"/"Mode" settings under
 * the key postOnly. ValidateMoveNext requires a choice, saves it, and sets DisablePUT on the
 * shared WizardSelections, which the upload page reads later. Settings errors are logged and
 * swallowed, so they never block the wizard.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.Settings;
using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.UI.WizardStuff
{
    public partial class ucUploadMode : UserControl, IPage, IPageContent
    {
        private IFlowControl _flow;
        private WizardSelections _wizSelections;
        /// <summary>
        /// Loaded in the constructor and reused when saving; it stays null if that load threw.
        /// </summary>
        private GSettings _settingSelection;

        #region Properties

        public int Index { get; set; }

        public string Description
        {
            get { return "Velg modus"; }
        }

        #endregion

        #region Constructor

        public ucUploadMode(WizardSelections wizSelections)
        {
            InitializeComponent();
            _wizSelections = wizSelections;
            // Must run after InitializeComponent, because it sets the radio buttons.
            LoadPreviousMode();
        }

        #endregion

        #region Methods - Public
        public void AttachFlowControl(IFlowControl flowControl)
        {
            _flow = flowControl;
        }

        public void Close()
        {
        }

        public IPageContent GetContent()
        {
            return this;
        }

        public bool ValidateClose()
        {
            return true;
        }

        public bool ValidateMoveNext()
        {
            // Both buttons are unchecked only when loading the previous mode failed, so the user
            // must then pick one explicitly.
            if (!radioPostOnly.Checked && !radioPostAndPut.Checked)
            {
                MessageBox.Show("Modus må velges før du kan gå videre", "Modus mangler", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return false;
            }
            // A failed save is only logged, so moving on still succeeds and DisablePUT is still
            // set.
            SaveSelectedMode();
            // Post only sets DisablePUT to true; post and update sets it to false.
            _wizSelections.DisablePUT = radioPostOnly.Checked;
            return true;
        }

        public bool ValidateMovePrevious()
        {
            return true;
        }
        #endregion

        #region Methods - Private

        private void LoadPreviousMode()
        {
            try
            {
                _settingSelection = GSettings.Get("PlatformWizard", "Mode");
                // Defaults to false, so with no stored value the "new and update existing" option
                // is checked.
                bool postOnly = _settingSelection.GetSetting<bool>("postOnly", false);
                radioPostAndPut.Checked = !postOnly;
                radioPostOnly.Checked = postOnly;
            }
            catch (Exception e)
            {
                PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), e);
            }
        }

        private void SaveSelectedMode()
        {
            try
            {
                if (_settingSelection == null)
                {
                    // Fetches the settings again if the constructor's load failed before assigning
                    // them.
                    _settingSelection = GSettings.Get("PlatformWizard", "Mode");
                }
                _settingSelection.AddUpdateSetting("postOnly", radioPostOnly.Checked);
                _settingSelection.Save();
            }
            catch (Exception e)
            {
                PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), e);
            }

        }

        #endregion

        #region IPage Members

        /// <summary>
        /// The explicit interface members map straight onto the control's own Name, Hide, Width and
        /// Height.
        /// </summary>
        string IPage.Name
        {
            get { return this.Name; }
        }

        void IPage.Hide()
        {
            this.Hide();
        }

        #endregion

        #region IPageContent Members

        int IPageContent.Width
        {
            get { return this.Width; }
            set { this.Width = value; }
        }

        int IPageContent.Height
        {
            get { return this.Height; }
            set { this.Height = value; }
        }

        #endregion
    }
}
