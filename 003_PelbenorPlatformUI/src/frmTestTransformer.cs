/*
 * Debug form that loads entities through an IV3EntityTransformer for a range of keys typed by the
 * user and shows them in a master grid, with a detail grid filled from one named property of the
 * selected row. The search button reads both boxes, builds the list of key strings and awaits the
 * transformer's load with the session, then binds the result to the master grid. Changing the
 * selected row reads the expand property by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Collections.Generic;
using Newtonsoft.Json;
using Pelbenor.Common.HelpLib;
using Telerik.WinControls;


namespace Pelbenor.Platform.UI {
    public partial class frmTestTransformer : Form {
        private string _expandPropName = null;
        private IV3EntityTransformer _transformer;
        private PlatformSession _session;
        /// <summary>
        /// Resolved from the runtime type of the first bound row seen and reused afterwards, so
        /// later rows are assumed to have that same type.
        /// </summary>
        private System.Reflection.PropertyInfo _expandProp;

        public frmTestTransformer(PlatformSession session, IV3EntityTransformer transformer, string expandProperty) {
            InitializeComponent();
            _transformer = transformer;
            _expandPropName = expandProperty;
            _session = session;
        }



        private void SetupGrid(Telerik.WinControls.UI.RadGridView grid) {
            grid.AllowAddNewRow = false;
            grid.AllowDeleteRow = false;
            grid.AllowEditRow = false;
            grid.EnableAlternatingRowColor = true;
            grid.TableElement.AlternatingRowColor = System.Windows.Forms.ControlPaint.Light(System.Drawing.Color.Gray, 50);
            grid.EnterKeyMode = Telerik.WinControls.UI.RadGridViewEnterKeyMode.EnterMovesToNextCell;
            grid.AllowColumnChooser = true;
            grid.AllowColumnHeaderContextMenu = true;
            grid.AllowCellContextMenu = false;
            grid.ShowGroupPanel = false;
            grid.TableElement.Text = null;
            grid.EnableFiltering = true;
            grid.ShowFilteringRow = true;
        }

        private void frmTestTransformer_Load(object sender, EventArgs e) {
            SetupGrid(gridEntity);
            // Only the master grid raises row changes that matter here; the detail grid is filled
            // from that handler.
            gridEntity.CurrentRowChanged += GridOrders_CurrentRowChanged;

            SetupGrid(gridSubEntity);

            this.Text = "Transforming " + _transformer.EntityDisplayName.ToLower();
            lblFrom.Text = "Fra " + _transformer.V3KeyDisplayName;
            lblTo.Text = "Til " + _transformer.V3KeyDisplayName;
            btnSearch.Text = "Søk etter " + _transformer.EntityDisplayName.ToLower();

        }

        private void GridOrders_CurrentRowChanged(object sender, Telerik.WinControls.UI.CurrentRowChangedEventArgs e) {
            try {
                // With no expand property name, or a row without a bound item, the detail grid
                // keeps whatever it showed before.
                if (!string.IsNullOrWhiteSpace(_expandPropName) && e.CurrentRow != null && e.CurrentRow.DataBoundItem != null) {
                    object entity = e.CurrentRow.DataBoundItem;
                    if (_expandProp == null) {
                        _expandProp = entity.GetType().GetProperty(_expandPropName);
                    }
                    // If no property has that name, GetProperty gives null and this call throws,
                    // which lands in the catch below.
                    object lines = _expandProp.GetValue(entity, null);
                    gridSubEntity.DataSource = lines;
                }
            }
            catch (Exception ex) {
                // Unhooking keeps the same error from reappearing on every row change; the detail
                // grid then stays as it is while the form is open.
                gridEntity.CurrentRowChanged -= GridOrders_CurrentRowChanged;
                MessageBox.Show(ex.GetAllMessages(), "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private async void btnSearch_Click(object sender, EventArgs e) {
            int from = txtFromOrderNo.Text.ToInt(0);
            int to = txtToOrderNo.Text.ToInt(0);
            await PerformSearch(from, to);
        }

        private async Task PerformSearch(int from, int to) {
            try {
                // Zero in either box counts as invalid, while from greater than to passes this
                // check.
                if (from == 0 || to == 0) {
                    throw new Exception("Invalid values in \"from\" and/or \"to\"");
                }

                // The whole range is built before the call, so 1 to 1000000 creates a million key
                // strings.
                var v3ents = await _transformer.LoadFromV3(GetAsInterval(from, to), _session);

                gridEntity.DataSource = v3ents;
            }
            catch (Exception ex) {
                MessageBox.Show("Feil oppstod. " + ex.GetAllMessages(), "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private List<string> GetAsInterval(int from, int to) {
            var list = new List<string>();
            // Closed range: `to` is included, so from 5 to 8 yields "5", "6", "7", "8", and from >
            // to yields an empty list.
            for (int i = from; i <= to; ++i) {
                list.Add(i.ToString() ?? "");
            }
            return list;
        }
    }
}
