/*
 * Shows one check box per import handler, with the handler kept in the box's Tag. Moving on stores
 * the checked handlers in the wizard selections and is refused when none is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.UI.WizardStuff
{
    /// <summary>
    /// Wizard page choosing which registers to import (one check box per import handler); moving on
    /// hands the checked handlers to the wizard selections.
    /// </summary>
    public class ucDownloadSelect : UserControl, IPage, IPageContent
    {
        private readonly WizardSelections _wizSelections;
        private readonly FlowLayoutPanel flowPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };
        private IFlowControl _flow;

        public int Index { get; set; }
        string IPage.Name => Name;
        public string Description => "Velg hvilke register som skal importeres";
        int IPageContent.Width { get => Width; set => Width = value; }
        int IPageContent.Height { get => Height; set => Height = value; }

        public ucDownloadSelect(List<IImportEntityToV3> importHandlers, WizardSelections wizSelections)
        {
            // A null selections object throws before any control is built.
            _wizSelections = wizSelections ?? throw new ArgumentException("No reference to wizard selections");
            Name = "ucDownloadSelect";
            Controls.Add(flowPanel);
            // When the selections hold no handler list yet, every box starts checked. Otherwise
            // only the handlers found in that list by Contains start checked, so coming back to
            // the page keeps the earlier choice.
            foreach (var handler in importHandlers)
                flowPanel.Controls.Add(new CheckBox { Text = handler.GetEntityDisplayName(true), Tag = handler, AutoSize = true,
                    Checked = wizSelections.ImportHandlers?.Contains(handler) ?? true });
        }

        public bool ValidateMoveNext()
        {
            // Handlers come back in panel order, which is the order they were passed to the
            // constructor. When nothing is checked, the earlier ImportHandlers list is left as it
            // was.
            var selected = flowPanel.Controls.OfType<CheckBox>().Where(c => c.Checked).Select(c => (IImportEntityToV3)c.Tag).ToList();
            if (selected.Count == 0)
            {
                MessageBox.Show("Ingen register valgt. Du må velge minst 1 register som skal importeres", "Ingen register valgt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            _wizSelections.ImportHandlers = selected;
            return true;
        }

        public void AttachFlowControl(IFlowControl flowControl) => _flow = flowControl;
        public IPageContent GetContent() => this;
        void IPage.Hide() => Hide();
        public void Close() { }
        public bool ValidateMovePrevious() => true;
        public bool ValidateClose() => true;
    }
}
