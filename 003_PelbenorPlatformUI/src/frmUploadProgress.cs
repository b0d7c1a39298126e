/*
 * Shows the progress of an upload run as a progress bar, a status label and a read-only grid of
 * log entries. The log list is created and bound to the grid only when the form is first shown, so
 * the methods that read or add log entries depend on that having happened. Progress arrives
 * through EntitySender_LogElementAdded or UpdateProgress, and each public method runs its UI
 * changes through UIUtils.InvokeIfRequired. StartShowProgress resets the bar and locks the
 * filters, and SetProgressFinished fills the bar, enables filtering and row counting, and turns
 * the cancel button into a close button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform.Helpers;
using Pelbenor.WizardHelper;
using Telerik.WinControls.UI;

namespace Pelbenor.Platform.UI
{
  public partial class frmUploadProgress : Form, IPageContent
  {
    /// <summary>
    /// Null until the Shown handler runs; because it is the grid's data source, each Add shows up
    /// as a new row.
    /// </summary>
    BindingList<PlatformAPILogElement> _logElements;
    IV3EntityTransformer _currentTransformer;
    IFlowControl _flowControl;

    /// <summary>
    /// Raised by the cancel button while work runs; the form itself stops nothing, so a subscriber
    /// must.
    /// </summary>
    public event EventHandler CancelRequested;
    /// <summary>
    /// Read only by SetProgressFinished: when true the button stays disabled after finishing,
    /// otherwise it becomes a close button.
    /// </summary>
    public bool DisableCloseButton { get; set; }

    int IPageContent.Width { get => this.Width; set => this.Width = value; }
    int IPageContent.Height { get => this.Height; set => this.Height = value; }

    public frmUploadProgress()
    {
        InitializeComponent();
        // Grid columns and the log list are set up on Shown, not here.
        this.Shown += FrmUploadProgress_Shown;

    }

    public List<PlatformAPILogElement> GetLogElements()
    {
      // Returns a new list, so later additions to the grid's list do not change it; needs the form
      // to have been shown first.
      return _logElements.ToList();

    }
    public void SetProgressFinished(string infoText)
    {
      UIUtils.InvokeIfRequired(this,() =>
      {
        UpdateCountSummary();
        // The row count is only kept current from this point, as filters are locked until the run
        // finishes.
        grid.FilterChanged += Grid_FilterChanged;
        lblCurrentWork.Text = infoText;
        pBar.Value1 = 100;
        btnFilterErrors.Enabled = true;
        btnShowFilters.Enabled = true;
        if (DisableCloseButton)
        {
          btnCancel.Enabled = false;
        }
        else
        {
          btnCancel.Text = "Lukk";
          // Swapping handlers makes later clicks close the form instead of raising
          // CancelRequested.
          btnCancel.Click -= btnCancel_Click;
          btnCancel.Click +=btnCancel_Click_ProgressFinished;
        }

      });
    }

    private void Grid_FilterChanged(object sender, GridViewCollectionChangedEventArgs e)
    {
      try
      {
        UpdateCountSummary();
      }
      catch (Exception)
      {
 
      }

    }

    public void StartShowProgress(string infoText)
    {
      UIUtils.InvokeIfRequired(this,() =>
        {
          lblCurrentWork.Text = infoText;
          // The bar runs from 0 to 100, which UpdateProgress relies on when it caps values.
          pBar.Maximum = 100;
          pBar.Minimum = 0;
          pBar.Value1 = 0;
          btnFilterErrors.Enabled = false;
          btnShowFilters.Enabled = false;

          btnCancel.Enabled = true;
          btnCancel.Text = "Avbryt";
        });

    }
    public void UpdateProgress(int? progress, string currentWork, PlatformAPILogElement logElement = null)
    {
      UIUtils.InvokeIfRequired(this, () =>
        {
          if (progress != null)
          {
            // Values above 100 are capped, so 130 shows as 100; a null progress leaves the bar
            // where it is.
            pBar.Value1 = progress.Value > 100
             ? 100 :
            progress.Value;
          }
          // A blank text keeps the previous label, which lets callers update only the bar.
          if (!string.IsNullOrWhiteSpace(currentWork))
            lblCurrentWork.Text = currentWork;

          if (logElement != null)
            _logElements.Add(logElement);
        });
    }

    public void EntitySender_LogElementAdded(object sender, LogElementsChangedEventArgs e)
    {

      // bytter overskrift på progress-bar
      string currentTransformer = _currentTransformer?.EntityDisplayName;
      // If the display names match (both null included), the header is empty and the label stays;
      // for a new name such as "Kunde" it becomes "Laster opp Kunde".
      string headerSet = currentTransformer == e.Transformer?.EntityDisplayName
        ? ""
        : "Laster opp " + e.Transformer?.EntityDisplayName;

      UpdateProgress(e.Progress, headerSet, e.NewElement);
        
    }

    private void FrmUploadProgress_Shown(object sender, EventArgs e)
    {
      SetupGrid();
      lblCountSummary.Text = "";
     
      // The columns are added first, then the list is bound to them by their field names.
      _logElements = new BindingList<PlatformAPILogElement>();   
      grid.DataSource = _logElements;
    }


    private void UpdateCountSummary()
    {
      try
      {
        // Counts only visible rows, so with the error filter on it reports the failed sends.
        lblCountSummary.Text = "Antall rader: " + 
          grid.ChildRows.Where(r=>r.IsVisible).Count().ToString();   
      }
      catch (Exception )
      {
      }
     
    }


    private void SetupGrid()
    {
      // The log is view-only: no adding, deleting or editing rows.
      grid.AllowAddNewRow = false;
      grid.AllowDeleteRow = false;
      grid.AllowEditRow = false;

      grid.EnableAlternatingRowColor = true;
      grid.TableElement.AlternatingRowColor = ControlPaint.Light(Color.Gray, 50);

      grid.EnterKeyMode = RadGridViewEnterKeyMode.EnterMovesToNextCell;
      grid.AllowColumnChooser = false;
      grid.AllowColumnHeaderContextMenu = false;
      grid.AllowCellContextMenu = false;
      grid.ShowGroupPanel = false;
      grid.EnableFiltering = true;
      // Filtering is active, but the filter row stays hidden until the "Vis filter" button is
      // checked.
      grid.ShowFilteringRow = false;
      grid.CellFormatting += Grid_CellFormatting;

      var columnDate = new GridViewDateTimeColumn
      {
        HeaderText = "Dato",
        Name = "date",
        FieldName = "LogTime",
        Width=110
      };

      grid.Columns.Add(columnDate);

      var columnEntity = new GridViewTextBoxColumn
      {
        HeaderText = "Register",
        Name = "entityName",
        FieldName = "EntityName",
        TextAlignment = ContentAlignment.MiddleLeft,
        Width=110
      };

      grid.Columns.Add(columnEntity);

      var columnDescriptionOrID = new GridViewTextBoxColumn
      {
        HeaderText = "V3 id",
        Name = "entitykey",
        FieldName = "LocalIDValue",
        TextAlignment = ContentAlignment.MiddleRight,
        Width=110
      };

      grid.Columns.Add(columnDescriptionOrID);

      var columnStatus = new GridViewTextBoxColumn
      {
        HeaderText = "Web ID",
        Name = "WebID",
        FieldName = "PlatformID",
        Width = 100,
        TextAlignment=ContentAlignment.MiddleRight
      };

      grid.Columns.Add(columnStatus);

      var columnIsFeil = new GridViewCheckBoxColumn
      {
        HeaderText = "Feil oppstod",
        Name = "IsError",
        FieldName = "IsError",
        Width = 100,
      };

      grid.Columns.Add(columnIsFeil);


      var columnMessage = new GridViewTextBoxColumn
      {
        HeaderText = "Melding",
        Name = "message",
        FieldName = "Message",
        Width = 600,
      };

      grid.Columns.Add(columnMessage);
    }

    private void Grid_CellFormatting(object sender, CellFormattingEventArgs e)
    {
      try
      {
        if (e.CellElement != null)
        {
          // The image is cleared on every cell so an icon set for a message cell does not remain
          // when the grid reuses the element for another cell.
          e.CellElement.Image = null;
          if (e.Column?.Name=="message" && e.Row!=null)
          {
            
            var logItem = e.Row.DataBoundItem as PlatformAPILogElement;
            if (logItem != null)
            {
              // Warning icon for failed entries, OK icon for the rest.
              e.CellElement.Image = logItem.IsError ? Properties.Resources.warning_16 : Properties.Resources.ok_16;
              e.CellElement.ImageAlignment = ContentAlignment.MiddleLeft;
              e.CellElement.TextImageRelation = TextImageRelation.ImageBeforeText;
            }
          }
        }
      }
      catch (Exception )
      {
      }
     
    }

    private void btnShowFilters_Click(object sender, EventArgs e)
    {
      grid.ShowFilteringRow = btnShowFilters.Checked;
    }

    private void btnFilterErrors_Click(object sender, EventArgs e)
    {
      try
      {
        // Clearing first also drops filters typed in the filter row; unchecking leaves the grid
        // unfiltered.
        grid.FilterDescriptors.Clear();
        if (btnFilterErrors.Checked)
          this.grid.FilterDescriptors.Add("IsError", Telerik.WinControls.Data.FilterOperator.IsEqualTo, true);
      }
      catch (Exception ex)
      {
        MessageBox.Show("Feil oppstod: " + ex.GetRootMessage(), "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
 
      }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      // With no subscriber a click does nothing.
      CancelRequested?.Invoke(this, EventArgs.Empty);
    }
    private void btnCancel_Click_ProgressFinished(object sender, EventArgs e)
    {
      this.Close();
    }

    public void AttachFlowControl(IFlowControl flowControl)
    {
      _flowControl = flowControl;
    }

    /// <summary>
    /// Lets the hosting page close this form through the interface.
    /// </summary>
    void IPageContent.Close()
    {
      this.Close();
    }
  } // end class frmUploadProgress
}
