/*
 * A WinForms dialog that acts as the wizard view. Its three buttons forward clicks to the attached
 * IFlow, and its write-only properties let the flow set button texts and enabled states.
 * UpdatePage swaps the page content into the centre panel. AttachFlow must be called before any
 * button is clicked, because the handlers call the flow directly. Show opens the form modally and
 * returns only after the form closes.
 */
using System;
using System.Windows.Forms;

namespace Pelbenor.WizardHelper
{
    public partial class DefaultWizardForm : Form, IWizardView
    {
        private IFlow _flow;
        private IPageContent _pageContent;

        public string MovePreviousLabel
        {
            set { PreviousButton.Text = value; }
        }
        public string MoveNextLabel
        {
            set { NextButton.Text = value; }
        }
        public string CloseLabel
        {
            set { CloseButton.Text = value; }
        }
        public bool MovePreviousEnabled
        {
            set { PreviousButton.Enabled = value; }
        }
        public bool MoveNextEnabled
        {
            set { NextButton.Enabled = value; }
        }
        public bool CloseEnabled
        {
            set { CloseButton.Enabled = value; }
        }

        public DefaultWizardForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Width and height set after InitializeComponent replace the designer's size, but the
        /// designer's 750 by 500 minimum still applies.
        /// </summary>
        public DefaultWizardForm(string title, int width, int height)
        {
            InitializeComponent();
            TitleLabel.Text = title;
            Height = height;
            Width = width;
        }

        public void AttachFlow(IFlow flow)
        {
            _flow = flow;
        }

        public void Show(IWin32Window owner)
        {
            Icon = Common.HelpLib.PELBENORHelper.GetPelbenorIcon();
            // Mono's ShowDialog disables every other open form, the page already shown in here too.
            Shown += (s, e) => { foreach (Control page in ContentPanel.Controls) page.Enabled = true; };
            ShowDialog(owner);
        }

        private void PreviousButton_Click(object sender, EventArgs e)
        {
            _flow.MovePrevious();
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            _flow.MoveNext();
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            _flow.Close();
        }

        private void ContentPanel_SizeChanged(object sender, EventArgs e)
        {
            if (_pageContent != null)
            {
                _pageContent.Width = ContentPanel.Width - (2);
                _pageContent.Height = ContentPanel.Height;
            }
        }

        /// <summary>
        /// The flow calls this each time the current page changes.
        /// </summary>
        public void UpdatePage(string description, IPageContent content)
        {
            PageDescriptionLabel.Text = description;
            ShowPageContent(content);
        }

        /// <summary>
        /// Form content is made a borderless child with no caption before it is docked to fill the
        /// panel. Any other content must be a Control, or the casts throw InvalidCastException.
        /// </summary>
        private void ShowPageContent(IPageContent content)
        {
            if (content is Form)
            {
                var contentForm = (Form)content;
                contentForm.Text = "  ";
                contentForm.TopLevel = false;
                contentForm.ControlBox = false;
                contentForm.FormBorderStyle = FormBorderStyle.None;
            }
            ((Control)content).Dock = DockStyle.Fill;

            // Clearing first leaves a single page in the panel. Controls.Clear does not dispose
            // the removed control, so a cached page can be added again on a later visit.
            ContentPanel.Controls.Clear();
            ContentPanel.Controls.Add((Control)content);

            // A child form stays invisible until Show is called. It scrolls only once shown, so it
            // has first taken the panel's size and moved its anchored controls inside it, even when
            // scaled by its font beyond the panel.
            if (content is Form)
            {
                ((Form)content).Show();
                ((Form)content).AutoScroll = true;
            }
            else
            {
                ((Control)content).Visible = true;
            }
        }
    }
}
