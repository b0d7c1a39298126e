/*
 * Wizard page where the user chooses between importing only new entities and importing new ones
 * while also updating existing ones. The last choice is kept in GSettings under the
 * "PlatformDownloadWizard" group "Mode" as the flag "onlyDownloadNew". That flag is loaded when
 * the page is built and saved when the user moves on. The choice is also copied to
 * WizardSelections.OnlyDownloadNew. Radio texts and the info label are worded for one named entity
 * or for entities in general, depending on how many import handlers the selections hold.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.Settings;
using Pelbenor.WizardHelper;
using Pelbenor.Platform.UI.Properties;

namespace Pelbenor.Platform.UI.WizardStuff
{
    public class ucDownloadMode : UserControl, IPage, IPageContent
    {
        private IFlowControl _flow;
        private WizardSelections _wizSelections;
        /// <summary>
        /// Settings entry read in LoadPreviousMode and reused by SaveSelectedMode, so the flag is
        /// written back to the same entry.
        /// </summary>
        private GSettings _settingSelection;

        private IContainer components;
        private Label lblInfo;
        private PictureBox picMsgIcon;
        private RadioButton radioDownloadAll;
        private RadioButton radioDownloadNew;

        public int Index { get; set; }
        /// <summary>
        /// Includes the selected company's name once a company has been chosen.
        /// </summary>
        public string Description
        {
            get
            {
                if (_wizSelections?.SelectedCompany != null)
                {
                    return $"Velg modus ved import fra selskap {_wizSelections.SelectedCompany.Name}";
                }
                return "Velg import-modus";
            }
        }

        /// <summary>
        /// wizSelections must not be null, since its ImportHandlers is read outside any try block.
        /// Loading the saved mode and setting the labels each catch and log their own errors.
        /// </summary>
        public ucDownloadMode(WizardSelections wizSelections)
        {
            InitializeComponent();
            _wizSelections = wizSelections;
            LoadPreviousMode();
            SetLabels(_wizSelections.ImportHandlers);
        }

        public void AttachFlowControl(IFlowControl flowControl)
        {
            _flow = flowControl;
        }

        public void Close() {}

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
            // Both buttons stay unchecked when loading the saved mode failed, because the designer
            // checks neither. The page then stays until one is chosen.
            if (!radioDownloadNew.Checked && !radioDownloadAll.Checked)
            {
                MessageBox.Show("Modus må velges før du kan gå videre", "Modus mangler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // A failed save is only logged, so moving on still succeeds and the choice still
            // reaches OnlyDownloadNew.
            SaveSelectedMode();

            _wizSelections.OnlyDownloadNew = radioDownloadNew.Checked;

            return true;
        }

        /// <summary>
        /// Going back to the previous page is always allowed.
        /// </summary>
        public bool ValidateMovePrevious()
        {
            return true;
        }

        /// <summary>
        /// A null handler list is caught and logged here, leaving the designer texts in place.
        /// Example: one handler whose display name comes back as "Ansatte" yields "Importer kun nye
        /// ansatte".
        /// </summary>
        private void SetLabels(List<IImportEntityToV3> importHandlers)
        {
            try
            {
                if (importHandlers == null)
                    throw new ArgumentNullException("Can not update info text. ImportHandleres is null/missing");

                if (importHandlers.Count == 1)
                {
                    string entityName = importHandlers[0].GetEntityDisplayName(true).ToLower();
                    radioDownloadNew.Text = $"Importer kun nye {entityName}";
                    radioDownloadAll.Text = $"Importer nye og oppdater eksisterende {entityName}";

                    lblInfo.Text = $"Om du velger å oppdatere eksisterende {entityName} kan data i V3 bli overskrevet";
                }
                else
                {
                    radioDownloadNew.Text = $"Importer kun nye entiteter";
                    radioDownloadAll.Text = $"Importer nye og oppdater eksisterende entiteter";

                    lblInfo.Text = $"En entitet kan være f.eks en ansatt eller et prosjekt. En oppføring i et register.{Environment.NewLine}Eksempel: Om et prosjektnummer eksisterer i V3 klienten så vil ikke dette bli importert/oppdatert fra Alridor om du velger \"Importer kun nye entiteter\"";
                }
            }
            catch (Exception e)
            {
                PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), e);
            }
        }

        private void LoadPreviousMode()
        {
            try
            {
                _settingSelection = GSettings.Get("PlatformDownloadWizard", "Mode");
                // With no stored value the flag defaults to true, so a first run preselects
                // importing only new entities.
                bool onlyDownloadNew = _settingSelection.GetSetting("onlyDownloadNew", true);
                // Both buttons are set from the one flag, so after a successful load exactly one
                // is checked.
                radioDownloadAll.Checked = !onlyDownloadNew;
                radioDownloadNew.Checked = onlyDownloadNew;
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
                // Fetches the entry again when LoadPreviousMode failed to get it.
                if (_settingSelection == null)
                {
                    _settingSelection = GSettings.Get("PlatformDownloadWizard", "Mode");
                }

                _settingSelection.AddUpdateSetting("onlyDownloadNew", radioDownloadNew.Checked);
                _settingSelection.Save();
            }
            catch (Exception e)
            {
                PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), e);
            }
        }

        string IPage.Name
        {
            get { return Name; }
        }

        void IPage.Hide()
        {
            Hide();
        }

        int IPageContent.Width
        {
            get { return Width; }
            set { Width = value; }
        }

        int IPageContent.Height
        {
            get { return Height; }
            set { Height = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.picMsgIcon = new PictureBox();
            this.radioDownloadAll = new RadioButton();
            this.radioDownloadNew = new RadioButton();
            ((ISupportInitialize)(this.picMsgIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblInfo.AutoEllipsis = true;
            this.lblInfo.Location = new System.Drawing.Point(45, 134);
            this.lblInfo.Margin = new Padding(4, 0, 4, 0);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(618, 88);
            this.lblInfo.TabIndex = 12;
            this.lblInfo.Text = "En entitet kan være f.eks en vare eller et prosjekt. En oppføring i et register.";
            // 
            // picMsgIcon
            // 
            this.picMsgIcon.Image = Resources.info_16x16;
            this.picMsgIcon.Location = new System.Drawing.Point(24, 134);
            this.picMsgIcon.Margin = new Padding(4);
            this.picMsgIcon.Name = "picMsgIcon";
            this.picMsgIcon.Size = new System.Drawing.Size(29, 25);
            this.picMsgIcon.TabIndex = 11;
            this.picMsgIcon.TabStop = false;
            // 
            // radioDownloadAll
            // 
            this.radioDownloadAll.AutoSize = true;
            this.radioDownloadAll.Location = new System.Drawing.Point(24, 55);
            this.radioDownloadAll.Margin = new Padding(5);
            this.radioDownloadAll.Name = "radioDownloadAll";
            this.radioDownloadAll.Size = new System.Drawing.Size(307, 20);
            this.radioDownloadAll.TabIndex = 10;
            this.radioDownloadAll.TabStop = true;
            this.radioDownloadAll.Text = "Importer nye og oppdater eksisterende entiteter";
            this.radioDownloadAll.UseVisualStyleBackColor = true;
            // 
            // radioDownloadNew
            // 
            this.radioDownloadNew.AutoSize = true;
            this.radioDownloadNew.Location = new System.Drawing.Point(24, 21);
            this.radioDownloadNew.Margin = new Padding(5);
            this.radioDownloadNew.Name = "radioDownloadNew";
            this.radioDownloadNew.Size = new System.Drawing.Size(173, 20);
            this.radioDownloadNew.TabIndex = 9;
            this.radioDownloadNew.TabStop = true;
            this.radioDownloadNew.Text = "Importer kun nye entiteter";
            this.radioDownloadNew.UseVisualStyleBackColor = true;
            // 
            // ucDownloadMode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.picMsgIcon);
            this.Controls.Add(this.radioDownloadAll);
            this.Controls.Add(this.radioDownloadNew);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.Margin = new Padding(4);
            this.Name = "ucDownloadMode";
            this.Size = new System.Drawing.Size(715, 300);
            ((ISupportInitialize)(this.picMsgIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
