/*
 * Lets the user link each V3 dimension type to a web dimension number in a grid bound to
 * DimensionMapper.Mappings. SetSession has to run before saving or uploading, because it loads the
 * mapping, fills the combo column's choices and stores the session that the upload uses. The
 * _choices list is shared by the combo column and the CellFormatting handler, which shows a
 * number's label instead of the raw number. SaveMapping ends the grid edit, stores the mapping,
 * copies it to the wizard selections when there are any and raises MappingSaved. The wizard
 * reaches it through ValidateMoveNext and moves on only when it returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.Transformers;
using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.UI.UserControls
{
    /// <summary>
    /// Links each V3 dimension type to a dimension of the web company (DimensionMapper). Saving (the
    /// menu button, or moving on in the wizard) stores the links in V3 and hands them to the wizard
    /// selections; "Last opp dimensjoner" sends the values of the linked types to the web company.
    /// </summary>
    public class ucDimensionMapping : UserControl, IPage, IPageContent
    {
        /// <summary>
        /// This is null when the control is built by the parameterless constructor, and SaveMapping
        /// then skips handing the mappings over.
        /// </summary>
        private readonly WizardSelections _wizardSelections;
        private readonly DimensionMapper _mapper = new DimensionMapper();
        private PlatformSession _session;
        private IFlowControl _flowCtrl;
        private DataGridView grid;
        private Label lblInfo;
        private ToolStripButton btnSave;
        /// <summary>
        /// Key is the web dimension number and Value its label. The list is empty until SetSession
        /// replaces it, so until then CellFormatting leaves numbers unformatted.
        /// </summary>
        private List<KeyValuePair<int, string>> _choices = new List<KeyValuePair<int, string>>();

        public ToolStrip MenuBar { get; private set; }
        public event EventHandler MappingSaved;

        public int Index { get; set; }
        string IPage.Name => Name;
        public string Description => "Koble dimensjonene i V3 mot dimensjonene i webselskapet";
        int IPageContent.Width { get => Width; set => Width = value; }
        int IPageContent.Height { get => Height; set => Height = value; }

        public ucDimensionMapping() : this(null) { }

        public ucDimensionMapping(WizardSelections wizardSelections)
        {
            _wizardSelections = wizardSelections;
            InitializeComponent();
            // The button stays hidden until SetSaveButtonVisible(true) is called; inside the
            // wizard, moving on saves through ValidateMoveNext instead.
            SetSaveButtonVisible(false);
        }

        public void SetSaveButtonVisible(bool visible)
        {
            btnSave.Visible = visible;
        }

        /// <summary>Loads the V3 dimension types with their links, and the web company's dimensions to choose from.</summary>
        public async void SetSession(PlatformSession session)
        {
            _session = session;
            try
            {
                // This is async void, so the caller does not wait for it and the grid is filled
                // only after the request returns; errors are shown in lblInfo rather than thrown.
                _mapper.LoadMapping();
                // Numbers 0 to 2 are fixed and 3 and 4 are never offered. For 5 to 10 the label of
                // an active setting with that number is used, else a default. For example, an
                // active setting for 7 labelled "Region" gives (7, "Region"), while an inactive or
                // missing one gives (7, "Dimensjon 7"). A null response gives the defaults for all
                // six.
                var choices = _choices = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(0, "(ikke koblet)"),
                    new KeyValuePair<int, string>(1, "Prosjekt"), new KeyValuePair<int, string>(2, "Avdeling") };
                var customDims = await session.Get<List<DimensionSettings>>("api/biz/dimensionsettings");
                for (int number = 5; number <= 10; number++)
                    choices.Add(new KeyValuePair<int, string>(number, customDims?.FirstOrDefault(d => d.Dimension == number && d.IsActive)?.Label ?? "Dimensjon " + number));
                // The choices go to the combo column before the rows are bound, so each stored
                // number is matched against a Key. Numbers with no match raise DataError, which
                // the grid's handler swallows.
                var column = (DataGridViewComboBoxColumn)grid.Columns["PlatformTypeNumber"];
                column.DataSource = choices;
                grid.DataSource = _mapper.Mappings;
                lblInfo.Text = _mapper.Mappings.Count == 0 ? "Ingen dimensjonstyper i V3" : "Velg hvilken dimensjon på web hver dimensjonstype i V3 skal kobles mot";
            }
            catch (Exception ex)
            {
                lblInfo.Text = "Feil ved lasting av dimensjoner. " + ex.GetRootMessage();
            }
        }

        private bool SaveMapping()
        {
            try
            {
                // EndEdit commits a pick still open in the combo editor; without it, the current
                // cell's last change would not reach Save.
                grid.EndEdit();
                _mapper.Save();
                if (_wizardSelections != null)
                    _wizardSelections.DimMappings = _mapper.Mappings;
                MappingSaved?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in Save or after it shows as a warning and returns false, which
                // keeps the wizard on this page.
                MessageBox.Show(ex.GetRootMessage(), "Kan ikke lagre", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        private async void btnUploadDims_Click(object sender, EventArgs e)
        {
            try
            {
                Application.UseWaitCursor = true;
                var entitySender = new EntitySender();
                // Only linked rows (number > 0) are sent. Each gets its own transformer set to
                // that type and loads its values from V3. All of them go through one EntitySender,
                // whose log gathers the results of every type for the count below.
                foreach (var map in _mapper.Mappings.Where(m => m.PlatformTypeNumber > 0))
                {
                    var transformer = new DimensionTransformer();
                    transformer.SetDimensionType(map.V3TypeID, map.PlatformTypeNumber, map.V3Name);
                    await entitySender.SendToPlatform(_session, await transformer.LoadFromV3(null, _session), transformer, CancellationToken.None);
                }
                lblInfo.Text = $"{entitySender.LogElements.Count(l => !l.IsError)} dimensjoner sendt, {entitySender.LogElements.Count(l => l.IsError)} feilet";
            }
            catch (Exception ex)
            {
                lblInfo.Text = "Opplasting feilet. " + ex.GetRootMessage();
            }
            finally
            {
                // The wait cursor is reset here even when a send throws.
                Application.UseWaitCursor = false;
            }
        }

        public void AttachFlowControl(IFlowControl flowControl) => _flowCtrl = flowControl;
        public IPageContent GetContent() => this;
        void IPage.Hide() => Hide();
        public void Close() { }
        public bool ValidateMoveNext() => SaveMapping();
        public bool ValidateMovePrevious() => true;
        public bool ValidateClose() => true;

        /// <summary>
        /// The fill grid is added first and MenuBar last, so docking places the toolbar and the
        /// label before the grid takes the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            MenuBar = new ToolStrip();
            btnSave = new ToolStripButton("Lagre", Properties.Resources.save, (s, e) => SaveMapping()) { Name = "btnSave" };
            MenuBar.Items.Add(btnSave);
            MenuBar.Items.Add(new ToolStripButton("Last opp dimensjoner", Properties.Resources.arrow_upload, btnUploadDims_Click) { Name = "btnUploadDims" });
            grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "V3TypeID", HeaderText = "Type", ReadOnly = true, Width = 50 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "V3Name", HeaderText = "Dimensjon i V3", ReadOnly = true, Width = 200 });
            grid.Columns.Add(new DataGridViewComboBoxColumn { CellTemplate = new DimensionCell(), Name = "PlatformTypeNumber", DataPropertyName = "PlatformTypeNumber", HeaderText = "Dimensjon på web",
                ValueMember = "Key", DisplayMember = "Value", Width = 200, DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox });
            grid.DataError += (s, e) => e.ThrowException = false;
            grid.CellFormatting += (s, e) =>
            {
                if (e.ColumnIndex == 2 && e.Value is int number && _choices.Any(c => c.Key == number))
                    (e.Value, e.FormattingApplied) = (_choices.First(c => c.Key == number).Value, true);
            };
            lblInfo = new Label { Dock = DockStyle.Bottom, Height = 24, Text = "Henter dimensjoner.." };
            Controls.Add(grid);
            Controls.Add(lblInfo);
            Controls.Add(MenuBar);
            Name = "ucDimensionMapping";
            Size = new System.Drawing.Size(700, 320);
        }

        /// <summary>
        /// Mono's combo cell neither selects the cell's value when editing starts nor turns the picked item back into
        /// its value (the dimension number) when the edit is committed, so the pick never reached the mapping.
        /// </summary>
        private class DimensionCell : DataGridViewComboBoxCell
        {
            public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle style)
            {
                // The base setup runs first; then SelectedValue is set to the stored number so the
                // list opens on the current dimension.
                base.InitializeEditingControl(rowIndex, initialFormattedValue, style);
                ((ComboBox)DataGridView.EditingControl).SelectedValue = GetValue(rowIndex);
            }

            /// <summary>
            /// For example, picking "Avdeling" commits 2, the Key of the selected item, rather than
            /// the text. Without an open combo editor the base parsing is used.
            /// </summary>
            public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle style, System.ComponentModel.TypeConverter formattedValueConverter, System.ComponentModel.TypeConverter valueConverter)
                => DataGridView.EditingControl is ComboBox box ? box.SelectedValue : base.ParseFormattedValue(formattedValue, style, formattedValueConverter, valueConverter);
        }
    }
}
