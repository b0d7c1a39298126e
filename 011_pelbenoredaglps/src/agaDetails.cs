/*
 * A dialog that lists AGA rows in a grid bound to an in-memory DataTable, with a read-only total
 * of the grunnlag column shown beneath it. Callers fill it through AddAgaTrans and can unlock
 * editing of grunnlag through allowEdit. The total is recomputed on load and on every cell value
 * change, which also sets HasChanges. PositionSumRow keeps the total label and box lined up under
 * the grid and the grunnlag column whenever the form or a column is resized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using pelbenor.edag.data;
using pelbenor.edag.lps;


namespace pelbenor.edag.lps
{
    public class agaDetails : Form
    {
        /// <summary>
        /// Backing table for the grid, built in SetupSource and exposed read-only as agaData.
        /// </summary>
        private DataTable m_agaDb;
        private bool bAllowEdit;
        private bool m_bChanged;
        private decimal m_sum;
        private IContainer components = null;
        private Button btnOK;
        private DataGridView dgwAGA;
        private Button cmdPrint;
        private Label sumLbl;
        private TextBox txtSum;
        public DataTable agaData
        {
            get { return m_agaDb; }
        }
        public bool allowEdit
        {
            get { return bAllowEdit; }
            // Stores the flag and applies it to the grid at once, so it can be changed after the
            // form is shown.
            set
            {
                bAllowEdit = value;
                AllowEdit(value);
            }
        }
        public bool HasChanges
        {
            get { return m_bChanged; }
        }
        /// <summary>
        /// InitializeComponent must run before SetupSource, because SetupSource adds columns to the
        /// dgwAGA control it creates.
        /// </summary>
        public agaDetails()
        {
            m_bChanged = false;
            bAllowEdit = false;

            InitializeComponent();
            SetupSource();
            // Set before DataSource is assigned so the grid shows only the columns from
            // SetupSource instead of generating its own from the table.
            dgwAGA.AutoGenerateColumns = false;
            dgwAGA.RowHeadersVisible = false;
            dgwAGA.AllowUserToAddRows = false;
            dgwAGA.AllowUserToDeleteRows = false;
            dgwAGA.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgwAGA.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgwAGA.DataSource = m_agaDb;
            Text = "Detaljer (AGA)";
            // The table is still empty here, so this shows 0 until the Load handler recomputes it.
            this.txtSum.Text = GetSum().ToString("N0");
            comHelper.SetIcon(this.Handle, "Pelbenor");
        }
        #region General
        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion
        #region Methods
        public void AddAgaTrans(string orgno, string sone, AGATYPE type, decimal grunnlag, decimal sats)
        {
            DataRow n = m_agaDb.NewRow();
            n["org"] = orgno;
            n["sone"] = sone;
            n["grunnlag"] = grunnlag;
            // Rates are given as whole percentages and stored as fractions for the "P" column
            // format, e.g. 14.1 becomes 0.141 and displays as about 14.10 %; UTL2 keeps its value
            // as given and On_dgw_Format shows it as a plain number.
            if (type != AGATYPE.UTL2)
                n["sats"] = sats / 100;
            else
                n["sats"] = sats;
            // The hidden int_type column keeps the type so the formatting handler can pick out
            // UTL2 rows.
            n["int_type"] = type;
            // Any AGATYPE value not listed here leaves the type cell unset.
            switch (type)
            {
                case AGATYPE.GRUNNLAG:
                    n["type"] = "Grunnlag";
                    break;
                case AGATYPE.PENSION:
                    n["type"] = "Pensjon";
                    break;
                case AGATYPE.REFUSJ:
                    n["type"] = "Refusjon";
                    break;
                case AGATYPE.UTL1:
                    n["type"] = "UTL1";
                    break;
                case AGATYPE.UTL2:
                    n["type"] = "UTL2";
                    break;
                case AGATYPE.UTR1:
                    n["type"] = "UTR1";
                    break;
            }
            m_agaDb.Rows.Add(n);
            this.dgwAGA.AutoResizeColumns();

        }
        private void SetupSource()
        {
            m_agaDb = new DataTable();
            m_agaDb.Columns.Add("org", typeof(string));
            m_agaDb.Columns.Add("sone", typeof(string));
            m_agaDb.Columns.Add("Type", typeof(string));
            m_agaDb.Columns.Add("sats", typeof(decimal));
            m_agaDb.Columns.Add("Grunnlag", typeof(decimal));
            m_agaDb.Columns.Add("int_type", typeof(int));

            // Grid columns are bound by DataPropertyName; all start read-only and int_type is
            // hidden.
            dgwAGA.Columns.AddRange(new DataGridViewTextBoxColumn()
            {
                HeaderText = "Organisasjonsnummer",
                Name = "org",
                DataPropertyName = "org",
                ReadOnly = true
            },
            new DataGridViewTextBoxColumn()
            {
                HeaderText = "Sone",
                Name = "sone",
                DataPropertyName = "sone",
                ReadOnly = true
            },
            new DataGridViewTextBoxColumn()
            {
                HeaderText = "Type",
                Name = "type",
                DataPropertyName = "type",
                ReadOnly = true
            },
            new DataGridViewTextBoxColumn()
            {
                HeaderText = "Sats",
                Name = "sats",
                DataPropertyName = "sats",
                ReadOnly = true
            },
            new DataGridViewTextBoxColumn()
            {
                HeaderText = "Grunnlag",  
                Name = "grunnlag",
                DataPropertyName = "grunnlag",
                ReadOnly = true
            },
            new DataGridViewTextBoxColumn()
            {
                HeaderText = "int_type",
                Name = "int_type",
                DataPropertyName = "int_type",
                Visible = false,
                ReadOnly = true
            });
            dgwAGA.Columns["grunnlag"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            dgwAGA.Columns["grunnlag"].DefaultCellStyle.Format = "N0";
            dgwAGA.Columns["sats"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            // "P" multiplies by 100 for display, matching the division in AddAgaTrans.
            dgwAGA.Columns["sats"].DefaultCellStyle.Format = "P";
        }
        /// <summary>
        /// Sums the grid's rows rather than the table, stripping spaces before parsing; e.g. "1
        /// 500" adds 1500, and a cell whose text does not parse is skipped.
        /// </summary>
        private decimal GetSum()
        {
            decimal retVal = 0;
            foreach (DataGridViewRow row in dgwAGA.Rows)
            {
                decimal d;
                if (decimal.TryParse(row.Cells["grunnlag"].Value.ToString().Replace(" ", string.Empty), out d))
                    retVal += d;
            }

            return retVal;
        }
        /// <summary>
        /// Only grunnlag actually becomes editable, because the other columns keep the ReadOnly set
        /// in SetupSource.
        /// </summary>
        private void AllowEdit(bool allow)
        {
            dgwAGA.ReadOnly = !allow;
            dgwAGA.Columns["grunnlag"].ReadOnly = !allow;
        }
        #endregion
        #region Events
        
        private void On_dgw_Format(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Acts only on sats cells of data rows; header cells have a row index of -1.
            if (e.RowIndex >= 0 &&
                e.ColumnIndex > 0 &&
                e.ColumnIndex == dgwAGA.Columns["sats"].Index)
            {
                AGATYPE t = (AGATYPE)dgwAGA["int_type", e.RowIndex].Value;
                // Overrides the percent format for UTL2 rows, whose sats value was stored
                // unscaled.
                if (t == AGATYPE.UTL2)
                {
                    e.CellStyle.Format = "N";
                }
            }
        }
        private void cmdPrint_Click(object sender, EventArgs e)
        {
            // Prints the grid as shown, with a title and no page numbers or footer.
            DGVPrinterHelper.DGVPrinter printer = new DGVPrinterHelper.DGVPrinter();
            printer.Title = "AGA detaljer";
            printer.SubTitle = "";
            printer.SubTitleFormatFlags = StringFormatFlags.LineLimit | StringFormatFlags.NoClip;
            printer.PageNumbers = false;
            printer.HeaderCellAlignment = StringAlignment.Near;
            printer.Footer = "";
            printer.PrintDataGridView(this.dgwAGA);
        }
        private void OnChangeValue(object sender, DataGridViewCellEventArgs e)
        {
            // Fires on any cell edit, so HasChanges becomes true even if a value is changed back.
            m_bChanged = true;
            this.txtSum.Text = GetSum().ToString("N0");
        }
        private void agaDetails_Load(object sender, EventArgs e)
        {
            this.sumLbl.Text = "Totalt grunnlag";
            this.sumLbl.TextAlign = ContentAlignment.MiddleLeft;
            this.txtSum.TextAlign = HorizontalAlignment.Right;
            this.txtSum.Text = GetSum().ToString("N0");
            // Widths follow the grunnlag column so the total lines up under it; e.g. a 507-wide
            // grid with a 136-wide column gives the label 371.
            this.txtSum.Width = dgwAGA.Columns["Grunnlag"].Width;
            this.sumLbl.Width = dgwAGA.Width - this.txtSum.Width;
            this.txtSum.ReadOnly = true;
            PositionSumRow();
        }

        private void agaDetails_Resize(object sender, EventArgs e)
        {
            PositionSumRow();
        }
        private void dgw_Resize(object sender, EventArgs e)
        {
        }
        private void col_resize(object sender, DataGridViewColumnEventArgs e)
        {
            PositionSumRow();
        }
        /// <summary>
        /// Places the label and box 2 pixels below the grid, the box starting at the label's right
        /// edge; any exception is caught and ignored, leaving the previous layout.
        /// </summary>
        private void PositionSumRow()
        {
            try
            {
                this.sumLbl.Location = new Point(this.dgwAGA.Left, this.dgwAGA.Bottom + 2);

                this.txtSum.Width = dgwAGA.Columns["Grunnlag"].Width;
                this.sumLbl.Width = dgwAGA.Width - this.txtSum.Width;
                this.txtSum.Location = new Point(this.sumLbl.Right, this.dgwAGA.Bottom + 2);
            }
            catch { }
        }
        #endregion
        #region Designer
        /// <summary>
        /// Releases designer components before the base form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; sumLbl and txtSum have no anchors and are moved only by PositionSumRow,
        /// while grid events feed formatting, the running total and repositioning.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new Button();
            this.dgwAGA = new DataGridView();
            this.cmdPrint = new Button();
            this.sumLbl = new Label();
            this.txtSum = new TextBox();
            ((ISupportInitialize)(this.dgwAGA)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.Location = new Point(411, 199);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(90, 22);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "&Ok";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // dgwAGA
            // 
            this.dgwAGA.AllowUserToResizeRows = false;
            this.dgwAGA.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dgwAGA.BackgroundColor = SystemColors.ButtonFace;
            this.dgwAGA.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgwAGA.Location = new Point(2, 6);
            this.dgwAGA.Name = "dgwAGA";
            this.dgwAGA.ReadOnly = true;
            this.dgwAGA.Size = new Size(507, 158);
            this.dgwAGA.TabIndex = 1;
            this.dgwAGA.CellFormatting += new DataGridViewCellFormattingEventHandler(this.On_dgw_Format);
            this.dgwAGA.CellValueChanged += new DataGridViewCellEventHandler(this.OnChangeValue);
            this.dgwAGA.ColumnWidthChanged += new DataGridViewColumnEventHandler(this.col_resize);
            this.dgwAGA.Resize += new EventHandler(this.dgw_Resize);
            // 
            // cmdPrint
            // 
            this.cmdPrint.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.cmdPrint.Location = new Point(12, 199);
            this.cmdPrint.Name = "cmdPrint";
            this.cmdPrint.Size = new Size(90, 22);
            this.cmdPrint.TabIndex = 2;
            this.cmdPrint.Text = "&Print";
            this.cmdPrint.UseVisualStyleBackColor = true;
            this.cmdPrint.Visible = false;
            this.cmdPrint.Click += new EventHandler(this.cmdPrint_Click);
            // 
            // sumLbl
            // 
            this.sumLbl.Anchor = AnchorStyles.None;
            this.sumLbl.BackColor = SystemColors.Window;
            this.sumLbl.BorderStyle = BorderStyle.FixedSingle;
            this.sumLbl.Location = new Point(2, 166);
            this.sumLbl.Name = "sumLbl";
            this.sumLbl.Size = new Size(365, 20);
            this.sumLbl.TabIndex = 3;
            // 
            // txtSum
            // 
            this.txtSum.Anchor = AnchorStyles.None;
            this.txtSum.BackColor = SystemColors.Window;
            this.txtSum.Location = new Point(373, 166);
            this.txtSum.Name = "txtSum";
            this.txtSum.ReadOnly = true;
            this.txtSum.Size = new Size(136, 20);
            this.txtSum.TabIndex = 4;
            this.txtSum.TextAlign = HorizontalAlignment.Right;
            // 
            // agaDetails
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(513, 233);
            this.Controls.Add(this.txtSum);
            this.Controls.Add(this.sumLbl);
            this.Controls.Add(this.cmdPrint);
            this.Controls.Add(this.dgwAGA);
            this.Controls.Add(this.btnOK);
            this.Name = "agaDetails";
            this.ShowIcon = false;
            this.Text = "agaDetails";
            this.Load += new EventHandler(this.agaDetails_Load);
            this.Resize += new EventHandler(this.agaDetails_Resize);
            ((ISupportInitialize)(this.dgwAGA)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
