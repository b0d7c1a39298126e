namespace Pelbenor.Platform.UI
{
    partial class frmWaitForIt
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
            this.lblWaitText = new System.Windows.Forms.Label();
            this.picWait = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picWait)).BeginInit();
            this.SuspendLayout();
            // 
            // lblWaitText
            // 
            this.lblWaitText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.lblWaitText.AutoEllipsis = true;
            this.lblWaitText.Location = new System.Drawing.Point(48, 32);
            this.lblWaitText.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblWaitText.Name = "lblWaitText";
            this.lblWaitText.Size = new System.Drawing.Size(348, 64);
            this.lblWaitText.TabIndex = 0;
            this.lblWaitText.Text = "Vennligst vent..";
            // 
            // picWait
            // 
            this.picWait.Image = global::Pelbenor.Platform.UI.Properties.Resources.GIF_Busy;
            this.picWait.Location = new System.Drawing.Point(16, 29);
            this.picWait.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.picWait.Name = "picWait";
            this.picWait.Size = new System.Drawing.Size(42, 52);
            this.picWait.TabIndex = 1;
            this.picWait.TabStop = false;
            // 
            // frmWaitForIt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(429, 117);
            this.Controls.Add(this.lblWaitText);
            this.Controls.Add(this.picWait);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmWaitForIt";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Laster";
            ((System.ComponentModel.ISupportInitialize)(this.picWait)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblWaitText;
        private System.Windows.Forms.PictureBox picWait;
    }
}
