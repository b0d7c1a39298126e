using Telerik.WinControls.UI.Localization;

namespace Pelbenor.Dictionaries.DictionaryGUiHelper
{
    /// <summary>
    /// The grids' own texts in Norwegian; texts without a translation keep the grid's default.
    /// </summary>
    public class PelbenorRadGridViewLanguageProvider : RadGridLocalizationProvider
    {
        public override string GetLocalizedString(string id)
        {
            return id == NoDataText ? "Ingen data å vise" : base.GetLocalizedString(id);
        }
    }
}
