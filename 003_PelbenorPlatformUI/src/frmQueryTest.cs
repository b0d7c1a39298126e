/*
 * Runs an OData route-plus-query typed by the user through the platform session, times the call,
 * and shows the reply both as indented JSON and as a filterable grid. Stored queries are loaded
 * into a binding list when the form is first shown, but only if a database context exists. A combo
 * box bound to that list copies the selected query into the editor. Save and delete change the
 * list and then write the whole list back through ODataQuery.SaveQueries. A run starts from the
 * button or from F5 in the query box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telerik.WinControls;
using Telerik.WinControls.Themes;
using Telerik.WinControls.UI;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform.UI
{
    public class frmQueryTest : Form
    {
        /// <summary>
        /// Set once in the constructor and used for every query run.
        /// </summary>
        private PlatformSession _session;
        /// <summary>
        /// Stays null when there is no database connection; Save is disabled in that case, and
        /// Delete finds no ODataQuery to act on.
        /// </summary>
        private BindingList<ODataQuery> _storedQueries;

        private IContainer components;
        private Label label1;
        private RichTextBox txtQuery;
        private Button btnRunQuery;
        private GroupBox groupBox1;
        private ComboBox comboQueries;
        private Label label2;
        private Button btnSave;
        private Button btnDelete;
        private Label lblQueryTime;
        private RadPageView pageView;
        private RadPageViewPage pageJSON;
        private RichTextBox txtResult;
        private RadPageViewPage pageList;
        private RadGridView grid;

        /// <summary>
        /// Runs once before the first instance. The theme object is created before FindTheme looks
        /// it up by name, and the result becomes the default for Telerik controls.
        /// </summary>
        static frmQueryTest()
        {
            new Windows8Theme();
            ThemeRepository.ControlDefault = ThemeRepository.FindTheme("Windows8");
        }

        public frmQueryTest(PlatformSession session)
        {
            // InitializeComponent must run first, because initControls configures the grid it
            // creates.
            this.InitializeComponent();
            this._session = session;
            this.initControls();
        }

        private void initControls()
        {
            grid.AllowAddNewRow = false;
            grid.AllowDeleteRow = true;
            grid.EnableAlternatingRowColor = true;
            grid.TableElement.AlternatingRowColor = ControlPaint.Light(Color.Gray, 50f);
            grid.EnterKeyMode = RadGridViewEnterKeyMode.EnterMovesToNextCell;
            grid.AllowColumnChooser = true;
            grid.AllowColumnHeaderContextMenu = true;
            grid.AllowCellContextMenu = false;
            grid.ShowGroupPanel = true;
            grid.EnableFiltering = true;
            grid.ShowFilteringRow = true;
            grid.AllowEditRow = false;
        }

        private void btnRunQuery_Click(object sender, EventArgs e)
        {
            this.RunQuery();
        }

        /// <summary>
        /// Because the method is async void, nothing reaches the caller, so every failure is
        /// handled here. The stopwatch times only the awaited Get, not the parsing. If the reply is
        /// a JSON object rather than an array, JArray.Parse throws, and the catch replaces the
        /// already formatted text with the error.
        /// </summary>
        private async void RunQuery()
        {
            try
            {
                var sw = new Stopwatch();
                var q = this.txtQuery.Text;
                sw.Start();
                var res = await this._session.Get(q);
                sw.Stop();
                this.txtResult.Text = this.FormatJSON(res);

                var jArray = JArray.Parse(res);
                grid.DataSource = jArray;
                grid.BestFitColumns();

                // For example, "Responstid: 120 ms / 3 element" for a three-item array.
                lblQueryTime.Text = $"Responstid: {sw.ElapsedMilliseconds} ms / {jArray.Count} element";
            }
            catch (Exception exception)
            {
                this.lblQueryTime.Text = "Spørring feilet..";
                this.txtResult.Text = "Error: " + exception.GetAllMessages();
            }
        }

        /// <summary>
        /// Parses and re-serializes the text to indent it. Invalid JSON throws here, and RunQuery
        /// catches it.
        /// </summary>
        private string FormatJSON(string json)
        {
            dynamic parsedJson = JsonConvert.DeserializeObject(json);
            return JsonConvert.SerializeObject(parsedJson, Formatting.Indented);
        }

        private bool HasDBConnection
        {
            get { return PelbenorContextSingleton.Get().GetV3Context() != null; }
        }

        private void frmQueryTest_Shown(object sender, EventArgs e)
        {
            if (!this.HasDBConnection)
            {
                btnSave.Enabled = false;
                // A placeholder string is bound instead of queries. Its selection yields no
                // ODataQuery, so the selection handler's failure is swallowed.
                comboQueries.DataSource = new List<string>() { "(Ingen db forbindelse)" };
                return;
            }

            // A BindingList is used so that later adds and removes appear in the combo box without
            // rebinding.
            this._storedQueries = new BindingList<ODataQuery>(ODataQuery.GetStoredQueries());
            this.comboQueries.DataSource = this._storedQueries;
        }

        private void txtQuery_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                RunQuery();
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            var name = Interaction.InputBox("Navn på spørring", "Angi navn");
            if (string.IsNullOrWhiteSpace(name))
            {
                MessageBox.Show(@"Du må angi navn for at spørring skal bli lagret", @"Ikke lagret", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // A query is added even when the name already exists, so duplicate names are kept; the
            // full list is then persisted.
            this._storedQueries.Add(new ODataQuery(name, this.txtQuery.Text));
            ODataQuery.SaveQueries(this._storedQueries.ToList());
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                var query = this.comboQueries.SelectedItem as ODataQuery;
                if (query == null) return;

                if (MessageBox.Show($@"Ønsker du å slette spørring ""{query.DisplayName}"" ?", @"Bekreft sletting", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // Removes the query from memory first, then rewrites the stored set from the
                    // remaining items.
                    this._storedQueries.Remove(query);
                    ODataQuery.SaveQueries(this._storedQueries.ToList());
                }

            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.GetAllMessages(), @"Feil", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void comboQueries_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var oQuery = this.comboQueries.SelectedItem as ODataQuery;
                // When the selection is not an ODataQuery, oQuery is null, and the empty catch
                // leaves the editor text unchanged.
                this.txtQuery.Text = oQuery.Query;
            }
            catch (Exception)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls with layout suspended until the end. The page view
        /// opens on the list page, and the Shown handler is attached here.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(frmQueryTest));
            this.label1 = new Label();
            this.txtQuery = new RichTextBox();
            this.btnRunQuery = new Button();
            this.groupBox1 = new GroupBox();
            this.comboQueries = new ComboBox();
            this.label2 = new Label();
            this.btnSave = new Button();
            this.btnDelete = new Button();
            this.lblQueryTime = new Label();
            this.pageView = new RadPageView();
            this.pageJSON = new RadPageViewPage();
            this.pageList = new RadPageViewPage();
            this.txtResult = new RichTextBox();
            this.grid = new RadGridView();
            ((ISupportInitialize)(this.pageView)).BeginInit();
            this.pageView.SuspendLayout();
            this.pageJSON.SuspendLayout();
            this.pageList.SuspendLayout();
            ((ISupportInitialize)(this.grid)).BeginInit();
            ((ISupportInitialize)(this.grid.MasterTemplate)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(7, 68);
            this.label1.Name = "label1";
            this.label1.Size = new Size(138, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "OData query (route + query)";
            // 
            // txtQuery
            // 
            this.txtQuery.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtQuery.BorderStyle = BorderStyle.None;
            this.txtQuery.Location = new Point(8, 84);
            this.txtQuery.Name = "txtQuery";
            this.txtQuery.Size = new Size(1125, 52);
            this.txtQuery.TabIndex = 3;
            this.txtQuery.Text = "";
            this.txtQuery.KeyUp += new KeyEventHandler(this.txtQuery_KeyUp);
            // 
            // btnRunQuery
            // 
            this.btnRunQuery.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnRunQuery.Location = new Point(1058, 142);
            this.btnRunQuery.Name = "btnRunQuery";
            this.btnRunQuery.Size = new Size(75, 23);
            this.btnRunQuery.TabIndex = 4;
            this.btnRunQuery.Text = "&Run (F5)";
            this.btnRunQuery.UseVisualStyleBackColor = true;
            this.btnRunQuery.Click += new EventHandler(this.btnRunQuery_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new Point(569, 123);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(8, 8);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // comboQueries
            // 
            this.comboQueries.FormattingEnabled = true;
            this.comboQueries.Location = new Point(8, 27);
            this.comboQueries.Name = "comboQueries";
            this.comboQueries.Size = new Size(354, 21);
            this.comboQueries.TabIndex = 9;
            this.comboQueries.SelectedIndexChanged += new EventHandler(this.comboQueries_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(5, 11);
            this.label2.Name = "label2";
            this.label2.Size = new Size(75, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Stored queries";
            // 
            // btnSave
            // 
            this.btnSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSave.Location = new Point(977, 142);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(75, 23);
            this.btnSave.TabIndex = 11;
            this.btnSave.Text = "&Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnDelete.Location = new Point(896, 142);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new Size(75, 23);
            this.btnDelete.TabIndex = 14;
            this.btnDelete.Text = "&Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // lblQueryTime
            // 
            this.lblQueryTime.AutoSize = true;
            this.lblQueryTime.ForeColor = SystemColors.ActiveCaption;
            this.lblQueryTime.Location = new Point(5, 142);
            this.lblQueryTime.Name = "lblQueryTime";
            this.lblQueryTime.Size = new Size(63, 13);
            this.lblQueryTime.TabIndex = 15;
            this.lblQueryTime.Text = "Responstid:";
            // 
            // pageView
            // 
            this.pageView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pageView.Controls.Add(this.pageJSON);
            this.pageView.Controls.Add(this.pageList);
            this.pageView.Location = new Point(8, 185);
            this.pageView.Name = "pageView";
            this.pageView.SelectedPage = this.pageList;
            this.pageView.Size = new Size(1138, 586);
            this.pageView.TabIndex = 16;
            this.pageView.Text = "radPageView1";
            ((RadPageViewStripElement)(this.pageView.GetChildAt(0))).StripButtons = ~StripViewButtons.None;
            // 
            // pageJSON
            // 
            this.pageJSON.Controls.Add(this.txtResult);
            this.pageJSON.Location = new Point(10, 37);
            this.pageJSON.Name = "pageJSON";
            this.pageJSON.Size = new Size(1117, 538);
            this.pageJSON.Text = "JSON";
            // 
            // pageList
            // 
            this.pageList.Controls.Add(this.grid);
            this.pageList.Location = new Point(10, 37);
            this.pageList.Name = "pageList";
            this.pageList.Size = new Size(1117, 538);
            this.pageList.Text = "Listevisning";
            // 
            // txtResult
            // 
            this.txtResult.BorderStyle = BorderStyle.None;
            this.txtResult.Dock = DockStyle.Fill;
            this.txtResult.Location = new Point(0, 0);
            this.txtResult.Name = "txtResult";
            this.txtResult.Size = new Size(1117, 538);
            this.txtResult.TabIndex = 13;
            this.txtResult.Text = "";
            // 
            // grid
            // 
            this.grid.Dock = DockStyle.Fill;
            this.grid.Location = new Point(0, 0);
            this.grid.Name = "grid";
            this.grid.Size = new Size(1117, 538);
            this.grid.TabIndex = 0;
            this.grid.Text = "grid";
            // 
            // frmQueryTest
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1147, 774);
            this.Controls.Add(this.pageView);
            this.Controls.Add(this.lblQueryTime);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.txtQuery);
            this.Controls.Add(this.comboQueries);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnRunQuery);
            this.Controls.Add(this.label1);
            this.Icon = (Icon)(resources.GetObject("$this.Icon"));
            this.Name = "frmQueryTest";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Test query";
            this.Shown += new EventHandler(this.frmQueryTest_Shown);
            ((ISupportInitialize)(this.pageView)).EndInit();
            this.pageView.ResumeLayout(false);
            this.pageJSON.ResumeLayout(false);
            this.pageList.ResumeLayout(false);
            ((ISupportInitialize)(this.grid.MasterTemplate)).EndInit();
            ((ISupportInitialize)(this.grid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
