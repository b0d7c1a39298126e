/*
 * Runs the wizard that imports entities from the platform. It opens a session from saved settings,
 * builds one WizardSelections shared by the pages, and runs a WizardFlowHandler whose pages are
 * created on demand through RequestPage. With one import handler the flow is company, mode,
 * download; with several, a selection page follows the company page. When the settings name a
 * company that the session returns, the company page is skipped by starting at page 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;
using Pelbenor.WizardHelper;


namespace Pelbenor.Platform.UI.WizardStuff
{
    public class DownloadFromPlatformWizard
    {
        private WizardSelections _wizardSelections;
        private List<IImportEntityToV3> _importHandlers;

        /// <summary>
        /// Defaults to a single handler, the employee importer, so this overload uses the
        /// single-entity flow.
        /// </summary>
        public bool Show(PlatformSettings settings, IWin32Window owner)
        {
            return Show(settings, owner, new List<IImportEntityToV3>{new Payroll.EmployeeImporter()});
        }

        /// <summary>
        /// Returns the wizard's own result, or false when no session with an access token could be
        /// started. Argument errors and any other exception are logged and rethrown.
        /// </summary>
        public bool Show(PlatformSettings settings, IWin32Window owner, List<IImportEntityToV3> importHandlers)
        {
            try
            {
                if (settings == null)
                    throw new ArgumentException("Can not start wizard. Settings is null");
                if (importHandlers.IsNullOrEmplty())
                    throw new ArgumentException("Can not start wizard. No importhandlers given");

                _importHandlers = importHandlers;

                PlatformSession session = AsyncHelpers.RunSync(() => PlatformSession.StartNew(settings));
                if (session != null && session.HasAccessToken)
                {
                    _wizardSelections = new WizardSelections();
                    _wizardSelections.Session = session;
                    // With one handler the title names that handler's entity in lower case. With
                    // several handlers it names only the endpoint.
                    string wizDescription = importHandlers.Count == 1
                        ? $"Importer {importHandlers[0].GetEntityDisplayName(true).ToLower()} fra {session.EndPointDisplayName}"
                        : $"Importer fra {session.EndPointDisplayName}";

                    WizardFlowHandler wizard = new WizardFlowHandler(new DefaultWizardForm(wizDescription, 800, 500), FlowLabels.Defaults);
                    // The single flow has no selection page, so the handler list is put on the
                    // shared selections here, where ucDownloadMode reads it for its labels.
                    if (_importHandlers.Count == 1)
                    {
                        wizard.RequestPage += Wizard_RequestPage_SingleDownload;
                        _wizardSelections.ImportHandlers = _importHandlers;
                    }
                    else
                    {
                        wizard.RequestPage += Wizard_RequestPage;
                    }

                    if (!String.IsNullOrWhiteSpace(settings.CompanyKey))
                    {
                        // The wait window is shown, and DoEvents lets it paint before the blocking
                        // company fetch. The using block closes it once the fetch is done.
                        using (frmWaitForIt pleaseWaitWindow = new frmWaitForIt("Henter tilgjengelige firma.."))
                        {
                            pleaseWaitWindow.Show(owner);
                            Application.DoEvents();
                            var companies = AsyncHelpers.RunSync(() => session.GetCompanies());
                            _wizardSelections.AvaliableCompanies = companies;
                            // Companies are matched by Key. With no match the wizard starts at the
                            // company page as usual, with the fetched list already stored.
                            var company = companies.FirstOrDefault(c => c.Key == settings.CompanyKey);
                            if (company != null)
                            {
                                _wizardSelections.SelectedCompany = company;
                                wizard.SetStartPageIndex(1);
                            }
                        }
                    }

                    return wizard.Show(owner);
                }

                return false;
            }
            catch (Exception e)
            {
                PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), e);
                throw;
            }
        }

        /// <summary>
        /// Page indexes for one handler: 0 is the company list, 1 the mode, and 2 the download as
        /// the last page. Any other index throws.
        /// </summary>
        private void Wizard_RequestPage_SingleDownload(object sender, RequestPageEventArgs e)
        {
            switch (e.Index)
            { 
                case 0:
                    var frmCompanies = new frmCompanyList(_wizardSelections);
                    frmCompanies.SetFooterVisability(false);
                    e.Page = frmCompanies;
                    break;
                case 1:
                    e.Page = new ucDownloadMode(_wizardSelections);
                    e.IsLastPage = false;
                    break;
                case 2:
                    e.Page = new WizDownloadPage(_wizardSelections);
                    e.IsLastPage = true;
                    break;
                default:
                    throw new Exception($"{e.Index} is a invalid page index");
            }
        }

        /// <summary>
        /// Page indexes for several handlers: 0 is the company list, 1 the entity selection, 2 the
        /// mode, and 3 the download as the last page. Any other index throws.
        /// </summary>
        private void Wizard_RequestPage(object sender, RequestPageEventArgs e)
        {
            switch (e.Index)
            {
                case 0:
                    var frmCompanies = new frmCompanyList(_wizardSelections);
                    frmCompanies.SetFooterVisability(false);
                    e.Page = frmCompanies;
                    break;
                case 1:
                    e.Page = new ucDownloadSelect(_importHandlers, _wizardSelections);
                    break;
                case 2:
                    e.Page = new ucDownloadMode(_wizardSelections);
                    e.IsLastPage = false;
                    break;
                case 3:
                    e.Page = new WizDownloadPage(_wizardSelections);
                    e.IsLastPage = true;
                    break;
                default:
                    throw new Exception($"{e.Index} is a invalid page index");
            }
        }

    }
}
