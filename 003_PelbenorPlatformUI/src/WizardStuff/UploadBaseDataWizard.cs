using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;
using Pelbenor.WizardHelper;
namespace Pelbenor.Platform.UI.WizardStuff
{
    /// <summary>
    /// Runs the base data upload wizard. Pages are created on demand in Wizard_RequestPage, keyed
    /// by page index.
    /// </summary>
    public class UploadBaseDataWizard
    {
        WizardSelections _wizardSelections;
        private List<IV3EntityTransformer> _transformers;

        /// <summary>
        /// Start the upload basedata wizard. Wizard will transform all supported database entities from the client it is running on, and uppload it.
        /// </summary>
        /// <param name="settings">Settings used to control which companykey and database the platform should upload to.</param>
        /// <param name="owner">Owning form</param>
        /// <returns>Returns true if the entities in the database has been uploaded. Returns false if the process is canceled or something went wrong.</returns>
        public bool Show(PlatformSettings settings, IWin32Window owner)
        {
            // The default registers, in upload order, are chart of accounts, customers and
            // products.
            return Show(settings, owner, new List<IV3EntityTransformer>()
                                         {
                                             new Pelbenor.Platform.Accounting.AccountTransformer(), 
                                             new Pelbenor.Platform.Sales.CustomerTransformer(), 
                                             new Pelbenor.Platform.Sales.ProductTransformer()                                            
                                         });
        }

        /// <summary>
        /// Start the upload basedata wizard. Wizard will transform all supported entities given with the parameter transformers. Then Wizard will upload the transformed entities.
        /// </summary>
        /// <param name="settings">Settings used to control which companykey and database the platform should upload to.</param>
        /// <param name="owner">Owning form</param>
        /// <param name="transformers">A list of transformers to be used when transforming database entiteres to V3 entiteres.</param>
        /// <returns>Returns true if the entities in the database has been uploaded. Returns false if the process is canceled or something went wrong.</returns>
        public bool Show(PlatformSettings settings, IWin32Window owner, List<IV3EntityTransformer> transformers)
        {
            // Errors are logged and then rethrown, so the caller still sees them. False comes back
            // when login gives no session or no access token; otherwise the wizard's own result is
            // returned.
            try
            {
                if (settings == null)
                {
                    throw new System.ArgumentException("Can not start wizard. Settings is null");
                }
                if (transformers.IsNullOrEmplty())
                {
                    throw new System.ArgumentException("Can not start wizard. No transformers given");
                }
                _transformers = transformers;

                // This blocks the calling thread until the WebAPI login has completed.
                PlatformSession session = AsyncHelpers.RunSync(() => PlatformSession.StartNew(settings));//Login to WebAPI
                if (session != null && session.HasAccessToken)
                {
                    _wizardSelections = new WizardSelections();
                    _wizardSelections.Session = session;
                    WizardFlowHandler wzHandler = new WizardFlowHandler(new DefaultWizardForm("Opplasting av grunnregister", 800, 500), FlowLabels.Defaults);
                    wzHandler.RequestPage += new EventHandler<RequestPageEventArgs>(Wizard_RequestPage);
                    // With a stored company key, the company list is fetched up front. If the key
                    // matches a company, the wizard starts at page 1 and skips company selection.
                    // Otherwise it starts at the company list.
                    if (!String.IsNullOrWhiteSpace(settings.CompanyKey))
                    {
                        using (UI.frmWaitForIt frm = new UI.frmWaitForIt("Henter tilgjengelige firma.."))
                        {
                            frm.Show(owner);
                            // Lets the wait form paint before the blocking fetch starts.
                            Application.DoEvents();
                            var companies = AsyncHelpers.RunSync(() => session.GetCompanies());
                            _wizardSelections.AvaliableCompanies = companies;
                            var comp = companies.FirstOrDefault(c => c.Key == settings.CompanyKey);
                            if (comp != null)
                            {
                                _wizardSelections.SelectedCompany = comp;
                                wzHandler.SetStartPageIndex(1);
                            }
                        }
                    }
                    return wzHandler.Show(owner);
                }
                return false;
            }
            catch (Exception e)
            {
                PELBENORHelper.LogException(new StackFrame(), e);
                throw;
            }
        }

        /// <summary>
        /// Page order is 0 company list, 1 dimension mapping, 2 register selection, 3 upload mode,
        /// 4 upload. Any other index throws.
        /// </summary>
        private void Wizard_RequestPage(object sender, RequestPageEventArgs e)
        {
            switch (e.Index)
            {
                case 0:
                    frmCompanyList frm = new frmCompanyList(_wizardSelections);
                    frm.SetFooterVisability(false);
                    e.Page = frm;
                    break;
                case 1:
                    var dimCntrl = new UI.UserControls.ucDimensionMapping(_wizardSelections);
                    // Uploading dimensions is hidden in this flow, so the page only maps them.
                    dimCntrl.MenuBar.Items["btnUploadDims"].Visible = false;
                    dimCntrl.SetSession(_wizardSelections.Session);
                    e.Page = dimCntrl;
                    break;
                case 2:
                    e.Page = new ucUploadSelect(_transformers, _wizardSelections);
                    break;
                case 3:
                    e.Page = new ucUploadMode(_wizardSelections);
                    // Not the last page, so the wizard still moves on to the upload page at index
                    // 4.
                    e.IsLastPage = false;
                    break;
                case 4:
                    e.Page = new WizUploadPage(_wizardSelections);
                    e.IsLastPage = true;
                    break;
                default:
                    throw new Exception(string.Format("{0} is a invalid page index", e.Index));
            }
        }
    }
}
