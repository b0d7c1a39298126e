/*
 * Defines a contract with settable properties for a selected company, a list of available
 * companies, and a session.
 */
namespace Pelbenor.Platform.UI
{
    using System.Collections.Generic;
    using Pelbenor.Platform.Models;

    public interface IWizardSelections
    {
        Company SelectedCompany { get; set; }

        List<Pelbenor.Platform.Models.Company> AvaliableCompanies { get; set; }

        PlatformSession Session { get; set; }
    }
}
