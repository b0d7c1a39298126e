/*
 * Holds the choices gathered across wizard steps: the session, the company, dimension mappings,
 * transformers, import handlers and two flags. Five properties raise PropertyChanged with their
 * own name on every set, even when the value is unchanged, so listeners can react.
 * AvaliableCompanies, DisablePUT and OnlyDownloadNew are plain auto-properties and raise no event.
 */
using Pelbenor.Platform.Models;

using System.Collections.Generic;
using System.ComponentModel;

namespace Pelbenor.Platform.UI
{
    public class WizardSelections : IWizardSelections, INotifyPropertyChanged
    {

        List<DimensionTypeMapping> _dimMappings;
        PlatformSession _session;
        Company _company;
        List<IV3EntityTransformer> _transformers;
        List<IImportEntityToV3> _importHandlers;

        /// <summary>
        /// Each notifying setter raises this only after assigning the backing field, so handlers
        /// that read the property see the new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public PlatformSession Session 
        { 
            get{ return _session; } 
            // The null-conditional call skips raising the event when nothing is subscribed.
            set { _session=value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Session")); }
        }

        /// <summary>
        /// Replacing this list, or changing its contents, sends no notification.
        /// </summary>
        public List<Company> AvaliableCompanies { get; set; }

        public Company SelectedCompany 
        { 
            get { return _company; }
            set { _company = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedCompany")); }
        }
        
        public List<DimensionTypeMapping> DimMappings 
        { 
            get { return _dimMappings; }
            set { _dimMappings = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DimMappings")); }
        }

        public List<IV3EntityTransformer> Transformers 
        {
            get { return _transformers; }
            set { _transformers = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Transformers")); }
        }

        public List<IImportEntityToV3> ImportHandlers {
            get { return _importHandlers; }
            set { _importHandlers = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImportHandlers")); }
        }
        /// <summary>
        /// Both flags start false, and listeners are not told when they change.
        /// </summary>
        public bool DisablePUT { get; set; } = false;
        public bool OnlyDownloadNew { get; set; } = false;
    }
}
