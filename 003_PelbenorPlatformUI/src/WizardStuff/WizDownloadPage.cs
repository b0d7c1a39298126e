/*
 * Wizard page that imports data: GetContent creates one progress form, and that form's Shown event
 * starts StartImport. For each import handler in the shared WizardSelections, StartImport fetches
 * entities through the session and runs ImportToV3 on a worker task, feeding progress back to the
 * form. A cancel from the form trips a token that is checked between handlers and is also passed
 * into each import. Whether the run succeeds, fails or is cancelled, the final text is set and
 * _isImportFinished is raised, and only then do ValidateClose and ValidateMoveNext let the user
 * leave.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.Common.HelpLib;
using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.UI.WizardStuff
{
    /// <summary>
    /// Contains functionality for a page in the wizard that imports data to V3
    /// </summary>
    class WizDownloadPage : IPage
    {
        private WizardSelections _wizSelections;
        private IFlowControl _flowCtrl;
        private frmUploadProgress _progressForm;
        /// <summary>
        /// Set only in StartImport's finally block, so it becomes true after success, failure or
        /// cancel alike.
        /// </summary>
        private bool _isImportFinished = false;
        /// <summary>
        /// Created when the import starts and still null before that, so a cancel request that
        /// arrives earlier does nothing.
        /// </summary>
        private CancellationTokenSource _cancelSrc;

        #region Properties

        public int Index { get; set; }

        public string Name { get { return "Import"; } }

        public string Description
        {
            get
            {
                if (_wizSelections?.SelectedCompany == null)
                {
                    return "Valgt register blir importert";
                }
                return "Valgt register blir importert fra selskap " + _wizSelections.SelectedCompany.Name;

            }
        }

        #endregion

        #region Constructor
        public WizDownloadPage(WizardSelections wizSelections)
        {
            _wizSelections = wizSelections;
        }
        #endregion


        #region IPage members
        public void AttachFlowControl(IFlowControl flowControl)
        {
            _flowCtrl = flowControl;
        }

        public void Close()
        {
            _progressForm?.Close();
        }

        /// <summary>
        /// Creates the form only once, so the event handlers are attached once and later calls
        /// return the same instance.
        /// </summary>
        public IPageContent GetContent()
        {
            if (_progressForm == null)
            {
                _progressForm = new frmUploadProgress();
                _progressForm.DisableCloseButton = true;
                _progressForm.CancelRequested += new EventHandler(_progressForm_CancelRequested);
                _progressForm.Shown += _progressForm_Shown;
            }
            return _progressForm;
        }

        /// <summary>
        /// This is async void because it is an event handler; StartImport catches its own
        /// exceptions. DoEvents lets the form paint before the import begins.
        /// </summary>
        private async void _progressForm_Shown(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.DoEvents();
            await StartImport();
        }

        private async Task StartImport()
        {
            try
            {
                _progressForm.StartShowProgress("Starter import..");
                if (_wizSelections == null)
                {
                    throw new Exception("Kunne ikke hente statusobjekt for vegviser");
                }
                // Throwing here lands in the catch below, which reports the failure and still
                // marks the import finished.
                if (_wizSelections.ImportHandlers.IsNullOrEmplty())
                {
                    throw new Exception("Ingen register valgt for import");
                }
                _cancelSrc = new CancellationTokenSource();
                int importCount = 0;
                foreach (var importHandler in _wizSelections.ImportHandlers)
                {
                    // Cancellation is checked only between handlers; a cancel during a running
                    // import depends on the token passed to ImportToV3.
                    if (_cancelSrc.IsCancellationRequested)
                    {
                        break;
                    }
                    _progressForm.UpdateProgress(null, "Henter " + importHandler.GetEntityDisplayName(true) + " fra webselskap");
                    // The second argument is the inverse of OnlyDownloadNew, so it is true when
                    // all entities are wanted.
                    var entities = await importHandler.GetEntities(_wizSelections.Session, !_wizSelections.OnlyDownloadNew);
                    // Counts fetched entities, not imported ones, so a total of zero means nothing
                    // came back from the web company.
                    importCount += entities.Count;
                    // StartNew runs ImportToV3 on a worker task, and Unwrap yields the task of the
                    // import's own result.
                    // The progress is made here on the window's thread, so its reports reach the window in
                    // order and before the finish text.
                    var progress = new Progress<ImportProgressData>((p) =>
                    {
                        // Passes the handler's position plus one: the first handler gives 1, the
                        // third gives 3.
                        ImportProgressChanged(p, _wizSelections.ImportHandlers.IndexOf(importHandler) + 1);
                    });
                    var result = await Task.Factory.StartNew(() => importHandler.ImportToV3(entities, _wizSelections.Session, _cancelSrc.Token, progress)).Unwrap();
                    // A failed result throws, which skips the remaining handlers and goes to the
                    // catch block.
                    result.ThrowIfNoSuccess();
                }
                // The zero-count case is checked first, so a cancelled run that fetched nothing is
                // still reported as finished with nothing imported.
                if (importCount == 0)
                {
                    // With exactly one handler, its display name says what was missing; with
                    // several, a generic word is used.
                    var impDisplay = _wizSelections.ImportHandlers.Count == 1 ? _wizSelections.ImportHandlers[0].GetEntityDisplayName(true).ToLower() : "registeroppføringer";

                    _progressForm.SetProgressFinished("Fullført. Ingen " + impDisplay + " importert..");
                }
                else if (_cancelSrc.IsCancellationRequested)
                {
                    _progressForm.SetProgressFinished("Import avbrutt" );
                }
                else
                {
                    _progressForm.SetProgressFinished("Import fullført");
                }
            }
            catch (Exception e)
            {
                _progressForm.SetProgressFinished("Import feilet. " + e.GetRootMessage());
                System.Windows.Forms.MessageBox.Show("Feil oppstod: " + e.GetRootMessage(), "Feil under import", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            finally
            {
                _isImportFinished = true;
            }
        }

        /// <summary>
        /// Divides the percent by the value it is given, using integer division. For the first
        /// handler (1), 80 is shown as 80; for the third handler (3), 50 is shown as 16.
        /// </summary>
        private void ImportProgressChanged(ImportProgressData progressData, int remainingImportHandlers)
        {
            int percent = remainingImportHandlers > 1 ? progressData.Percent / remainingImportHandlers : progressData.Percent;
            _progressForm.UpdateProgress(percent, progressData.CurrentTask, progressData.NewLogElement);
        }

        private void _progressForm_CancelRequested(object sender, EventArgs e)
        {
            _cancelSrc?.Cancel();
        }

        public void Hide()
        {
            // Assumes GetContent has already created the form.
            _progressForm.Hide();
        }

        #endregion

        #region IPageValidation members

        public bool ValidateClose()
        {
            if (_isImportFinished)
                return true;
            System.Windows.Forms.MessageBox.Show("Kan ikke avslutte. Import pågår", "Import pågår", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            return false;
        }

        public bool ValidateMoveNext()
        {
            if (_isImportFinished)
                return true;
            System.Windows.Forms.MessageBox.Show("Kan ikke gå til neste side. Import pågår", "Import pågår", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            return false;
        }

        public bool ValidateMovePrevious()
        {
            // Always refuses, so this page can never be left backwards.
            return false;
        }
        #endregion
    }
}
