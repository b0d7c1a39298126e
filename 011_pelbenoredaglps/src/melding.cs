/*
 * Shows a window that lists submitted messages and their receipts, or feedback fetched from
 * AltInn, with the mode fixed by the LISTTYPE passed to the constructor. In RECEIPTS mode the
 * correspondence list for the current year is loaded into dbt, its placeholder tokens are
 * rewritten, and it is bound to fixed grid columns. Edits to status and replacement are marked
 * with cell Tags and m_bHasChanges, and SaveChanges writes them when the form closes or before a
 * fetch. The row button either shows stored feedback or fetches the receipt and correspondence
 * from AltInn, stores them, shows them and lets UpdateStatus derive new statuses. Zipped payloads
 * are read by DecompressStream, which takes only the first entry.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using pelbenor.edag.data;
using System.Data.OleDb;
using Ionic.Zip;
using System.Xml.Xsl;
using System.Xml;
using System.Xml.XPath;
using AltInnLibrary;

using pelbenor.edag.tbm;
using pelbenor.edag.retur;

using System.Xml.Serialization;

namespace pelbenor.edag.lps
{
    /// <summary>
    /// Viser innsendte eller innkomne meldinger
    /// </summary>
    public partial class melding : Form
    {
        /// <summary>
        /// Hold status from read edag response
        /// </summary>
        private class hold_status
        {
            /// <summary>
            /// Status held in the log before the feedback is applied; the numbers match the status
            /// choices built in SetupView.
            /// </summary>
            public int oldStatus;
            /// <summary>
            /// Status to write: 1 sent ok, 2 deviation, 4 replaced or 5 rejected, as chosen in
            /// UpdateStatus.
            /// </summary>
            public int newStatus;
            public string meldingsID;
            /// <summary>
            /// Log row id filled by GetMeldingsStatus through ref; -1 means the message was not
            /// found, and such entries are never queued.
            /// </summary>
            public int ID;
        }

        /// <summary>
        /// Type of list shown
        /// </summary>
        LISTTYPE m_ltp;

        /// <summary>
        /// Reference to the AltInn web service
        /// </summary>
        public AltInn v3 { get; set; }

        /// <summary>
        /// Table the grid is bound to in RECEIPTS mode, keyed on "id" so UpdateStatus can call
        /// Rows.Find; it stays null in ALTINN mode because only RECEIPTS loads it.
        /// </summary>
        public System.Data.DataTable dbt { get; set; }

        /// <summary>
        /// Indicates that the user has made changes in the grid.
        /// </summary>
        bool m_bHasChanges;

        

        /// <summary>
        /// Name of the layout file
        /// </summary>
        private const string c_layname = "a-ordning";

        /// <summary>
        /// Shared by every load, save and status lookup in this form.
        /// </summary>
        private MessageLog m_log = new MessageLog();

        /// <summary>
        /// Creates a new message view
        /// </summary>
        /// <param name="lt"></param>
        public melding(LISTTYPE lt)
        {
            // Created uninitialised; FetchFromAltInn calls Init on first use, and ShowMessage uses
            // it as it is.
            v3 = new AltInn();
            InitializeComponent();
            comHelper.SetIcon(this.Handle, "Pelbenor");
            m_bHasChanges = false;
            m_ltp = lt;

            //get data based on the list operation

            SetupView();
            UpdateGridData();
        }

        protected void SetupView()
        {
            try
            {
                // Only the receipts view gets explicit columns; the ALTINN view keeps whatever the
                // grid generates on its own.
                if (m_ltp == LISTTYPE.RECEIPTS)
                {
                    dgw.AutoGenerateColumns = false;

                    //status
                    DataGridViewComboBoxColumn cbc = new DataGridViewComboBoxColumn();
                    cbc.HeaderText = "Status";
                    cbc.Name = "Status";
                    // Value-to-text map for the status combo; the keys 0 to 5 are the status
                    // numbers stored in the log and used by UpdateStatus.
                    Dictionary<int, string> dc = new Dictionary<int, string>();
                    dc.Add(0, "Ukjent (ok)");
                    dc.Add(1, "Sendt ok");
                    dc.Add(2, "Sendt m/avvik (retningslinje)");
                    dc.Add(3, "Sendt m/avvik (øyeblikkelig)");
                    dc.Add(4, "Erstattet");
                    dc.Add(5, "Avvist");
                    cbc.DataSource = new BindingSource(dc, null);
                    // The combo value must be int so the bound integer status matches the
                    // dictionary keys; a mismatched type would show empty cells.
                    cbc.ValueType = typeof(int);
                    cbc.DisplayMember = "Value";
                    cbc.ValueMember = "Key";
                    cbc.DataPropertyName = "Status";
                    cbc.ReadOnly = false;
                    cbc.SortMode = DataGridViewColumnSortMode.NotSortable;

                    // Most visible columns are NotSortable, so grid row index and dbt row index
                    // stay aligned, which CellContentClicked relies on.
                    dgw.Columns.AddRange(
                        new DataGridViewColumn[] {new DataGridViewTextBoxColumn(){HeaderText="MeldingsID",Name="MeldingsID", DataPropertyName="Meldingsid", ReadOnly=true, SortMode=DataGridViewColumnSortMode.NotSortable},
                        new DataGridViewTextBoxColumn(){HeaderText="Type",Name="type", DataPropertyName="type",ReadOnly=true, SortMode=DataGridViewColumnSortMode.NotSortable},
                        new DataGridViewTextBoxColumn(){HeaderText="Kvitteringsid",Name="receiptid",Visible=false,DataPropertyName="receiptID", ReadOnly=true},
                        new DataGridViewTextBoxColumn(){HeaderText="ID",Name="ID",Visible=false,DataPropertyName="ID", ReadOnly=true, SortMode=DataGridViewColumnSortMode.NotSortable},
                        new DataGridViewTextBoxColumn(){HeaderText="Dato",Name="Dato", DataPropertyName="Dato", ReadOnly=true, SortMode=DataGridViewColumnSortMode.NotSortable}, 
                        new DataGridViewTextBoxColumn(){HeaderText="Periode",Name="Periode", DataPropertyName="Periode", ReadOnly=true, SortMode=DataGridViewColumnSortMode.NotSortable},
                        new DataGridViewTextBoxColumn(){HeaderText="År", Name="Aar", DataPropertyName="Aar", ReadOnly=true, SortMode=DataGridViewColumnSortMode.NotSortable},
                        new DataGridViewTextBoxColumn(){HeaderText="Erstattet av", Name="replaced", DataPropertyName="replaced", ReadOnly=false, FillWeight=50, SortMode=DataGridViewColumnSortMode.NotSortable},
                        new DataGridViewTextBoxColumn(){HeaderText="Erstatt ID",Name="replacedby_id", DataPropertyName="replacedby_id", Visible=false,ReadOnly=true},
                        new DataGridViewTextBoxColumn(){HeaderText="Bruker",Name="username", DataPropertyName="username", Visible=true, ReadOnly=true, SortMode=DataGridViewColumnSortMode.NotSortable},
                        (DataGridViewComboBoxColumn)cbc, 
                        new DataGridViewButtonColumn(){HeaderText="",Name="Action",UseColumnTextForButtonValue = false,DataPropertyName="Action", ReadOnly=true, SortMode=DataGridViewColumnSortMode.NotSortable}
                        });
                }
                dgw.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                dgw.AutoResizeColumns();
            }
            catch (Exception e1)
            {
                //column with same name exist. Supress!
            }

            // Rows come only from the loaded list; the grid is for viewing and for editing status
            // and replacement.
            dgw.AllowUserToAddRows = false;
            dgw.AllowUserToDeleteRows = false;
            dgw.MultiSelect = false;
            dgw.AllowUserToOrderColumns = false;
            // Starts disabled and is turned on by listSelChange only once a row with a receipt is
            // selected.
            mnuSaveToDisk.Enabled = false;

            // In ALTINN mode the main button opens the selected correspondence instead of saving
            // it.
            if (m_ltp == LISTTYPE.ALTINN)
            {
                mnuSaveToDisk.Visible = false;
                mnuShow.Visible = true;
                btnLagre.Text = "Vis";
                stLabel.Text = "";
                Text = "Tilbakemeldinger";
                mnuReadFromFile.Visible = false;
            }
            else if (m_ltp == LISTTYPE.RECEIPTS)
            {
                editToolStripMenuItem.Visible = true;

                layhandler.SetControlText(c_layname, stLabel, "st_receipt", "Kun kvitteringer hentet fra AltInn er lagret", 2);
                layhandler.SetControlText(c_layname, mnuSaveChanges, "mnu_save", "Lagre endringer", 2);

                layhandler.SetControlText(c_layname, mnuClose, "mnuLukk", "&Lukk", 2);


                Text = layhandler.GetLayoutString(c_layname, "msg_overview", "A-Meldingsoversikt", 1, 2, "latCtrls"); ;
                layhandler.SetControlText(c_layname, mnuSaveToDisk, "mnuSaveToDisk", "Lagre innsendt melding til disk", 2);
                layhandler.SetControlText(c_layname, btnClose, "mnuLukk", "&Lukk", 2);

                mnuSaveToDisk.Visible = true;
                mnuSaveChanges.Enabled = true;
                mnuShow.Visible = false;
                btnLagre.Visible = false;
                mnuReadFromFile.Visible = true;
            }
            dgw.AutoResizeColumns();
        }

        /// <summary>
        /// Enables saving only when the selected row has a receipt id above zero, since only sent
        /// messages have stored attachments.
        /// </summary>
        private void listSelChange(object sender, EventArgs e)
        {
            if (m_ltp == LISTTYPE.RECEIPTS)
            {
                if (dgw.SelectedRows.Count == 0)
                {
                    mnuSaveToDisk.Enabled = false;
                    btnLagre.Enabled = false;
                    return;
                }
                if (dgw.SelectedRows[0].Cells["receiptID"].Value.GetSafeInt() > 0)
                {
                    mnuSaveToDisk.Enabled = true;
                    btnLagre.Enabled = true;
                }
                else
                {
                    mnuSaveToDisk.Enabled = false;
                    btnLagre.Enabled = false;
                }
            }
        }

        private void mnuSaveToDisk_Click(object sender, EventArgs e)
        {
            if (m_ltp == LISTTYPE.RECEIPTS)
            {
                SaveMessage();
            }
        }

        private void lukkToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EndForm();
        }

        /// <summary>
        /// The same button saves in RECEIPTS mode and shows in ALTINN mode; SetupView sets its
        /// label.
        /// </summary>
        private void btnLagre_Click(object sender, EventArgs e)
        {
            if (m_ltp == LISTTYPE.RECEIPTS)
            {
                SaveMessage();
            }
            else if (m_ltp == LISTTYPE.ALTINN)
            {
                ShowMessage();
            }
        }

        /// <summary>
        /// Lagrer den valgte meldingen til disk
        /// </summary>
        private void SaveMessage()
        {
            // Checks the selection and receipt id again, because the menu item may be clicked
            // regardless of listSelChange.
            if (dgw.SelectedRows.Count == 0)
                return; //no row is selected!
            if (dgw.SelectedRows[0].Cells["receiptid"].Value.GetSafeInt() <= 0)
            {
                MessageBox.Show("Bare sendte meldinger lagres", "Ingen melding", MessageBoxButtons.OK);
                return;
            }
  
            try
            {
                FileData fd = new FileData();
                
                // The attachment bytes and name are both looked up by the row's receipt id.
                byte[] bts = fd.GetAttachementData(dgw.SelectedRows[0].Cells["receiptid"].Value.GetSafeInt());
                string fln = fd.GetAttachmentFileName(dgw.SelectedRows[0].Cells["receiptid"].Value.GetSafeInt());
                string content;
                string filename;
                // A missing name or a .zip ending (matched ignoring case) is treated as a zip
                // archive; anything else is decoded as UTF-8 text and keeps its stored name.
                if (string.IsNullOrEmpty(fln) || fln.ToLower().EndsWith(".zip"))
                {
                    content = DecompressStream(bts, out filename);
                }
                else
                {
                    content = System.Text.Encoding.UTF8.GetString(bts);
                    filename = fln;
                }

                // DecompressStream returns an empty string on failure, so a broken archive also
                // ends here.
                if (content == null || content.Length == 0)
                {
                    MessageBox.Show("Fant ikke melding", "Ingen melding", MessageBoxButtons.OK);
                    return;
                }
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.FileName = filename;
                if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // File.Create overwrites an existing file; the dialog asks the user before
                    // that.
                    using (FileStream fs = File.Create(saveFileDialog1.FileName))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.Write(content);
                            sw.Flush();
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show("Feil ved henting av melding" + Environment.NewLine + e1.Message, "Ingen melding", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Unzips the first entry of an in-memory zip and returns its text, with that entry's name
        /// in filename. Any error yields an empty string, and filename stays empty unless an entry
        /// was reached. Example: an archive holding a.xml and b.xml returns the text of a.xml and
        /// sets filename to "a.xml".
        /// </summary>
        public static String DecompressStream(byte[] bts, out string filename)
        {

            MemoryStream ms = new MemoryStream();

            filename = "";

            String xmls = "";

            try
            {
                System.IO.MemoryStream s = new System.IO.MemoryStream(bts);
                using (ZipFile zf = ZipFile.Read(s))
                {
                    // Only the first entry is read; the break skips the rest.
                    foreach (ZipEntry e in zf)
                    {
                        filename = e.FileName;
                        e.Extract(ms);
                        break;
                    }
                }
                // The stream must be rewound after Extract, or ReadToEnd would start at the end
                // and return nothing.
                ms.Seek(0, SeekOrigin.Begin);

                // StreamReader decodes as UTF-8 unless a byte order mark says otherwise.
                StreamReader sr = new StreamReader(ms);
                ms.Position = 0;
                xmls = sr.ReadToEnd();
            }
            catch
            {
            }


            return xmls;
           }

        /// <summary>
        /// Gets content from selected correspondence and opens in a default program
        /// </summary>
        private void ShowMessage()
        {
            // Opens the selected correspondence by writing its text to the temp folder and
            // starting the program associated with the file type.
            if (v3 == null)
                return;
            if (dgw.SelectedRows.Count == 0)
                return; //no row is selected!
            if (dgw.SelectedRows[0].Cells["ElementID"].Value.GetSafeInt() > 0)
            {
                
                int filetype;
                string filename;
                // The row's ElementID selects the correspondence; filetype is returned but not
                // used here.
                byte[] bts = v3.GetCorrespondence_net(dgw.SelectedRows[0].Cells["ElementID"].Value.GetSafeInt(), out filetype, out filename, 0);
                if (bts == null)
                {
                    MessageBox.Show("Message not found"); 
                    return;
                }
                string content;
                // After unzipping, filename becomes the name of the inner entry, so the temp file
                // gets that entry's extension.
                if (filename.Contains(".zip"))
                {
                    content = DecompressStream(bts,out filename);
                }
                else
                {
                    content = System.Text.Encoding.UTF8.GetString(bts);
                }
                // GetFileName drops any directory part so the file is always written straight into
                // the temp folder.
                if (filename != null)
                    filename = System.IO.Path.GetFileName(filename);
                if (filename == null || filename.Length == 0)
                    filename = System.IO.Path.GetTempFileName();
                string tf = System.IO.Path.GetTempPath();
                tf = System.IO.Path.Combine(tf, System.IO.Path.GetFileName(filename));
                using (StreamWriter sw = new StreamWriter(tf))
                {
                    sw.Write(content);
                }

                // Process.Start on a file path opens it with its associated default program.
                Process m = System.Diagnostics.Process.Start(tf);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            EndForm();
        }



        /// <summary>
        /// Replaces the status cell of rows without a receipt with a single "unknown" choice
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBindComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Rows without a receipt get their own one-choice combo so they can only show
            // "unknown"; rows with a receipt keep the column's full list.
            try
            {
                for (int r = 0; r < dgw.Rows.Count; r++)
                {
                    // The status is forced to 0 first, because a value outside the new cell's only
                    // key would be rejected by the combo cell.
                    if (dgw["receiptid", r].Value.GetSafeInt() == 0)
                    {
                        //not a receipt
                        if (dgw["status", r].Value.GetSafeInt() != 0)
                            dgw["status", r].Value = 0;//no status attached yet
                        // A fresh cell is built per row, since a data source set on one cell does
                        // not affect the others.
                        DataGridViewComboBoxCell cb = new DataGridViewComboBoxCell();
                        Dictionary<int, string> d = new Dictionary<int, string>();
                        d.Add(0, "Ukjent, uten kvittering");
                        cb.DataSource = new BindingSource(d, null);
                        cb.DisplayMember = "Value";
                        cb.ValueMember = "Key";
                        cb.ValueType = typeof(int);
                        cb.Value = 0;
                        dgw["status", r] = cb;

                    }
                }
            }
            catch (Exception e1)
            {
                //Binding might not complete depending on the fields bound
            }
        }

        private void mnuShow_Click(object sender, EventArgs e)
        {
            ShowMessage();
        }

        /// <summary>
        /// Let's the user open the file downloaded from AltInn
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CellContentClicked(object sender, DataGridViewCellEventArgs e)
        {
            // The button column opens feedback; clicks on the header row (index -1) are ignored.
            if (m_ltp == LISTTYPE.RECEIPTS && dgw.Columns[e.ColumnIndex].CellType == typeof(DataGridViewButtonCell) &&
                e.RowIndex != -1)
            {
                // "---" is the text AdjustDataSet gives rows with no download or show action.
                if (dgw[e.ColumnIndex, e.RowIndex].Value.Equals("---"))
                    return; //specifies no action
                // Unsaved grid edits are offered for saving first, because FetchFromAltInn reloads
                // dbt and the grid, which would drop them.
                CheckAndSaveChanges();

                if (dbt != null)
                {
                    // The grid row index is used directly on dbt.Rows; it only matches while the
                    // grid stays unsorted.
                    if (m_log.HasFeedbackMessage(dbt.Rows[e.RowIndex]["receiptID"].GetSafeInt()))
                    {
                        FileData fd = new FileData();
                        byte[] bts = fd.GetFeedbackData((int)dbt.Rows[e.RowIndex]["receiptID"]);
                        this.UseWaitCursor = false;
                        // The fixed ".zip" name makes ShowFile unzip the stored bytes and apply
                        // the statuses found.
                        ShowFile(bts,"Tilbakemelding.zip");
                        
                        return;
                    }
                    else
                    {
                            FetchFromAltInn(e.RowIndex);
                        return;
                    }
                }
            }
            else if (m_ltp == LISTTYPE.RECEIPTS && dgw.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn && e.RowIndex!= -1)
            {
                // A click on a status cell starts editing and drops the list open at once, so one
                // click shows the choices.
                try
                {
                    dgw.BeginEdit(true);
                    ((ComboBox)dgw.EditingControl).DroppedDown = true;
                }
                catch (Exception e1)
                {
                }
            }
        }

        /// <summary>
        /// Every close path goes through here so pending edits are offered for saving first.
        /// </summary>
        private void EndForm()
        {
            CheckAndSaveChanges();
            Close();
        }

        /// <summary>
        /// Creates a message box and notifies the user of saving changes
        /// </summary>
        private void CheckAndSaveChanges()
        {
            // Asks only when a cell was edited since the last save; declining leaves the edits
            // unsaved, and the form still closes.
            if (HasGridChanges())
            {
                string str = layhandler.GetLayoutString(c_layname, "save_msg_list_changes", "Du har gjort endringer i listen. Disse endringene vil ikke påvirke det du har sendt til AltInn! Du bør derfor ikke endre disse uten at du er sikker. Vil du lagre endringene?", 1, 2, "latCtrls");
                string str2 = layhandler.GetLayoutString(c_layname, "save_msg_list_capt", "Du har gjort endringer i listen. Disse endringene vil ikke påvirke det du har sendt til AltInn! Du bør derfor ikke endre disse uten at du er sikker. Vil du lagre endringene?", 1, 2, "latCtrls");
                if (MessageBox.Show(str, "Lagre?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                    SaveChanges(null, null);
            }
        }

        /// <summary>
        /// Manually update the datasource if needed
        /// </summary>
        private void UpdateGridData()
        {
            if (m_ltp == LISTTYPE.RECEIPTS)
            {
                // Loads all correspondence for the current context year; each call replaces the
                // table, so unsaved grid edits are lost.
                dbt = m_log.GetCorrespondenceList(Pelbenor.BizFactory.PelbenorContextSingleton.Get().Year);
                // The key on "id" is what lets UpdateStatus find rows with Rows.Find.
                dbt.PrimaryKey = new DataColumn[] { dbt.Columns["id"] };
                // Placeholder tokens are rewritten before binding so the grid shows display text
                // from the first paint.
                AdjustDataSet();
                dgw.DataSource = dbt;
                dgw.Refresh();
            }
        }

        /// <summary>
        /// Determines if the status has be changed from the last load
        /// </summary>
        /// <returns></returns>
        private bool HasGridChanges()
        {
            return m_bHasChanges;
        }

        /// <summary>
        /// Save changes in status and replacement. Does not belong to xml-string!
        /// </summary>
        private void SaveChanges(object sender, EventArgs e)
        {
            string error_msg = "";
            foreach (DataGridViewRow rw in dgw.Rows)
            {

                //check if the field has changed!
                if (rw.Cells["status"].Tag != null)
                {
                    // The third argument is true here but false in UpdateStatus.
                    m_log.UpdateCorrespondenceStatus(rw.Cells["id"].Value.GetSafeInt(), rw.Cells["status"].Value.GetSafeInt(), true);

                    // Clearing the Tag stops a later save from writing the same change again.
                    rw.Cells["status"].Tag = null;//we don't need this anymore!

                }

                //check replacement
                if (rw.Cells["replaced"].Tag != null)
                {
                    //Replacement change!

                    if (rw.Cells["replaced"].Value.ts().Equals(""))
                    {
                        //we need to remove!
                        m_log.RemoveReplacementMessage(rw.Cells["id"].Value.GetSafeInt());
                        // An emptied "Erstattet av" cell removes the replacement link from the log
                        // and clears the hidden id cell.
                        rw.Cells["replacedby_id"].Value = DBNull.Value;
                    }
                    else
                    {
                        // The text typed by the user is a message id; it is turned into the log
                        // row id, and a result above zero means it was found.
                        int replID = m_log.MessageID(rw.Cells["replaced"].Value.ts());
                        if (replID > 0)
                        {
                            m_log.ReplaceMessage(rw.Cells["id"].Value.GetSafeInt(), replID);
                            rw.Cells["replacedby_id"].Value = replID;
                        }
                        else
                        {
                            // Errors are joined with new lines; the first one is added without a
                            // leading break.
                            if (error_msg.Length > 1) error_msg += Environment.NewLine;
                            error_msg += "Kunne ikke finne meldingsid " + rw.Cells["replaced"].Value.ts() + "!";
                        }
                    }
                    // The Tag is cleared even when the lookup failed, so the same bad entry is not
                    // reported again unless it is edited again.
                    rw.Cells["replaced"].Tag = null;

                }


            }
            if (error_msg.Length > 1)
            {
                MessageBox.Show(error_msg);
            }
            // Reset even when some replacements failed; those are only reported, not kept as
            // pending.
            m_bHasChanges = false;
        }

        /// <summary>
        /// Opens a file and interprets the content in accordance with the selected view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lesInnFraFilToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shows a feedback file picked from disk without changing any status, since
            // bStatusUpdate is passed as false.
            OpenFileDialog fd = new OpenFileDialog();
            fd.Filter = "XML-file (*.xml)|*.xml|Zip-file (*.zip)|*.zip|All Files (*.*)|*.*";
            if (fd.ShowDialog() == DialogResult.OK)
            {
                string content;
                byte[] bts;
                try
                {
                    using (FileStream sw = new FileStream(fd.FileName, FileMode.Open))
                    {
                        bts = new byte[sw.Length];
                        // The full path is passed as the name so ShowFile can tell from its ".zip"
                        // ending whether to unzip.
                        content = fd.FileName;
                        sw.Read(bts, 0, (int)sw.Length);

                    }
                    if (bts != null)
                        ShowFile(bts, content, false);
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message, "Error");
                }
            }
        }

        /// <summary>
        /// Shows the content of a feedback file
        /// </summary>
        /// <param name="fname"></param>
        private void ShowFile(byte[] str,string fname, bool bStatusUpdate = true)
        {

            string filename;
            string content;

            // The suffix test is case sensitive, so "X.ZIP" would be decoded as plain text.
            if (fname.EndsWith(".zip"))
            {
                content = DecompressStream(str,out filename);
            }
            else
            {
                content = System.Text.Encoding.UTF8.GetString(str);
                filename = fname;
            }

            //check status
            if (bStatusUpdate)
                UpdateStatus(content);

            try
            {
                // The viewer is built from the feedback text; any error it throws is ignored and
                // nothing is shown.
                new tbm_viewer(content);
            }
            catch (Exception e1)
            {

            }
        }

        /// <summary>
        /// Turns feedback XML into output.html in the temp path by running the stylesheet at a
        /// fixed install path.
        /// </summary>
        private void TransFormFile(String res)
        {
            XslCompiledTransform myXslTrans = new XslCompiledTransform();
            XsltSettings settings = new XsltSettings();
            // Script blocks and document() calls in the stylesheet are allowed to run.
            settings.EnableScript = true;
            settings.EnableDocumentFunction = true;

            myXslTrans.Load(@"C:\Program Files (x86)\AlriDor\Com\edag_tilbakemelding.xsl", settings, null);
            XPathDocument doc = new XPathDocument(XmlReader.Create(new StringReader(res)));
            using (XmlTextWriter writer =
                new XmlTextWriter(LogWriter.GetTempFilePath(@"output.html"), System.Text.Encoding.UTF8))
            {
                // The writer is UTF-8 and is closed explicitly as well as by the using block.
                myXslTrans.Transform(doc, writer);
                writer.Close();
            }

        }

        /// <summary>
        /// Download from AltInn and show the received file
        /// </summary>
        /// <param name="selectedrow"></param>
        private void FetchFromAltInn(int selectedrow)
        {
            if (selectedrow < 0)
                return;

            //try to fetch from altinn
            if (!v3.Inited)
            {
                // Init runs only once per form; when it fails the user is told to check the AltInn
                // settings and nothing is fetched.
                if (!v3.Init())
                {
                    string msg = layhandler.GetLayoutString(c_layname, "AltInn_settingsFailed", "Kunne ikke hente innstillinger for AltInn. Sjekk at innstillingene for AltInn er satt", 1, 2, "latCtrls");
                    string caption = layhandler.GetLayoutString(c_layname, "AltInn_settingsFailed", "Altinn feil", 1, 3, "latCtrls");
                    System.Windows.MessageBox.Show(msg, caption, 
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }
            }
            int corrID = 0;
            // The receipt id is read from dbt before UpdateGridData replaces the table further
            // down.
            AltInnReceipt.ReceiptExternal rce = v3.GetReceipt_net((int)dbt.Rows[selectedrow]["receiptID"]);
            string receivedReference = "";
            if (rce != null)
            {
                // Reference type names are compared in lower case. "receiversreference" gives the
                // correspondence id and "archivereference" the archive reference saved with the
                // feedback; other types are skipped.
                foreach (AltInnReceipt.Reference refv in rce.References)
                {
                    if (refv.ReferenceTypeName.ToString().ToLower().Equals("receiversreference"))
                    {
                        if (!string.IsNullOrEmpty(refv.ReferenceValue))
                        {
                            corrID = refv.ReferenceValue.GetSafeInt();
                        }
                    }
                    else if (refv.ReferenceTypeName.ToString().ToLower().Equals("archivereference") && !string.IsNullOrEmpty(refv.ReferenceValue))
                    {
                        receivedReference = refv.ReferenceValue;
                    }
                }
            }

            // Without a correspondence id there is nothing to fetch. A missing receipt and a
            // receipt without the reference get different messages.
            if (corrID == 0)
            {
                if (rce == null) //no receipt, so no reference to look for, probably lost.
                {
                    MessageBox.Show(layhandler.GetLayoutString(c_layname, "altinn_no_receipt", "Altinn ga ingen referanse på denne innsendingen", 1, 2, "latCtrls"));
                    return;
                }
                MessageBox.Show(layhandler.GetLayoutString(c_layname, "altinn_not_finished", "Innsendingen er ikke ferdig behandlet hos AltInn", 1, 2, "latCtrls"));
                return;
            }
            int filetype;
            string filename;
            // The correspondence is fetched by the id from the receiver's reference, not by the
            // receipt id.
            byte[] bts = v3.GetCorrespondence_net(corrID, out filetype, out filename,0);
            if (bts == null)
            {
                this.UseWaitCursor = false;
                return;
            }

            FileData fd = new FileData();
            // Stored under the receipt id together with the archive reference, before the list is
            // reloaded.
            fd.SaveFeedbackData((int)dbt.Rows[selectedrow]["receiptID"],receivedReference, bts);
            UpdateGridData();
            this.UseWaitCursor = false;
            // ShowFile gets the name from AltInn, so its ".zip" ending decides whether it unzips,
            // and the status update is on by default.
            ShowFile(bts,filename);

        }

        /// <summary>
        /// Reads feedback XML and collects status changes for each delivery by its message id. A
        /// rejection sets 5 unless already 5, an update sets 1 only when the old status is 0 or 1,
        /// an update with deviation sets 2 when the old status is below 2, and a replaced message
        /// id gets 4 unless already 4. Example: status 3 with an update stays 3; status 0 with an
        /// update with deviation becomes 2.
        /// </summary>
        private void UpdateStatus(string content,bool bAsk = false)
        {
            //collect the status changes found in the feedback
            List<hold_status> l_changelist = new List<hold_status>();
            // A parse error ends collection quietly, but changes gathered before the error are
            // still applied below.
            try
            {
                EDAGTilbakemelding_M ed = DeserializationHelper.deSerializeReturn(content);
                if (ed.Mottak != null)
                {
                    foreach (Mottak m in ed.Mottak)
                    {
                        if (m.mottattLeveranse != null)
                        {
                            foreach (MottattLeveranse mel in m.mottattLeveranse)
                            {
                                if (mel.meldingsId != null)
                                {
                                    hold_status hs = new hold_status();
                                    if (mel.mottakstatus == Mottakstatus.Avvist)
                                    {
                                        //status 5 is rejected, select the message and set to rejected
                                        hs.oldStatus = m_log.GetMeldingsStatus(mel.meldingsId, ref hs.ID);
                                        // continue also skips the replacement check for this
                                        // delivery, so an unknown message id leaves its replaced
                                        // message unchanged too.
                                        if (hs.ID == -1)
                                            continue; //somethings very wrong!

                                        if (hs.oldStatus != 5)
                                        {
                                            hs.newStatus = 5;
                                            hs.meldingsID = mel.meldingsId;
                                            l_changelist.Add(hs);
                                        }
                                    }
                                    else if (mel.mottakstatus == Mottakstatus.Oppdatert)
                                    {
                                        //this is received ok!
                                        hs.oldStatus = m_log.GetMeldingsStatus(mel.meldingsId, ref hs.ID);
                                        if (hs.ID == -1)
                                            continue; //somethings very wrong!
                                        // Only 0 or 1 may become 1, so a status that shows a
                                        // deviation, a replacement or a rejection is never lowered
                                        // by a plain update.
                                        if (hs.oldStatus <= 1)
                                        {

                                            hs.newStatus = 1;
                                            hs.meldingsID = mel.meldingsId;
                                            l_changelist.Add(hs);
                                        }
                                    }
                                    else if (mel.mottakstatus == Mottakstatus.OppdatertmedAvvik)
                                    {
                                        //received ok, with deviation
                                        hs.oldStatus = m_log.GetMeldingsStatus(mel.meldingsId, ref hs.ID);
                                        if (hs.ID == -1)
                                            continue; //somethings very wrong!

                                        if (hs.oldStatus < 2)
                                        {
                                            hs.newStatus = 2;
                                            hs.meldingsID = mel.meldingsId;
                                            l_changelist.Add(hs);
                                        }
                                    }
                                    // This check runs for every delivery whatever its status, and
                                    // uses a new holder so the entry queued above is not
                                    // overwritten.
                                    if (mel.erstatterMeldingsId != null)
                                    {
                                        hs = new hold_status();
                                        hs.oldStatus = m_log.GetMeldingsStatus(mel.erstatterMeldingsId, ref hs.ID);
                                        if (hs.ID != -1 && hs.oldStatus != 4)
                                        {
                                            hs.newStatus = 4;
                                            hs.meldingsID = mel.erstatterMeldingsId;
                                            l_changelist.Add(hs);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch
            {
            }

            if (l_changelist != null && l_changelist.Count > 0)
            {
                // bAsk is false by default, so changes are applied without asking unless a caller
                // sets it.
                if (bAsk)
                {
                    if (MessageBox.Show("Det ble funnet nye statuser på innsendinger i tilbakemeldingen, vil du legge de inn på meldingene?", "Oppdatere", 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                        return;
                }
                foreach (hold_status st in l_changelist)
                {
                    // Each change is written to the log and to the matching dbt row found by its
                    // primary key.
                    m_log.UpdateCorrespondenceStatus(st.ID, st.newStatus,false);
                    ((DataRow)(dbt.Rows.Find(st.ID)))["status"] = st.newStatus;
                }
                dgw.Refresh();
            }
        }

        /// <summary>
        /// Change/format text in columns
        /// </summary>
        protected void AdjustDataSet()
        {
            // Rewrites the raw tokens from the log into display text. In "Action", {download} and
            // {show} get button labels and anything else becomes "---", which CellContentClicked
            // treats as no action; "type" maps {R}, {AA} and {N} the same way.
            if (m_ltp == LISTTYPE.RECEIPTS)
            {
                if (dbt.Columns.Contains("Action"))
                {
                    foreach (System.Data.DataRow rw in dbt.Rows)
                    {
                        if (rw["Action"].Equals("{download}"))
                            rw["Action"] = "Last ned";
                        else if (rw["Action"].Equals("{show}"))
                            rw["Action"] = "Vis";
                        else
                            rw["Action"] = "---";
                    }
                }
                if (dbt.Columns.Contains("type"))
                {
                    foreach (System.Data.DataRow rw in dbt.Rows)
                    {
                        if (rw["type"].Equals("{R}"))
                            rw["type"] = "A-melding";
                        else if (rw["type"].Equals("{AA}"))
                            rw["type"] = "Delmelding";
                        else if (rw["type"].Equals("{N}"))
                            rw["type"] = "Nullstiling";
                        else
                            rw["type"] = "---";
                    }
                }

            }
        }

        private void CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
        }
        private void CellEditStart(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Cells marked read-only can't enter edit mode, even when the grid would allow it.
            if (m_ltp == LISTTYPE.RECEIPTS)
            {
                if (dgw[e.ColumnIndex, e.RowIndex].ReadOnly)
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

               
        private void dgw_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            try
            {
                // The combo editing control is reused by the grid, so the handler is removed
                // before it is added, so it is never attached twice.
                ComboBox cb = e.Control as ComboBox;
                if (cb != null)
                {
                    cb.Enter -= ctl_enter;
                    cb.Enter += ctl_enter;
                }

            }
            catch (Exception e1)
            {
            }
        }

        /// <summary>
        /// Opens the drop-down as soon as the combo gets focus.
        /// </summary>
        private void ctl_enter(object sender, EventArgs e)
        {
            try
            {
                ((ComboBox)sender).DroppedDown = true;
            }
            catch (Exception e1)
            {
            }
        }


        /// <summary>
        /// Tags the cell so SaveChanges can find it, and sets the flag that makes
        /// CheckAndSaveChanges ask before closing.
        /// </summary>
        private void dgw_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (m_ltp == LISTTYPE.RECEIPTS)
            {
                if (sender is DataGridView)
                {
                    (sender as DataGridView).Rows[e.RowIndex].Cells[e.ColumnIndex].Tag = true;

                    //update the new status to be saved at close down.
                    m_bHasChanges = true;
                }
            }

        }

        private void dgw_EditControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
        }


        private void dgw_StatusComboSelIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Commits a combo choice right away, so the value change fires at once instead of only
        /// when the cell is left.
        /// </summary>
        private void dgw_CurrentCellDirty(object sender, EventArgs e)
        {
            if (dgw.IsCurrentCellDirty)
            {
                dgw.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
    }
}
