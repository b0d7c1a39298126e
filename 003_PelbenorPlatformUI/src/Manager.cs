/*
 * Gives a host application, which passes owner windows as integer handles, a way to open the
 * upload, journal-entry import, wizard and settings windows. Each call loads settings by the name
 * in SettingsName, and the upload and journal-import paths then start a platform session
 * synchronously before showing a form. Most public methods catch every exception and pass it to
 * HandleException, which logs it and, unless SilentMode is set, shows a message box. The upload
 * and journal forms are kept in fields so that opening a new one first closes the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform.UI.Accounting;
using Pelbenor.Platform.UI.WizardStuff;

using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Localization;
using Telerik.WinControls.Themes;
using Pelbenor.Dictionaries.DictionaryGUiHelper;
using Telerik.WinControls.Localization;

namespace Pelbenor.Platform.UI
{
    public class Manager
    {
        static Manager()
        {
            // Creating the theme instance before the lookup is what makes "Windows8" findable in
            // ThemeRepository on the next line; both steps run once per process, before any
            // Manager instance is used.
            new Windows8Theme();
            ThemeRepository.ControlDefault = ThemeRepository.FindTheme("Windows8");

            // Set localization provider for telerik controls
            LocalizationProvider<RadGridLocalizationProvider>.CurrentProvider = new PelbenorRadGridViewLanguageProvider();
        }

        public bool SilentMode { get; set; }
        frmUpload _frmUpload;

        Pelbenor.Platform.UI.Accounting.frmJournalEntries _frmJournalEntries;

        /// <summary>
        /// Settings name to use, defaults to "payroll_transfer"
        /// </summary>
        public string SettingsName
        {
            get 
            {
                // Null, empty or whitespace-only names all fall back to the default, so setting "
                // " still loads "payroll_transfer".
                if ( string.IsNullOrWhiteSpace(_settingsName))
                {
                    return "payroll_transfer";
                }
                return _settingsName;
            }
            set
            {
                _settingsName = value;
            }

        }
        public void SetSettingsName(string name)
        {
            this.SettingsName =name;
        }
        /// <summary>
        /// Any earlier journal form is closed before the session starts, so it stays closed even if
        /// the company-key check below returns early.
        /// </summary>
        public void ShowJournalEntryImport(int ownerHandle, bool showDialog)
        {
            try
            {
                if (_frmJournalEntries != null && !_frmJournalEntries.IsDisposed)
                {
                    _frmJournalEntries.Close();
                }

                var settings = PlatformSettings.Load(SettingsName);
                // RunSync blocks the calling thread until the asynchronous session start finishes.
                var session = AsyncHelpers.RunSync<PlatformSession>(() => PlatformSession.StartNew(settings));

                if ( string.IsNullOrWhiteSpace(session.CurrentCompanyKey))
                {
                    System.Windows.Forms.MessageBox.Show("V3 klienten er ikke koblet mot et web-selskap. Dette kan settes opp i \"Klient/System\"", "Mangler kobling", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                _frmJournalEntries = new frmJournalEntries(session);
                // A handle of zero or less means the form opens without an owner window.
                var owner = ownerHandle > 0 ? new COMWindow(ownerHandle) : null;

                // With showDialog the call blocks until the user closes the form; otherwise it
                // returns at once and the form stays open.
                if (showDialog)
                {
                    _frmJournalEntries.ShowDialog(owner);
                }
                else
                {
                    _frmJournalEntries.Show(owner);
                }               
            }
            catch (Exception e)
            {
                HandleException(new System.Diagnostics.StackFrame(), e);
            }
        }


        /// <summary>
        /// Splits on commas and drops empty entries, so "12,,15" becomes ["12","15"]; entries are
        /// not trimmed, and a null or blank string passes a null key list on.
        /// </summary>
        public void SendByCSV(string entityName, string keysCSV, int ownerHandle)
        {
            var owner = ownerHandle <= 0 ? null : new COMWindow(ownerHandle);
            Send(entityName, string.IsNullOrWhiteSpace(keysCSV) 
                    ? null 
                    : keysCSV.Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries).ToList(), owner);
        }

        /// <summary>
        /// Finds the transformer for the given entity name and sends the given keys
        /// </summary>
        public void Send(string entityName, List<string> pkList, IWin32Window ownerWindow = null)
        {
            try
            {
                // Both exceptions thrown here land in the catch below, so the caller gets a logged
                // error or message box rather than an exception.
                if (string.IsNullOrEmpty(entityName))
                {
                    throw new ArgumentNullException("Entityname missing");
                }

                var transformer = GetTransformerTMP(entityName);
                if (transformer == null)
                {
                    throw new Exception("Could not find transformer class for entity " + entityName);
                }
                Send(transformer, pkList, ownerWindow);
            }

            catch (Exception e)
            {
                HandleException(new System.Diagnostics.StackFrame(), e);
            }

        }

        /// <summary>
        /// Logging always happens; only the message box depends on SilentMode, and GetAllMessages
        /// is used to show the full message text.
        /// </summary>
        private void HandleException(System.Diagnostics.StackFrame stackFrame, Exception ex)
        {
            PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), ex);
            
            if ( !SilentMode)
            {
                MessageBox.Show("Feil oppstod. " + ex.GetAllMessages(), "Feil", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Without a company key in the loaded settings, the settings dialog opens first, and the
        /// same settings object it was given is then used to start the session.
        /// </summary>
        public void Send(IV3EntityTransformer transformer, List<string> pkList, IWin32Window owner = null)
        {
            try
            {

                if (transformer == null)
                {
                    throw new ArgumentNullException("Transformer not set (null)");
                }

                var settings = PlatformSettings.Load(SettingsName);

                if (string.IsNullOrEmpty(settings.CompanyKey))
                {
                    // Abort if the user does not complete the settings dialog
                    if (!EditSettings(settings))
                    {
                        return;
                    }
                }

                var session = AsyncHelpers.RunSync<PlatformSession>(() => PlatformSession.StartNew(settings));

                if (_frmUpload != null && !_frmUpload.IsDisposed )
                {
                    _frmUpload.Close();
                }
                _frmUpload = new frmUpload(transformer, pkList, session);
                // The form is shown non-modally, so this method returns while it is still open;
                // the field keeps it so the next Send can close it.
                _frmUpload.Show(owner);
            }

            catch (Exception e)
            {
                HandleException(new System.Diagnostics.StackFrame(), e);
            }
        }

        List<IV3EntityTransformer> _transformers;
        private string _settingsName;

        /// <summary>
        /// The list of three transformers is built on the first call and reused for the life of
        /// this Manager; the first transformer whose EntityDisplayName matches ignoring case is
        /// returned, and null means no match, which Send reports as an error.
        /// </summary>
        private IV3EntityTransformer GetTransformerTMP(string entityName)
        {
            if (_transformers == null)
            {
        
                _transformers = new List<IV3EntityTransformer>();
                _transformers.Add(new Pelbenor.Platform.Sales.OrderTransformer());
                _transformers.Add(new Pelbenor.Platform.Sales.CustomerTransformer());
                _transformers.Add(new Pelbenor.Platform.Sales.ProductTransformer());
            }
            foreach (var transformer in _transformers)
            {
                if (transformer.EntityDisplayName.Equals(entityName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return transformer;
                }
            }
            return null;
        }

        public bool EditSavedSettings()
        {
            return EditSettings(PlatformSettings.Load(SettingsName));
        }

        /// <summary>
        /// Returns true only when the dialog ends with OK; Cancel, closing the window, or an
        /// exception that has already been reported all give false.
        /// </summary>
        public bool EditSettings(PlatformSettings settings)
        {
            try
            {
                using (var frm = new frmSettings())
                {
                    frm.Settings = settings;
                    return (frm.ShowDialog() == DialogResult.OK);
                }
            }
            catch (Exception e)
            {
                HandleException(new System.Diagnostics.StackFrame(), e);
            }
            return false;

        }

        /// <summary>
        /// The wizard receives the freshly loaded settings and the owner window, if a positive
        /// handle was given.
        /// </summary>
        public void ActivateTransferBaseDataWizard(int ownerHandle)
        {
            try
            {
                var owner = ownerHandle <= 0 ? null : new COMWindow(ownerHandle);
                var settings = PlatformSettings.Load(SettingsName);
                var wiz = new UploadBaseDataWizard();
                wiz.Show(settings, owner);
            }
            catch (Exception e)
            {
                HandleException(new System.Diagnostics.StackFrame(), e);
            }
        }

        public void ActivateImportFromPlatformWizard(int ownerHandle)
        {
            try
            {
                var owner = ownerHandle <= 0 ? null : new COMWindow(ownerHandle); ;
                var settings = PlatformSettings.Load(SettingsName);
                var wiz = new DownloadFromPlatformWizard();
                wiz.Show(settings, owner);            
            }
            catch (Exception e)
            {
                HandleException(new System.Diagnostics.StackFrame(), e);
            }
        }

        /// <summary>
        /// Reading Handle forces the window to be created without showing it, and its handle is
        /// returned as an int. Failures are only logged, never shown regardless of SilentMode, and
        /// the caller gets 0.
        /// </summary>
        public int GetSettingsControlHandle()
        {
            try
            {
                var settings = PlatformSettings.Load(SettingsName);
                var frm = new frmSettings { Settings = settings };
                var ptr = frm.Handle;
                return ptr.ToInt32();
            }
            catch (Exception e)
            {
                PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), e);
            }
            return 0;
        }
    }
}
