/*
 * Test window that connects to a V3 client through Program.Connect in V3Host.exe and then starts
 * Manager's entry points and several developer forms from buttons. Every button runs its action
 * through AddButton, which shows any exception's messages instead of letting it escape. Calls that
 * take an owner handle read OwnerHandle, which first copies the SilentMode box and the settings
 * name into the shared Manager. The status label reads the V3 context on each update and shows a
 * hint when no connection exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform.UI.UserControls;
using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.UI
{
    /// <summary>
    /// Developer test window. Without a host it connects to a V3 client's databases the way the host
    /// does (the host stand-in's Program.Connect: a database folder, client and year), then starts
    /// each of Manager's calls and the developer forms that nothing else opens.
    /// </summary>
    public class frmTest : Form
    {
        /// <summary>
        /// A single Manager lives as long as the window, so its settings name and silent mode carry
        /// over from one button to the next.
        /// </summary>
        private readonly Manager _manager = new Manager();
        private TextBox txtFolder, txtClient, txtYear, txtSettingsName, txtKeys;
        private ComboBox comboEntity;
        private CheckBox chkSilent;
        private Label lblStatus;
        private FlowLayoutPanel pnlButtons;

        public frmTest()
        {
            Text = "Pelbenor Platform - test";
            ClientSize = new Size(640, 330);
            StartPosition = FormStartPosition.CenterScreen;
            // The folder is filled from the V3_DB_FOLDER environment variable and is empty when
            // that variable is unset; the client starts at 1 and the year at the current year.
            txtFolder = AddField("Databasemappe", 0, 0, 330, Environment.GetEnvironmentVariable("V3_DB_FOLDER"));
            txtClient = AddField("Klient", 1, 0, 60, "1");
            txtYear = AddField("År", 1, 220, 60, DateTime.Now.Year.ToString());
            txtSettingsName = AddField("Innstillinger", 2, 0, 160, _manager.SettingsName);
            comboEntity = new ComboBox { Bounds = new Rectangle(110, 120, 100, 22), DropDownStyle = ComboBoxStyle.DropDownList };
            comboEntity.Items.AddRange(new object[] { "Kunde", "Vare", "Ordre" });
            comboEntity.SelectedIndex = 0;
            Controls.Add(new Label { Text = "Register, nøkler", Bounds = new Rectangle(8, 123, 100, 20) });
            txtKeys = new TextBox { Bounds = new Rectangle(215, 120, 225, 22) };
            chkSilent = new CheckBox { Text = "SilentMode", Bounds = new Rectangle(450, 84, 120, 22) };
            Controls.AddRange(new Control[] { comboEntity, txtKeys, chkSilent });
            AddButton("Koble til", Connect).Bounds = new Rectangle(450, 10, 100, 25);
            // The register name from the combo and the key text are passed to SendByCSV as
            // entered.
            AddButton("Send", () => _manager.SendByCSV(comboEntity.Text, txtKeys.Text, OwnerHandle)).Bounds = new Rectangle(450, 118, 100, 25);
            pnlButtons = new FlowLayoutPanel { Bounds = new Rectangle(8, 155, 624, 140) };
            Controls.Add(pnlButtons);
            AddButton("Grunnregister til web", () => _manager.ActivateTransferBaseDataWizard(OwnerHandle), pnlButtons);
            AddButton("Import fra web", () => _manager.ActivateImportFromPlatformWizard(OwnerHandle), pnlButtons);
            AddButton("Bilag fra web", () => _manager.ShowJournalEntryImport(OwnerHandle, false), pnlButtons);
            AddButton("Innstillinger", () => ShowStatus("Lagret: " + _manager.EditSavedSettings()), pnlButtons);
            AddButton("Innstillinger (handle)", () => ShowStatus("Handle: " + _manager.GetSettingsControlHandle()), pnlButtons);
            AddButton("Test query", () => new frmQueryTest(StartSession()).Show(this), pnlButtons);
            AddButton("Transformer debug", () => new frmTestTransformer(StartSession(), new Pelbenor.Platform.Sales.OrderTransformer(), "Items").Show(this), pnlButtons);
            AddButton("Koble dimensjoner", ShowDimensionMapping, pnlButtons);
            AddButton("PKCE-pålogging", ShowPKCELogin, pnlButtons);
            lblStatus = new Label { Dock = DockStyle.Bottom, Height = 30 };
            Controls.Add(lblStatus);
            Shown += (s, e) => ShowStatus(null);
        }

        /// <summary>The handle the host would pass: this window.</summary>
        private int OwnerHandle
        {
            get
            {
                // Reading this property changes the Manager: each read pushes the current checkbox
                // and settings name before the handle is returned.
                _manager.SilentMode = chkSilent.Checked;
                _manager.SetSettingsName(txtSettingsName.Text);
                return Handle.ToInt32();
            }
        }

        /// <summary>
        /// The left offset moves both the label and the box. For example, the year field (row 1,
        /// left 220) puts its label at (228, 51) and its box at (330, 48).
        /// </summary>
        private TextBox AddField(string label, int row, int left, int width, string text)
        {
            Controls.Add(new Label { Text = label, Bounds = new Rectangle(8 + left, 15 + row * 36, 100, 20) });
            var box = new TextBox { Bounds = new Rectangle(110 + left, 12 + row * 36, width, 22), Text = text };
            Controls.Add(box);
            return box;
        }

        /// <summary>
        /// Without a parent the button goes on the form itself. It is returned so the caller can
        /// set its Bounds.
        /// </summary>
        private Button AddButton(string text, Action action, Control parent = null)
        {
            var button = new Button { Text = text, Size = new Size(150, 28) };
            button.Click += (s, e) =>
            {
                // Errors are shown with all their messages, using the button text as the caption.
                try { action(); }
                catch (Exception ex) { MessageBox.Show(ex.GetAllMessages(), text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
            };
            (parent ?? this).Controls.Add(button);
            return button;
        }

        /// <summary>Does the host's part through the host stand-in (stubs/V3Host), found beside this program or in the repository.</summary>
        private void Connect()
        {
            // The program first looks beside itself. Then, from the base directory upwards, it
            // tries stubs\V3Host\bin\Debug\V3Host.exe in each folder and stops at the first file
            // that exists or at the root.
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "V3Host.exe");
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); !File.Exists(host) && dir != null; dir = dir.Parent)
                host = Path.Combine(dir.FullName, "stubs", "V3Host", "bin", "Debug", "V3Host.exe");
            if (!File.Exists(host))
                throw new FileNotFoundException("Fant ikke vertsprogrammet V3Host.exe");
            try
            {
                // The arguments are passed in the order client, year, database folder and current
                // Windows user name.
                Assembly.LoadFrom(host).GetType("V3Host.Program").GetMethod("Connect")
                    .Invoke(null, new object[] { txtClient.Text, txtYear.Text, txtFolder.Text, Environment.UserName });
            }
            catch (TargetInvocationException ex)
            {
                // The inner exception is rethrown so AddButton shows Connect's own message rather
                // than the reflection wrapper.
                throw ex.InnerException;
            }
            ShowStatus(null);
        }

        private void ShowStatus(string text)
        {
            try
            {
                // An InvalidOperationException from Get is taken to mean that nothing is connected
                // yet.
                var context = PelbenorContextSingleton.Get();
                lblStatus.Text = $"Koblet til klient {context.Client}, år {context.Year}. {text}";
            }
            catch (InvalidOperationException)
            {
                lblStatus.Text = "Ikke koblet til V3. Angi databasemappe, klient og år og trykk \"Koble til\". " + text;
            }
        }

        private PlatformSession StartSession()
        {
            _manager.SetSettingsName(txtSettingsName.Text);
            // Each call signs in anew, using the settings stored under the name currently in the
            // text box.
            return AsyncHelpers.RunSync(() => PlatformSession.StartNew(PlatformSettings.Load(_manager.SettingsName)));
        }

        private void ShowDimensionMapping()
        {
            using (var frm = new frmDimensionMapping(StartSession()))
            {
                frm.ShowDialog(this);
                ShowStatus(frm.IsMappingChanged ? "Dimensjonskoblinger lagret" : "Dimensjonskoblinger ikke endret");
            }
        }

        /// <summary>The sign-in page in a wizard of its own, followed by the companies of the new session.</summary>
        private void ShowPKCELogin()
        {
            var selections = new WizardSelections();
            // This is a two-page wizard: index 0 is the sign-in page and index 1 the company list,
            // which is the last page. Both pages share one selections object, and the status line
            // below reads the chosen company from it.
            var wizard = new WizardFlowHandler(new DefaultWizardForm("Pålogging", 600, 400), FlowLabels.Defaults);
            wizard.RequestPage += (s, e) =>
            {
                var companies = new frmCompanyList(selections);
                companies.SetFooterVisability(false);
                e.Page = e.Index == 0 ? new ucPKCESettings(selections, PlatformSettings.Load(txtSettingsName.Text)) : (IPage)companies;
                e.IsLastPage = e.Index == 1;
            };
            wizard.Show(this);
            ShowStatus(selections.SelectedCompany == null ? "Ingen selskap valgt" : "Valgt selskap " + selections.SelectedCompany.Name);
        }
    }
}
