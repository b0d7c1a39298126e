/*
 * Wizard page that collects a client id, a listen port and an endpoint, then on moving forward
 * logs in with them and hands the resulting session to the shared WizardSelections. Both
 * constructors fill the endpoint list from AlriDorEndPoint.GetDefaultEndPoints. The second one
 * also prefills the fields from saved PlatformSettings. AttachFlowControl must be called before
 * ValidateMoveNext, which refuses to proceed while no flow control is attached. The login runs
 * synchronously through GetSession, and any failure along the way is shown in one message box.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;
using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.UI.UserControls
{
    public class ucPKCESettings : UserControl, IPageContent, IPage
    {
        private IFlowControl _flowCtrl;
        private WizardSelections _wizSelections;

        private IContainer components;
        private ComboBox comboEndPoint;
        private TextBox txtClientID;
        private Label label3;
        private Label label5;
        private TextBox txtListenPort;
        private Label label6;

        public int Index { get; set; }
        public string Description => "Angi påloggingsinformasjon";

        void IPage.Hide() {}
        public void Close() {}

        public ucPKCESettings(WizardSelections wizSelections)
        {
            InitializeComponent();
            _wizSelections = wizSelections;
            comboEndPoint.DataSource = AlriDorEndPoint.GetDefaultEndPoints();
        }

        /// <summary>
        /// Chains to the first constructor so the endpoint list is bound before a saved endpoint is
        /// selected.
        /// </summary>
        public ucPKCESettings(WizardSelections wizSelections, PlatformSettings settings) : this(wizSelections)
        {
            txtClientID.Text = settings.ClientID;
            txtListenPort.Text = settings.ListenPorts.SafeToString();

            // A blank saved endpoint falls back to the first default endpoint in the list.
            if (String.IsNullOrWhiteSpace(settings.EndPoint))
            {
                comboEndPoint.SelectedIndex = 0;
            }
            else
            {
                // Setting Text after SelectedItem keeps a saved endpoint visible even when it is
                // not one of the defaults, because ComboBox ignores a SelectedItem that is not in
                // its list.
                comboEndPoint.SelectedItem = settings.EndPoint;
                comboEndPoint.Text = settings.EndPoint;
            }
        }

        public void AttachFlowControl(IFlowControl flowControl)
        {
            _flowCtrl = flowControl;
        }

        public IPageContent GetContent()
        {
            return this;
        }

        public bool ValidateClose()
        {
            return true;
        }

        /// <summary>
        /// Cheap checks run first, so a missing client id or port is reported before any network
        /// login is tried. Each failed check throws into the catch, which shows the root message
        /// and returns false.
        /// </summary>
        public bool ValidateMoveNext()
        {
            try
            {
                if (String.IsNullOrWhiteSpace(txtClientID.Text))
                    throw new Exception("Ingen klient id angitt");
                // Any port text that PELBENORConvert.ToInt turns into zero or less is rejected.
                if (PELBENORConvert.ToInt(txtListenPort.Text) <= 0)
                    throw new Exception("Ingen/ugyldig port angitt");
                if (_flowCtrl == null)
                    throw new Exception("Objekt som holder informasjon om framdrift i vegviser er ikke satt");

                // Blocks until the login completes. A null session, or one without an access
                // token, counts as a failed connection.
                var session = AsyncHelpers.RunSync(() => GetSession());
                if (session == null || session.HasAccessToken == false)
                    throw new Exception("Kunne ikke koble til Alridor på angitt klient id");

                // With no WizardSelections the login still counts as success, but the session is
                // not kept.
                if (_wizSelections != null)
                {
                    _wizSelections.Session = session;
                }

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Feil oppstod. " + e.GetRootMessage(), "Kan ikke gå til neste", MessageBoxButtons.OK,MessageBoxIcon.Error);
            }

            return false;
        }

        /// <summary>
        /// Resolves the endpoint from the combo's current text, which may be typed rather than
        /// picked. It then logs in with the entered client id and the port, parsed the same way
        /// ValidateMoveNext checked it.
        /// </summary>
        private async Task<PlatformSession> GetSession()
        {
            return await PlatformSession.UserLogin(await AlriDorEndPoint.Lookup(comboEndPoint.Text), txtClientID.Text, "", "AppFramework", PELBENORConvert.ToInt(txtListenPort.Text));
        }

        /// <summary>
        /// Going back from this page is never allowed.
        /// </summary>
        public bool ValidateMovePrevious()
        {
            return false;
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

        string IPage.Name
        {
            get { return Name; }
        }

        private void ucPKCESettings_Load(object sender, EventArgs e)
        {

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
            this.comboEndPoint = new ComboBox();
            this.txtClientID = new TextBox();
            this.label3 = new Label();
            this.label5 = new Label();
            this.txtListenPort = new TextBox();
            this.label6 = new Label();
            this.SuspendLayout();
            // 
            // comboEndPoint
            // 
            this.comboEndPoint.FormattingEnabled = true;
            this.comboEndPoint.Location = new System.Drawing.Point(19, 158);
            this.comboEndPoint.Margin = new Padding(4);
            this.comboEndPoint.Name = "comboEndPoint";
            this.comboEndPoint.Size = new System.Drawing.Size(405, 24);
            this.comboEndPoint.TabIndex = 14;
            // 
            // txtClientID
            // 
            this.txtClientID.Location = new System.Drawing.Point(19, 38);
            this.txtClientID.Margin = new Padding(4);
            this.txtClientID.Name = "txtClientID";
            this.txtClientID.Size = new System.Drawing.Size(406, 22);
            this.txtClientID.TabIndex = 11;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(25, 18);
            this.label3.Margin = new Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(111, 16);
            this.label3.TabIndex = 13;
            this.label3.Text = "Klient id (Client id)";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(25, 138);
            this.label5.Margin = new Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(71, 16);
            this.label5.TabIndex = 15;
            this.label5.Text = "Endepunkt";
            // 
            // txtListenPort
            // 
            this.txtListenPort.Location = new System.Drawing.Point(19, 93);
            this.txtListenPort.Margin = new Padding(4);
            this.txtListenPort.Name = "txtListenPort";
            this.txtListenPort.Size = new System.Drawing.Size(406, 22);
            this.txtListenPort.TabIndex = 10;
            this.txtListenPort.TextAlign = HorizontalAlignment.Right;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(25, 73);
            this.label6.Margin = new Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(147, 16);
            this.label6.TabIndex = 12;
            this.label6.Text = "Portnummer (listen port)";
            // 
            // ucPKCESettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.comboEndPoint);
            this.Controls.Add(this.txtClientID);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtListenPort);
            this.Controls.Add(this.label6);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new Padding(4);
            this.Name = "ucPKCESettings";
            this.Size = new System.Drawing.Size(451, 238);
            this.Load += ucPKCESettings_Load;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
