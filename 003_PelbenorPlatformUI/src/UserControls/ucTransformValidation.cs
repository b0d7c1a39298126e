/*
 * Shows HTML in an embedded WebBrowser, either passed in directly or built from a list of
 * validation results placed into a resource template. Every page load goes through DisplayHtml.
 * browser_Navigating lets only about:blank navigations through, opens absolute links in the
 * system's default browser and passes other links to LinkClicked subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform.UI.Properties;

namespace Pelbenor.Platform.UI.UserControls
{
    public class ucTransformValidation : UserControl
    {
        private IContainer components;
        private WebBrowser browser;
        
        /// <summary>
        /// Raised for clicked links whose URL is not a well-formed absolute URI. The navigation has
        /// already been cancelled when it fires.
        /// </summary>
        public event EventHandler<WebBrowserNavigatingEventArgs> LinkClicked;

        public ucTransformValidation() {
            InitializeComponent();
        }

        public void SetHTML(string html)
        {
            DisplayHtml(html);
        }

        /// <summary>
        /// Results are sorted by descending numeric Type, so entries with the higher enum value
        /// come first. Error lines are red, Warning lines use the default color and any other type
        /// is green. A null or empty list gives a short notice instead of a list.
        /// </summary>
        public void DisplayValidationResults(List<TransformValidationResult> validationResults)
        {
            try
            {
                string body = null;
                if (validationResults.IsNullOrEmplty())
                {
                    body = "Ingen valideringsmeldinger..";
                }
                else
                {
                    StringBuilder sb = new StringBuilder("<ul style=\"font-size:13.5px\">");
                    foreach (var v in validationResults.OrderByDescending(r => (int)r.Type))
                    {
                        if (v.Type == ValidationResultType.Error)
                        {
                            sb.AppendLine("<li style=\"color:Red\">" + v.Message + "</li>");
                        }
                        else if (v.Type == ValidationResultType.Warning)
                        {
                            sb.AppendLine("<li>" + v.Message + "</li>");
                        }
                        else
                        {
                            sb.AppendLine("<li style=\"color:Green\">" + v.Message + "</li>");
                        }
                    }

                    sb.AppendLine("</ul>");
                    body = sb.ToString();
                }

                // The template's [body] placeholder receives either the list markup or the notice
                // text.
                DisplayHtml(Pelbenor.Platform.UI.Properties.Resources.html_transform_validation_1.Replace("[body]", body));
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the results replaces the view with the
                // error text rather than throwing to the caller.
                DisplayHtml("Feil ved visning av valideringsresultat: " + ex.GetAllMessages());
            }
        }

        /// <summary>
        /// Navigating to about:blank and writing an empty document clears the previous content
        /// before the new DocumentText is assigned. The Document check skips that write when no
        /// document is loaded yet.
        /// </summary>
        private void DisplayHtml(string html)
        {
            browser.Navigate("about:blank");
            if (browser.Document != null)
            {
                browser.Document.Write(String.Empty);
            }

            browser.DocumentText = html;
        }

        /// <summary>
        /// about:blank has the absolute path "blank", so the page loads started by DisplayHtml pass
        /// through unchanged. Every other navigation is cancelled.
        /// </summary>
        private void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (!e.Url.AbsolutePath.Equals("blank"))
            {
                e.Cancel = true;
                if (Uri.IsWellFormedUriString(e.Url.AbsoluteUri, UriKind.Absolute))
                {
                    OpenAdressInDefaultBrowser(e.Url.AbsoluteUri);
                    return;
                }
                
                LinkClicked?.Invoke(this, e);
            }
        }

        /// <summary>
        /// With throwErrors left false, as browser_Navigating calls it, a failure to start the
        /// browser is shown in a warning box instead of propagating.
        /// </summary>
        private void OpenAdressInDefaultBrowser(string address, bool throwErrors = false)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(address) && Uri.IsWellFormedUriString(address, UriKind.Absolute))
                {
                    System.Diagnostics.Process.Start(address);
                }
            }
            catch (Exception ex)
            {
                if (throwErrors)
                    throw;
                MessageBox.Show("Åpning av nettside feilet: " + ex.Message, "Advarsel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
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
            this.browser = new WebBrowser();
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.Dock = DockStyle.Fill;
            this.browser.Location = new System.Drawing.Point(0, 0);
            this.browser.MinimumSize = new System.Drawing.Size(20, 20);
            this.browser.Name = "browser";
            this.browser.Size = new System.Drawing.Size(547, 295);
            this.browser.TabIndex = 0;
            this.browser.Navigating += browser_Navigating;
            // 
            // ucHTMLView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.browser);
            this.Name = "ucHTMLView";
            this.Size = new System.Drawing.Size(547, 295);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
