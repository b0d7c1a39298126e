namespace Pelbenor.Platform.UI.WizardStuff
{
    partial class ucUploadMode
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucUploadMode));
            this.radioPostOnly = new System.Windows.Forms.RadioButton();
            this.radioPostAndPut = new System.Windows.Forms.RadioButton();
            this.txtInfo = new System.Windows.Forms.Label();
            this.picMsgIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picMsgIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // radioPostOnly
            // 
            this.radioPostOnly.AutoSize = true;
            this.radioPostOnly.Location = new System.Drawing.Point(27, 23);
            this.radioPostOnly.Margin = new System.Windows.Forms.Padding(4);
            this.radioPostOnly.Name = "radioPostOnly";
            this.radioPostOnly.Size = new System.Drawing.Size(156, 20);
            this.radioPostOnly.TabIndex = 0;
            this.radioPostOnly.TabStop = true;
            this.radioPostOnly.Text = "Send kun nye entiteter";
            this.radioPostOnly.UseVisualStyleBackColor = true;
            // 
            // radioPostAndPut
            // 
            this.radioPostAndPut.AutoSize = true;
            this.radioPostAndPut.Location = new System.Drawing.Point(27, 51);
            this.radioPostAndPut.Margin = new System.Windows.Forms.Padding(4);
            this.radioPostAndPut.Name = "radioPostAndPut";
            this.radioPostAndPut.Size = new System.Drawing.Size(290, 20);
            this.radioPostAndPut.TabIndex = 1;
            this.radioPostAndPut.TabStop = true;
            this.radioPostAndPut.Text = "Send nye og oppdater eksisterende entiteter";
            this.radioPostAndPut.UseVisualStyleBackColor = true;
            // 
            // txtInfo
            // 
            this.txtInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtInfo.AutoEllipsis = true;
            this.txtInfo.Location = new System.Drawing.Point(42, 115);
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.Size = new System.Drawing.Size(624, 88);
            this.txtInfo.TabIndex = 8;
            this.txtInfo.Text = resources.GetString("txtInfo.Text");
            // 
            // picMsgIcon
            // 
            this.picMsgIcon.Image = global::Pelbenor.Platform.UI.Properties.Resources.info_16x16;
            this.picMsgIcon.Location = new System.Drawing.Point(14, 115);
            this.picMsgIcon.Name = "picMsgIcon";
            this.picMsgIcon.Size = new System.Drawing.Size(22, 20);
            this.picMsgIcon.TabIndex = 7;
            this.picMsgIcon.TabStop = false;
            // 
            // ucUploadMode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtInfo);
            this.Controls.Add(this.picMsgIcon);
            this.Controls.Add(this.radioPostAndPut);
            this.Controls.Add(this.radioPostOnly);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ucUploadMode";
            this.Size = new System.Drawing.Size(680, 227);
            ((System.ComponentModel.ISupportInitialize)(this.picMsgIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton radioPostOnly;
        private System.Windows.Forms.RadioButton radioPostAndPut;
        private System.Windows.Forms.Label txtInfo;
        private System.Windows.Forms.PictureBox picMsgIcon;
    }
}
