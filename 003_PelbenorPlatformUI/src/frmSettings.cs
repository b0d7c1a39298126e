/*
 * Dialog that shows a PlatformSettings object in five fields and writes the fields back to it when
 * OK is pressed. The constructor builds the fields, so Settings can only be assigned after
 * construction, and the value must not be null because its properties are read at once. FromFields
 * builds a new settings object from the current field text. "Velg.." uses that object for a trial
 * sign-in, so unsaved edits can be tried. OK copies the same values onto the loaded object and
 * saves it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform.UI
{
    /// <summary>
    /// Edits the sign-in settings of the web platform: endpoint, client id, listen ports, certificate
    /// and the web company the V3 client is linked to ("Velg.." signs in and lists the companies).
    /// OK saves the settings; a blank client id is refused.
    /// </summary>
    public class frmSettings : Form
    {
        /// <summary>
        /// This stays null until Settings is assigned; btnOK_Click then saves the new object built
        /// from the fields.
        /// </summary>
        private PlatformSettings _settings;
        private ComboBox comboEndPoint;
        private TextBox txtClientID, txtListenPorts, txtCertificate, txtCompanyKey;

        public PlatformSettings Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                comboEndPoint.Text = value.EndPoint;
                txtClientID.Text = value.ClientID;
                txtListenPorts.Text = value.ListenPorts;
                txtCertificate.Text = value.CertificateFilePath;
                txtCompanyKey.Text = value.CompanyKey;
            }
        }

        public frmSettings()
        {
            Text = "Innstillinger for pålogging";
            Icon = PELBENORHelper.GetPelbenorIcon();
            ClientSize = new Size(480, 250);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            // The list holds the default endpoints, but the combo stays editable, so Text can hold
            // any endpoint that is typed in or set through Settings.
            comboEndPoint = new ComboBox { DataSource = AlriDorEndPoint.GetDefaultEndPoints() };
            txtClientID = new TextBox();
            txtListenPorts = new TextBox();
            txtCertificate = new TextBox();
            txtCompanyKey = new TextBox();
            AddRow(0, "Endepunkt", comboEndPoint);
            AddRow(1, "Klient id (Client id)", txtClientID);
            AddRow(2, "Portnummer (listen port)", txtListenPorts);
            AddRow(3, "Sertifikat (.pfx)", txtCertificate);
            AddRow(4, "Selskapsnøkkel", txtCompanyKey);
            // The company key box is shortened by 70 px, so the 65 px "Velg.." button fits at its
            // right edge with a 5 px gap.
            txtCompanyKey.Width -= 70;
            var btnCompany = new Button { Text = "Velg..", Bounds = new Rectangle(txtCompanyKey.Right + 5, txtCompanyKey.Top - 1, 65, 23) };
            btnCompany.Click += btnCompany_Click;
            var btnOK = new Button { Text = "&OK", Bounds = new Rectangle(300, 210, 80, 25) };
            btnOK.Click += btnOK_Click;
            var btnCancel = new Button { Text = "&Avbryt", Bounds = new Rectangle(388, 210, 80, 25), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { btnCompany, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Rows are 36 px apart, and each input sits 3 px above its label's top. For example, row 4
        /// puts the label at y 159 and the input at y 156.
        /// </summary>
        private void AddRow(int row, string label, Control input)
        {
            Controls.Add(new Label { Text = label, Bounds = new Rectangle(12, 15 + row * 36, 150, 20) });
            input.Bounds = new Rectangle(165, 12 + row * 36, 300, 22);
            Controls.Add(input);
        }

        /// <summary>
        /// SettingName and Scope come from the loaded settings, with Scope "AppFramework" when
        /// there are none. A blank certificate path becomes null, while the other blank fields stay
        /// as empty strings.
        /// </summary>
        private PlatformSettings FromFields()
        {
            return new PlatformSettings
            {
                SettingName = _settings?.SettingName,
                Scope = _settings?.Scope ?? "AppFramework",
                EndPoint = comboEndPoint.Text.Trim(),
                ClientID = txtClientID.Text.Trim(),
                ListenPorts = txtListenPorts.Text.Trim(),
                CertificateFilePath = string.IsNullOrWhiteSpace(txtCertificate.Text) ? null : txtCertificate.Text.Trim(),
                CompanyKey = txtCompanyKey.Text.Trim()
            };
        }

        private void btnCompany_Click(object sender, EventArgs e)
        {
            try
            {
                Application.UseWaitCursor = true;
                // The asynchronous sign-in and company request run synchronously on the UI thread.
                // The cursor is reset before the company list opens, and again in finally when a
                // call throws.
                var session = AsyncHelpers.RunSync(() => PlatformSession.StartNew(FromFields()));
                var companies = AsyncHelpers.RunSync(() => session.GetCompanies());
                Application.UseWaitCursor = false;
                using (var frm = new frmCompanyList { CompanyList = companies })
                {
                    // Only OK in the company list replaces the key; cancelling keeps the text in
                    // the field.
                    if (frm.ShowDialog(this) == DialogResult.OK)
                        txtCompanyKey.Text = frm.SelectedCompany.Key;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Kunne ikke hente selskap. " + ex.GetRootMessage(), "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Application.UseWaitCursor = false;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // A blank client id throws into the catch below. The warning is shown,
                // DialogResult stays unset and the dialog stays open.
                if (string.IsNullOrWhiteSpace(txtClientID.Text))
                    throw new Exception("Ingen klient id angitt");
                var edited = FromFields();
                // The loaded object is updated in place, so SettingName, Scope and any property
                // not on the form are kept, and Settings returns that same object.
                _settings = _settings ?? edited;
                _settings.EndPoint = edited.EndPoint;
                _settings.ClientID = edited.ClientID;
                _settings.ListenPorts = edited.ListenPorts;
                _settings.CertificateFilePath = edited.CertificateFilePath;
                _settings.CompanyKey = edited.CompanyKey;
                _settings.Save();
                // DialogResult is set only after Save succeeds, and setting it closes the modal
                // dialog with OK.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Kan ikke lagre. " + ex.GetRootMessage(), "Innstillinger", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
