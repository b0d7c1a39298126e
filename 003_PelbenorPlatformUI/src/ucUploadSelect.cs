/*
 * Builds a wizard page that lists entity transformers as checkboxes under bold section headers,
 * pre-checking them from a selection list kept in user settings. The constructor loads that stored
 * list, adds one checkbox per supplied transformer, then appends a dimension section built from
 * the wizard's dimension mappings. Each checkbox carries its transformer in Tag, and the checked
 * boxes in the flow panel are read back as the user's choice. Moving next or back saves the
 * checked entity names; moving next also requires at least one checked box and hands the list to
 * the shared WizardSelections.
 */
using System;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.Settings;
using Pelbenor.WizardHelper;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Pelbenor.Platform;
using Pelbenor.Platform.Accounting;
using Pelbenor.Platform.Payroll;
using Pelbenor.Platform.Sales;
using Pelbenor.Platform.Transformers;

namespace Pelbenor.Platform.UI
{
    public partial class ucUploadSelect : UserControl, IPage, IPageContent
    {
        /// <summary>
        /// Supplied by the caller; each one becomes a checkbox in the "Register" section.
        /// </summary>
        private List<IV3EntityTransformer> _transformers;
        private bool _isControlsAdded = false;
        private IFlowControl _flowCtrl;
        private WizardSelections _wizardSelections;
        /// <summary>
        /// Entity names from the last saved selection, stored lowercased and compared ignoring
        /// case.
        /// </summary>
        private List<string> _prevSelected;

        public int Index { get; set; }

        public string Description
        {
            get
            {
                // Without a selected company the page text leaves out the company name.
                if (_wizardSelections?.SelectedCompany == null) return "Velg hvilke register som skal lastes opp";

                return "Velg hvilke register som skal lastes opp til selskap " + _wizardSelections.SelectedCompany.Name;
            }
        }

        public ucUploadSelect(List<IV3EntityTransformer> selectable, WizardSelections wizSelections)
        {
            // Both checks throw ArgumentException before any control is created.
            if (selectable.IsNullOrEmplty()) throw new ArgumentException("No transformers selectable");
            if (wizSelections == null) throw new ArgumentException("No reference to wizard selections");

            InitializeComponent();
            _transformers = selectable;
            _wizardSelections = wizSelections;
            // Must run before the checkboxes are built, because AddTransformerCheckBox reads
            // _prevSelected to set each initial Checked state.
            LoadPrevousSelection();
            BuildTransformerControls();
            //build dimension transformers from mapping
            BuildFromDimMapping(_wizardSelections.DimMappings);
        }

        /// <summary>
        /// Replaces the text on every call; nothing in this class hides the panel again once shown.
        /// </summary>
        private void ShowWarning(string message)
        {
            lblWarning.Text = message;
            if (!pnlWarning.Visible)
            {
                pnlWarning.Visible = true;
            }
        }       

        public void AttachFlowControl(IFlowControl flowControl)
        {
            _flowCtrl = flowControl;
        }

        /// <summary>
        /// Only mappings with PlatformTypeNumber above zero are shown: mappings numbered 0, 2 and 5
        /// give two checkboxes. The header is added only when at least one mapping qualifies.
        /// </summary>
        private void BuildFromDimMapping(List<DimensionTypeMapping> dimMapping)
        {
            // Clears any earlier dimension section first, so rebuilding does not duplicate it.
            RemoveDimSection();
            if (dimMapping.IsNullOrEmplty()) return;
            var dimensionsToDisplay = dimMapping.Where(d => d.PlatformTypeNumber > 0).ToList();
            if (dimensionsToDisplay.Count > 0)
            {
                //dimensions
                AddSectionHeader("Dimensjoner", "dim");
                foreach (var dimMap in dimensionsToDisplay)
                {
                    var tf = new DimensionTransformer();
                    tf.SetDimensionType(dimMap.V3TypeID, dimMap.PlatformTypeNumber, dimMap.V3Name);
                    AddTransformerCheckBox(dimMap.V3Name,tf);
                }
            }
        }

        private void RemoveDimSection()
        {
             //search backwards and remove any label header set with _tag == "dim" and any dimension checkbox
            try
            {
                // Walks backwards so RemoveAt does not shift the indexes still to be visited.
                for (int i = flowPanel.Controls.Count - 1; i >= 0; i--)
                {
                    Control control = flowPanel.Controls[i];
                    if (control is Label)
                    {
                        // Headers are matched by their "dim" tag; the "Register" header has an
                        // empty tag and stays.
                        if (control.Tag.SafeToString() == "dim")
                        {
                            flowPanel.Controls.RemoveAt(i);
                        }
                    }
                    else if (control is CheckBox cb && cb.Tag is IDimensionEntityTransformer)
                    {
                        // Dimension checkboxes are matched by the transformer type in Tag, not by
                        // a tag string.
                        flowPanel.Controls.RemoveAt(i);
                    }
                }
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
            }
        }

        private void LoadPrevousSelection()
        {
            try
            {
                var _sett = GSettings.Get("Alridor_upl_wiz", "user_selections", false);
                _prevSelected = _sett.GetSetting<List<string>>("selection_list", new List<string>());
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
            }
        }

        private void SaveSelectedTransformers(List<IV3EntityTransformer> transformers)
        {
            try
            {
                // An empty selection leaves the stored list unchanged.
                if (transformers.IsNullOrEmplty()) return;
                var _sett = GSettings.Get("Alridor_upl_wiz", "user_selections", false);
                // Names are lowercased on save; the check against them ignores case anyway.
                _sett.AddUpdateSetting("selection_list", transformers.Select(t => t.EntityName.ToLower()).ToList(), true);
                _sett.Save(null);
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
            }

        }

        public IPageContent GetContent()
        {
            return this;
        }

        public void Close()
        {

        }

        public bool ValidateMoveNext()
        {
            var selected = GetSelectedTransformers();
            // Blocks the move and shows the warning when no checkbox is checked.
            if (selected.Count == 0)
            {
                ShowWarning("Ingen register valgt. Du må velge minst 1 register som skal lastes opp");
                return false;
            }
            SaveSelectedTransformers(selected);
            if (_wizardSelections != null)
            {
                // The ordered list, with dimensions first, is what later wizard steps receive.
                _wizardSelections.Transformers = selected;
            }

            return true;
        }

        public bool ValidateMovePrevious()
        {
            // Saving on the way back lets a rebuilt page restore the same checkboxes.
            SaveSelectedTransformers(GetSelectedTransformers());
            return true;
        }

        public bool ValidateClose()
        {
            return true;
        }



        private void BuildTransformerControls()
        {
            try
            {
                // Clears whatever the panel held before the "Register" section is added.
                foreach (Control c in flowPanel.Controls) c.Dispose();
                AddSectionHeader("Register");
                //add
                foreach (var t in _transformers)
                {
                    AddTransformerCheckBox(t.EntityDisplayName, t);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in the warning panel instead of thrown, so the page still
                // appears.
                ShowWarning("Error generating controls: " + ex.GetRootMessage());
            }
        }

        private void AddSectionHeader(string text, string tag = "")
        {
            // The tag marks which section the header belongs to; RemoveDimSection looks for "dim".
            var lbl = new Label()
            {
                Text = text,
                Tag = tag,
                Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold),
                Padding = new Padding(0, 3, 3, 0),
            };
            flowPanel.Controls.Add(lbl);
        }

        private void AddTransformerCheckBox(string labelText, IV3EntityTransformer transformer)
        {
            var cb = new CheckBox()
            {
                Text = labelText,
                Checked = IsTransFormerPreviouslySelected(transformer),
                Padding = new Padding(5, 0, 0, 0)
            };
            // Tag links the checkbox to its transformer for GetSelectedTransformers and
            // RemoveDimSection.
            cb.Tag = transformer;
            flowPanel.Controls.Add(cb);
        }

        private bool IsTransFormerPreviouslySelected(IV3EntityTransformer transformer)
        {
            try
            {
                var isDimension = transformer is IDimensionEntityTransformer;
                //if there are no set selection then only select mandatory transformers
                if (_prevSelected.IsNullOrEmplty())
                {                    
                    // With no saved list, only dimensions and AccountTransformer start checked.
                    return isDimension || transformer is AccountTransformer;
                }
                //dimensions are always selected
                if (isDimension)
                {
                    return true;
                }
                // Otherwise a saved "account" checks a transformer whose EntityName is "Account".
                return _prevSelected.Any(s => s.Equals(transformer.EntityName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
            }
            // Reached only after an exception, leaving the checkbox unchecked.
            return false;
        }

        private List<IV3EntityTransformer> GetSelectedTransformers()
        {
            var list = new List<IV3EntityTransformer>();
            int dimInsertPos = 0;
            foreach (var c in flowPanel.Controls)
            {
                if (c is CheckBox cb && cb.Checked)
                {
                    var tf = cb.Tag as IV3EntityTransformer;
                    //insert in front of list if it is a dimension (which should be uploaded first)
                    if (tf is IDimensionEntityTransformer)
                    {
                        // Dimensions are inserted at a moving front position, keeping their panel
                        // order: checked A, D1, B, D2 gives D1, D2, A, B.
                        list.Insert(dimInsertPos++, tf);
                    }
                    else
                    {
                        list.Add(tf);
                    }
                }
            }

            return list;
        }
    }
}
