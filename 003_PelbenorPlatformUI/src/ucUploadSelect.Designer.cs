using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.UI
{
    partial class ucUploadSelect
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlWarning = new System.Windows.Forms.Panel();
            this.lblWarning = new System.Windows.Forms.Label();
            this.picWarn = new System.Windows.Forms.PictureBox();
            this.pnlWarning.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picWarn)).BeginInit();
            this.SuspendLayout();
            // 
            // flowPanel
            // 
            this.flowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowPanel.Location = new System.Drawing.Point(0, 33);
            this.flowPanel.Margin = new System.Windows.Forms.Padding(5);
            this.flowPanel.Name = "flowPanel";
            this.flowPanel.Padding = new System.Windows.Forms.Padding(10, 10, 0, 0);
            this.flowPanel.Size = new System.Drawing.Size(700, 291);
            this.flowPanel.TabIndex = 0;
            // 
            // pnlWarning
            // 
            this.pnlWarning.Controls.Add(this.lblWarning);
            this.pnlWarning.Controls.Add(this.picWarn);
            this.pnlWarning.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlWarning.Location = new System.Drawing.Point(0, 0);
            this.pnlWarning.Margin = new System.Windows.Forms.Padding(4);
            this.pnlWarning.Name = "pnlWarning";
            this.pnlWarning.Size = new System.Drawing.Size(700, 33);
            this.pnlWarning.TabIndex = 1;
            this.pnlWarning.Visible = false;
            // 
            // lblWarning
            // 
            this.lblWarning.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblWarning.AutoEllipsis = true;
            this.lblWarning.ForeColor = System.Drawing.Color.Red;
            this.lblWarning.Location = new System.Drawing.Point(37, 7);
            this.lblWarning.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(636, 16);
            this.lblWarning.TabIndex = 1;
            this.lblWarning.Text = "Varseltekst";
            // 
            // picWarn
            // 
            this.picWarn.Image = global::Pelbenor.Platform.UI.Properties.Resources.warning_16;
            this.picWarn.Location = new System.Drawing.Point(13, 5);
            this.picWarn.Margin = new System.Windows.Forms.Padding(4);
            this.picWarn.Name = "picWarn";
            this.picWarn.Size = new System.Drawing.Size(20, 26);
            this.picWarn.TabIndex = 0;
            this.picWarn.TabStop = false;
            // 
            // ucUploadSelect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowPanel);
            this.Controls.Add(this.pnlWarning);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,        ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ucUploadSelect";
            this.Size = new System.Drawing.Size(700, 324);
            this.pnlWarning.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picWarn)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowPanel;
        private System.Windows.Forms.Panel pnlWarning;
        private System.Windows.Forms.PictureBox picWarn;
        private System.Windows.Forms.Label lblWarning;

        string IPage.Name
        {
            get
            {
                return this.Name;
            }
        }

        void IPage.Hide()
        {
            this.Hide();
        }

        int IPageContent.Width
        {
            get
            {
                return this.Width;
            }
            set
            {
                this.Width = value;
            }
        }

        int IPageContent.Height
        {
            get
            {
                return this.Height;
            }
            set
            {
                this.Height = value;
            }
        }

    }
}
