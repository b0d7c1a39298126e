namespace Pelbenor.WizardHelper
{
    partial class DefaultWizardForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.NavigationPanel = new Telerik.WinControls.UI.RadPanel();
            this.CloseButton = new Telerik.WinControls.UI.RadButton();
            this.NextButton = new Telerik.WinControls.UI.RadButton();
            this.PreviousButton = new Telerik.WinControls.UI.RadButton();
            this.ContentPanel = new Telerik.WinControls.UI.RadPanel();
            this.HeaderPanel = new Telerik.WinControls.UI.RadPanel();
            this.TitleLabel = new Telerik.WinControls.UI.RadLabel();
            this.PageDescriptionLabel = new Telerik.WinControls.UI.RadLabel();
            ((System.ComponentModel.ISupportInitialize)(this.NavigationPanel)).BeginInit();
            this.NavigationPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.CloseButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NextButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PreviousButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ContentPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderPanel)).BeginInit();
            this.HeaderPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TitleLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageDescriptionLabel)).BeginInit();
            this.SuspendLayout();
            // 
            // NavigationPanel
            // 
            this.NavigationPanel.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.NavigationPanel.Controls.Add(this.CloseButton);
            this.NavigationPanel.Controls.Add(this.NextButton);
            this.NavigationPanel.Controls.Add(this.PreviousButton);
            this.NavigationPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.NavigationPanel.Location = new System.Drawing.Point(0, 684);
            this.NavigationPanel.Name = "NavigationPanel";
            this.NavigationPanel.Size = new System.Drawing.Size(1064, 50);
            this.NavigationPanel.TabIndex = 0;
            // 
            // CloseButton
            // 
            this.CloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CloseButton.Location = new System.Drawing.Point(942, 14);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(110, 24);
            this.CloseButton.TabIndex = 2;
            this.CloseButton.Text = "Avslutt";
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // NextButton
            // 
            this.NextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.NextButton.Location = new System.Drawing.Point(809, 14);
            this.NextButton.Name = "NextButton";
            this.NextButton.Size = new System.Drawing.Size(110, 24);
            this.NextButton.TabIndex = 1;
            this.NextButton.Text = "Neste";
            this.NextButton.Click += new System.EventHandler(this.NextButton_Click);
            // 
            // PreviousButton
            // 
            this.PreviousButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.PreviousButton.Location = new System.Drawing.Point(693, 14);
            this.PreviousButton.Name = "PreviousButton";
            this.PreviousButton.Size = new System.Drawing.Size(110, 24);
            this.PreviousButton.TabIndex = 0;
            this.PreviousButton.Text = "Forrige";
            this.PreviousButton.Click += new System.EventHandler(this.PreviousButton_Click);
            // 
            // ContentPanel
            // 
            this.ContentPanel.BackColor = System.Drawing.Color.LightGoldenrodYellow;
            this.ContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ContentPanel.Location = new System.Drawing.Point(0, 73);
            this.ContentPanel.Name = "ContentPanel";
            this.ContentPanel.Size = new System.Drawing.Size(1064, 611);
            this.ContentPanel.TabIndex = 1;
            this.ContentPanel.SizeChanged += new System.EventHandler(this.ContentPanel_SizeChanged);
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.HeaderPanel.Controls.Add(this.TitleLabel);
            this.HeaderPanel.Controls.Add(this.PageDescriptionLabel);
            this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(1064, 73);
            this.HeaderPanel.TabIndex = 2;
            // 
            // TitleLabel
            // 
            this.TitleLabel.Font = new System.Drawing.Font("Segoe UI Semibold", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.TitleLabel.Location = new System.Drawing.Point(12, 12);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(119, 30);
            this.TitleLabel.TabIndex = 1;
            this.TitleLabel.Text = "(wizardTitle)";
            // 
            // PageDescriptionLabel
            // 
            this.PageDescriptionLabel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point);
            this.PageDescriptionLabel.Location = new System.Drawing.Point(12, 43);
            this.PageDescriptionLabel.Name = "PageDescriptionLabel";
            this.PageDescriptionLabel.Size = new System.Drawing.Size(108, 21);
            this.PageDescriptionLabel.TabIndex = 0;
            this.PageDescriptionLabel.Text = "(pageDescription)";
            // 
            // DefaultWizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1064, 734);
            this.ControlBox = false;
            this.Controls.Add(this.ContentPanel);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.NavigationPanel);
            this.MinimumSize = new System.Drawing.Size(750, 500);
            this.Name = "DefaultWizardForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "  ";
            ((System.ComponentModel.ISupportInitialize)(this.NavigationPanel)).EndInit();
            this.NavigationPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.CloseButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NextButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PreviousButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ContentPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderPanel)).EndInit();
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TitleLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageDescriptionLabel)).EndInit();
            this.ResumeLayout(false);

        }
        void IWizardView.Close()
        {
            Close();
        }
        #endregion

        private Telerik.WinControls.UI.RadPanel NavigationPanel;
        private Telerik.WinControls.UI.RadButton CloseButton;
        private Telerik.WinControls.UI.RadButton NextButton;
        private Telerik.WinControls.UI.RadButton PreviousButton;
        private Telerik.WinControls.UI.RadPanel ContentPanel;
        private Telerik.WinControls.UI.RadPanel HeaderPanel;
        private Telerik.WinControls.UI.RadLabel PageDescriptionLabel;
        private Telerik.WinControls.UI.RadLabel TitleLabel;
    }
}
