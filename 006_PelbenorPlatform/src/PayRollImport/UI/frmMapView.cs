/*
 * Shows the account-mapping rows from TransImportAccoutMap in a grid and lets the user act on a
 * row through Rediger and Slett buttons drawn into each row. Loading the form runs p_getData,
 * which queries the table into OrgMapData, binds it to the grid and translates the headers. Each
 * button passes its row's grid index into OrgMapData, calls the session's MapAccount or
 * DeleteMapAccount, and then reloads the whole table. Inline cell edits are always cancelled.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using System.Data;
using Pelbenor.BizFactory;

using Telerik.WinControls.Primitives;
using Telerik.WinControls.Themes;
using Telerik.WinControls;

using Pelbenor.Platform.ExtensionsPayRoll;
using Pelbenor.Platform.Models.Statistics;


namespace Pelbenor.Platform.PayRollImport.UI
{
    public partial class frmMapView : System.Windows.Forms.Form
    {
        PlatformSession session;

        /// <summary>
        /// Replaced on each query through the out parameter; the button handlers read its rows by
        /// the grid row index.
        /// </summary>
        System.Data.DataTable OrgMapData = new System.Data.DataTable();

        public frmMapView(PlatformSession _session)
        {

            InitializeComponent();
            session = _session;
            
        }

        private void frmMapView_Load(object sender, EventArgs e)
        {
            p_getData();
        }


        private void p_getData()
        {

            // DoEdit and DoDelete are empty columns whose only purpose is to give CellFormatting
            // two cells per row to hold the buttons.
            string sqlString = "Select ID, OrgAccount,MapAccount,MapAccountName,LastEdit,'' as DoEdit, '' as DoDelete ";
            sqlString += "from c..TransImportAccoutMap";

            // If the query returns false, the grid keeps its previous DataSource.
            if (PelbenorContextSingleton.Get().RunSqlQuery(sqlString, out OrgMapData))
            {
                RadGridViewMap.DataSource = OrgMapData;
            }

            Pelbenor.Platform.PayRollImport.UI.Layouts.PayRollLayouts win = new Pelbenor.Platform.PayRollImport.UI.Layouts.PayRollLayouts();

            foreach (GridViewDataColumn col in this.RadGridViewMap.Columns)
            {             
                // ID keeps its header and the others are translated, which is why CellFormatting
                // accepts both DoEdit and Rediger, and both DoDelete and Slett.
                if (col.HeaderText != "ID")
                {
                    col.HeaderText = win.TranslatePayRollHeader(col.HeaderText);
                }
            }

        }


#region Table events
      

        private void EditData_Click(int row)
        {
            try
            {
                PelbenorAccount2 account = new PelbenorAccount2();

                // int.Parse throws on an empty or non-numeric MapAccount, for example "" from a
                // null value, and the catch below shows the message instead of saving.
                account.AccountNumber = int.Parse(OrgMapData.Rows[row]["MapAccount"].ToString());
                account.AccountName = OrgMapData.Rows[row]["MapAccountName"].ToString();

                session.MapAccount(account, int.Parse(OrgMapData.Rows[row]["ID"].ToString()));
                // The reload runs only after MapAccount returns without throwing, so the grid then
                // shows what was stored.
                p_getData();


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void DeleteData_Click(int row)
        {
            try
            {


                // Only a Yes answer deletes; the ID shown in the question is the same one sent to
                // DeleteMapAccount.
                if (System.Windows.Forms.MessageBox.Show("Ønsker du å slette ID " + OrgMapData.Rows[row]["ID"].ToString() + "?", "Slett rad", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    session.DeleteMapAccount(int.Parse(OrgMapData.Rows[row]["ID"].ToString()));

                    p_getData();
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void RadGridViewMap_CellValueChanged(object sender, GridViewCellEventArgs e)
        {
            
        }

        private void RadGridViewMap_CellFormatting(object sender, CellFormattingEventArgs e)
        {
            if (e.Column.HeaderText == "ID")
            {
                e.Column.Width = 30;
            }
            if (e.Column.HeaderText == "OrgAccount")
            {
                e.Column.Width = 80;
            }
            if (e.Column.HeaderText == "MapAccount")
            {
                e.Column.Width = 80;
            }
            if (e.Column.HeaderText == "MapAccountName")
            {
                e.Column.Width = 300;
            }
            if (e.Column.HeaderText == "LastEdit")
            {
                e.Column.Width = 80;
            }
            // Every cell gets the gray background, whatever its column.
            e.CellElement.BackColor = Color.LightGray;
            // CellFormatting runs repeatedly for the same cell element, so the check for an
            // existing RadButtonElement keeps a second button from being added on each repaint.
            if ((e.Column.HeaderText == "DoEdit" || e.Column.HeaderText == "Rediger") && !e.CellElement.Children.OfType<RadButtonElement>().Any())
            {
                var cell = e.CellElement;
                RadButtonElement btnEdit = new RadButtonElement("Rediger");
                btnEdit.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);

                // The handler reads the cell's current row index when the button is clicked and
                // passes it on as an index into OrgMapData.
                btnEdit.Click += (sender2, e2) =>
                {
                    EditData_Click(cell.RowInfo.Index);
                };


                e.CellElement.Children.Add(btnEdit);
                e.Column.Width = 80;
            }


            if ((e.Column.HeaderText == "DoDelete" || e.Column.HeaderText == "Slett") && !e.CellElement.Children.OfType<RadButtonElement>().Any())
            {
                var cell = e.CellElement;
                RadButtonElement btnEdit = new RadButtonElement("Slett");
                btnEdit.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);

                btnEdit.Click += (sender2, e2) =>
                {
                    // As with Rediger, the row index is read when the button is clicked, not when
                    // the button was created.
                    DeleteData_Click(cell.RowInfo.Index);
                };


                e.CellElement.Children.Add(btnEdit);
                e.Column.Width = 80;
            }
        }

        private void RadGridViewMap_CellBeginEdit(object sender, GridViewCellCancelEventArgs e)
        {
            // Cancelling every edit keeps all cells read-only, so changes go only through the
            // buttons.
            e.Cancel = true;
        }


        #endregion


        /// <summary>
        /// The button is labelled Lukk and only closes the form; each Rediger or Slett click has
        /// already called the session.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
