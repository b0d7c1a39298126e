using System;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace Pelbenor.SearchHelper.TelerikGrid
{
    /// <summary>
    /// The grid of the V3 search helpers. Its layout settings name where the host keeps the column
    /// layout (per client and/or per user, under a layout name and type).
    /// </summary>
    public class SearchHelperRadGrid : RadGridView
    {
        public bool Autofill { get; set; }
        public string GridSettingsContext { get; set; }
        public bool SaveLayoutPerClient { get; set; }
        public bool SaveLayoutPerUser { get; set; }
        public string PELBENORLayoutName { get; set; }
        public string PELBENORLayoutType { get; set; }
    }

    /// <summary>
    /// Cell editor with a search button: the button (ButtonTag "comsearch") opens the host's search
    /// dialog for SearchTag and puts the chosen value in the cell. With smart search, Enter on a text
    /// that is not an id opens the search with that text.
    /// </summary>
    public class SearchHelperEditor : IInputEditor
    {
        private readonly Panel _panel = new Panel();
        private readonly TextBox _text = new TextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };
        private readonly Button _button = new Button { Dock = DockStyle.Right, Width = 22, Text = "..." };

        public string SearchTag { get; set; }
        public string SearchIdent { get; set; }
        public bool DisableSmartSearch { get; set; }
        public string ButtonTag { get; set; }
        public Image ButtonImage { get => _button.Image; set { _button.Image = value; _button.Text = value == null ? "..." : ""; } }
        public bool IsIdSearch { get; set; }

        public SearchHelperEditor()
        {
            _panel.Controls.Add(_text);
            _panel.Controls.Add(_button);
            _panel.Enter += (s, e) => _text.Focus();
            _button.Click += (s, e) => Search(_text.Text);
            _text.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter && !DisableSmartSearch && IsIdSearch && !int.TryParse(_text.Text.Trim(), out _))
                    Search(_text.Text);
            };
        }

        public Control EditorControl => _panel;

        /// <summary>An id search gives the number (null when the text is none).</summary>
        public object Value
        {
            get
            {
                if (!IsIdSearch) return _text.Text;
                return int.TryParse(_text.Text.Trim(), out int id) ? (object)id : null;
            }
            set { _text.Text = value?.ToString() ?? ""; }
        }

        private void Search(string searchText)
        {
            if (ButtonTag != "comsearch") return;
            try
            {
                dynamic search = Pelbenor.Platform.COMFactory.CreateObjectAndSetUs("uAccSearchLib.uAccSearch");
                search.SuggestedRegister = SearchTag == "Account" ? 1 : 0;
                if (search.Show("", IsIdSearch && int.TryParse(searchText.Trim(), out int _) ? "" : searchText, true))
                    _text.Text = search.m_returnedvalue();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Søk feilet. " + ex.GetBaseException().Message, "Søk", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
