/*
 * Shows an XML feedback message as a tree with a side panel. The constructor keeps the raw XML and
 * passes it to treeSetup, which fills the tree and gets a help address taken from a remote file
 * list. Selecting a node rebuilds the panel. A root node gets a summary of amounts and references
 * plus an icon legend. Other nodes get rows of label, read-only value and a copy or help button,
 * built by AddInfoLine. The row state (m_top, m_rows, m_colMax) is reset by ClearInfoPanel and
 * must be reset before any row is added. doLayout then moves the cells into aligned columns by the
 * column number stored in each cell's ControlTag.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace pelbenor.edag.tbm
{
	/// <summary>
	/// An overview form.
	/// </summary>
	public partial class frmShow : Form
    {
        /// <summary>
        /// Used as the tooltip's initial delay, in milliseconds, on value text boxes, not as a
        /// width.
        /// </summary>
        const int cDefaultWidth            = 100;
        const int cDefaultVerticalSpacing  = 5;
        const int cDefaultHorizontalSpacing= 10;

        /// <summary>
        /// Row counter written into each cell's ControlTag.row; reset to 0 by ClearInfoPanel.
        /// </summary>
        int       m_rows;
        /// <summary>
        /// Y position for the next info row inside infopan; starts at 15 after ClearInfoPanel and
        /// grows by the tallest cell plus 5 per row.
        /// </summary>
        int       m_top;
        /// <summary>
        /// Column start positions computed by doLayout and read by AddInfoLine; null until
        /// ClearInfoPanel first allocates it.
        /// </summary>
        int[]     m_colMax;

        /// <summary>
        /// Popup showing the full text of a clicked value box; closed on any mouse down on the
        /// form, menu, tree or panel.
        /// </summary>
        textInfo m_textViewer;
        /// <summary>
        /// Late-bound COM object created anew by each VisGammel call.
        /// </summary>
        object   xmlViewer;

        /// <summary>
        /// Raw XML as passed to the constructor; written out unchanged by mnuSave_Click and handed
        /// to the COM viewer.
        /// </summary>
        string content = null;

		/// <summary>
		/// Initializes a new instance of frmShow
		/// </summary>
		/// <param name="rd">The feedback as XML</param>
		public frmShow(string rd)
		{
			content = rd;
			// Must run before InitTree, which needs tw, lblLnk and infopan to exist.
			InitializeComponent();
            InitTree(new StringReader(rd));    
		}

        /// <summary>
        /// Returns treeSetup's success flag; the first root node is only read when setup succeeded,
        /// since the tree may be empty otherwise.
        /// </summary>
        public bool InitTree(StringReader rdr)
        {
            this.UseWaitCursor = true;
            var ts  = new treeSetup(rdr);
            // The help address is resolved before SetupTreeView runs, so the tree builder already
            // has it when the nodes are created.
            ts.helpLink = GetHelpLink();
            bool success =  ts.SetupTreeView(tw) ;
            if (success)
            {
                this.SetupMainInfoPanel(tw.Nodes[0]);
            }
            if (lblLnk.Text.Length >  0)
            {
                // The link spans the whole label text; its LinkData is the string
                // lblLnk_LinkClicked opens.
                lblLnk.Links.Add(0, lblLnk.Text.Length , "https://www.altinn.no/A-ordningen");
            }
            this.UseWaitCursor = false;
            return success;
        }

        /// <summary>
        /// Loads the remote file list and returns the location of the first file element with the
        /// wanted name. Any failure falls back to the fixed address: no network, no match (First
        /// throws) or a missing child element.
        /// </summary>
        private string GetHelpLink()
        {
            try
            {
                var feil = XElement.Load("http://files.vendor.example/publicfiles.xml").Descendants("file").Where(c => c.Element("name").Value.Equals("AMld_Avviksforklaring_felles")).First();
                return feil.Element("location").Value;
            }
            catch
            {
                return "http://help.vendor.example/support/lonn/rapportering/a-ordningen/a-meldingen/forklaring-til-avvikskoder-i-tilbakemelding";
            }
        }

        private void cmdOk_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void mnuVisGammel_Click(object sender, System.EventArgs e)
        {
            VisGammel();
        }

        /// <summary>
        /// Wired to each value TextBox by AddInfoLine; any earlier popup is closed first, even when
        /// no new one opens.
        /// </summary>
        private void OnTextClicked(object sender, EventArgs e)
        {
            TextBox tx = sender as TextBox;
            if (tx != null)
            {
                if (m_textViewer != null) m_textViewer.Close();
                // Short values fit in the box; for example a 27-character text shows no popup, a
                // 28-character one does.
                if (tx.Text.Length < 28) return;

                // The text box's Left and Bottom are relative to infopan, so they are converted to
                // screen coordinates to place the popup just below the box.
                Point loc = this.infopan.PointToScreen(new Point(tx.Left, tx.Bottom));

                m_textViewer = new textInfo("", tx.Text);
                m_textViewer.Left = loc.X;
                m_textViewer.Top  = loc.Y;
                m_textViewer.Show(this);
            }
        }

        private void VisGammel()
        {
            // Created by ProgID at run time; the call fails if that COM class is not registered.
            xmlViewer = comHelper.CreateObject( "uEDAGTilbakemeldingLib.uMelding");
            // Sets the COM property "us" to the current context before the XML is shown.
            comHelper.InvokePut(xmlViewer, "us", Pelbenor.BizFactory.PelbenorContextSingleton.Get().GetV3Context());

            comHelper.InvokeM( xmlViewer, "ShowXMLFromString", content);
        }
 
        private void mnuLukk_Click(object sender, EventArgs e)
        {
            this.Close();

        }

        private void OnNodeClick(object sender, TreeNodeMouseClickEventArgs e)
        {
        }

        /// <summary>
        /// Skriver ut info relatert til noden som er mest anvendt.
        /// I dette tilfellet node = hele tilbakemeldingen
        /// </summary>
        private void SetupMainInfoPanel(TreeNode nd)
        {
            // Builds the root summary: rows from the node's NodeTag, then an icon legend placed
            // below the last row.
            this.UseWaitCursor = true;
            ClearInfoPanel();

            int verticalSpacing = cDefaultVerticalSpacing;  // luft mellom elementene
            int horizontalSpacing = cDefaultHorizontalSpacing;  // luft mellom elementene
            int descWidth = 250;

            if (nd != null)
            {
                var tNode = nd.Tag as NodeTag;
                if (tNode != null)
                {
                    AddInfoLine("Periode:" , tNode.periode, null);
                    AddInfoLine("Forfallsdato:" , tNode.fdato, null);
                    AddInfoLine("Kontonr:" , tNode.kontonr, null);
                    AddInfoLine("KID AGA:", tNode.kid_aga, null);
                    AddInfoLine("KID f.trekk:", tNode.kid_ftrekk, null);
                    AddInfoLine("KID Finansskatt", tNode.kid_finans, null);
                    // The utleggstrekk KID and amount rows appear only when the context year is
                    // 2021 or later.
                    if (Pelbenor.BizFactory.PelbenorContextSingleton.Get().Year >= 2021)
                    {
                        AddInfoLine("KID Utleggstrekk", tNode.kid_utleggstrekk, null);
                    }
                    // The raw amount is passed as tagtext, so the copy button copies the
                    // unformatted value; Finansskatt and Utleggstrekk pass none and copy the
                    // formatted currency string.
                    AddInfoLine("Aga:", this.BeloepString("", tNode.aga)  , null, tNode.aga);
                    AddInfoLine("Forskuddstrekk:", this.BeloepString("",tNode.ftrekk) , null, tNode.ftrekk);
                    AddInfoLine("Finansskatt", this.BeloepString("", tNode.finansskatt), null );
                    if (Pelbenor.BizFactory.PelbenorContextSingleton.Get().Year >= 2021)
                    {
                        AddInfoLine("Utleggstrekk", BeloepString("", tNode.utleggstrekk), null);
                    }
                }
            }

            //
            //  Add illustration of 'image' usage
            //
            int top = m_top + verticalSpacing * 3 ;
            // Legend icons are taken from the tree's ImageList by index (10, 1, 5, 6, 3), so that
            // list must hold at least 11 images.
            var picBx = new PictureBox();
            picBx.Image = this.tw.ImageList.Images[10];
            picBx.Height = picBx.Image.Height;
            picBx.Width = picBx.Image.Width;
            picBx.Left = horizontalSpacing;
            picBx.Top = top;
            this.infopan.Controls.Add(picBx);

            var lbl = new Label();
            lbl.Text = "Erstattet melding"
                                ;
            lbl.Width = descWidth;
            lbl.Left = picBx.Left + picBx.Width + horizontalSpacing;
            lbl.Top = picBx.Top;
            this.infopan.Controls.Add(lbl);

            // Each legend line starts below the previous icon; for a 16-pixel icon the next line
            // is 16 + 5 = 21 pixels lower.
            top = picBx.Top + picBx.Height + verticalSpacing;
            picBx = new PictureBox();
            picBx.Image = this.tw.ImageList.Images[1];
            picBx.Height = picBx.Image.Height;
            picBx.Width = picBx.Image.Width;
            picBx.Left = horizontalSpacing;
            picBx.Top = top;
            this.infopan.Controls.Add(picBx);

            lbl = new Label();
            lbl.Text = "Mottatt melding";
            lbl.Width = descWidth;
            lbl.Left = picBx.Left + picBx.Width + horizontalSpacing;
            lbl.Top = picBx.Top;
            this.infopan.Controls.Add(lbl);

            top += picBx.Height + verticalSpacing;

            
            picBx = new PictureBox();
            picBx.Image = this.tw.ImageList.Images[5];
            picBx.Height = picBx.Image.Height;
            picBx.Width = picBx.Image.Width;
            picBx.Left = horizontalSpacing;
            picBx.Top = top;
            this.infopan.Controls.Add(picBx);

            lbl = new Label();
            lbl.Text = "Avvist melding/Avvisning*";
            lbl.Width = descWidth;
            lbl.Left = picBx.Left + picBx.Width + horizontalSpacing;
            lbl.Top = picBx.Top;
            this.infopan.Controls.Add(lbl);

            top += picBx.Height + verticalSpacing;

            
            picBx = new PictureBox();
            picBx.Image = this.tw.ImageList.Images[6];
            picBx.Height = picBx.Image.Height;
            picBx.Width = picBx.Image.Width;
            picBx.Left = horizontalSpacing;
            picBx.Top = top;
            this.infopan.Controls.Add(picBx);

            lbl = new Label();
            lbl.Text = "Øyeblikkelig avvik*";
            lbl.Width = descWidth;
            lbl.Left = picBx.Left + picBx.Width + horizontalSpacing;
            lbl.Top = picBx.Top;
            this.infopan.Controls.Add(lbl);

            top += picBx.Height + verticalSpacing;


            picBx = new PictureBox();
            picBx.Image = this.tw.ImageList.Images[3];
            picBx.Height = picBx.Image.Height;
            picBx.Width = picBx.Image.Width;
            picBx.Left = horizontalSpacing;
            picBx.Top = top;
            this.infopan.Controls.Add(picBx);

            lbl = new Label();
            lbl.Text = "Retningslinje-avvik ";
            lbl.Width = descWidth;
            lbl.Left = picBx.Left + picBx.Width + horizontalSpacing;
            lbl.Top = picBx.Top;
            this.infopan.Controls.Add(lbl);

            top += picBx.Height + verticalSpacing;

            lbl = new Label();
            lbl.Text = "* Grunnlag må endres og ny melding må sendes." + Environment.NewLine +
                       Environment.NewLine +
                       "Ved retningslinje-avvik, kontroller opplysningene. " + Environment.NewLine +
                       "Dersom de er korrekt trenger du ikke sende ny melding" ;
            // AutoSize is set afterwards, so the label sizes itself to its text and this width
            // does not hold.
            lbl.Width = this.infopan.Width -20;
            lbl.Left = horizontalSpacing;
            lbl.Top = top + verticalSpacing;
            lbl.AutoSize = true;
            this.infopan.Controls.Add(lbl);

            top += picBx.Height + verticalSpacing;

            // Layout runs doLayout, which realigns the value boxes and buttons added above.
            this.PerformLayout();
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// A leaf node gives one row from its own text; a node with children gives one row per
        /// child. Text is split at the first colon into label and value.
        /// </summary>
        private void SetupInfoPanel(TreeNode nd)
        {
            this.UseWaitCursor = true ;
            ClearInfoPanel();
            if (nd == null) return;

            if (nd.Nodes.Count == 0)
            {
                // Split always yields at least one part, so a text without a colon becomes a
                // label-only row.
                var temp = nd.Text.Split(':');
                if (temp.Count() > 2)
                {
                    // Parts after the second are appended to the value without their colons; for
                    // example "Tid: 12:30" gives label "Tid" and value " 1230".
                    for (int i = 2; i < temp.Count(); ++i)
                    {
                        temp[1] += temp[i];
                    }
                }

                if (temp.Count() > 1)
                {
                    // A node's Tag string becomes the link text, so the row gets a help button
                    // instead of a copy button.
                    AddInfoLine(temp[0], temp[1], nd.Tag != null ? nd.Tag.ToString() : null);
                }
                else if ( temp.Count() == 1 )
                {
                    AddInfoLine(temp[0], null, null);
                }
            }
            else
            {
                foreach (TreeNode c in nd.Nodes)
                {
                    try
                    {
                        var temp = c.Text.Split(':');
                        if (temp.Count() > 2)
                        {
                            for (int i = 2; i < temp.Count(); ++i)
                            {
                                temp[1] += temp[i];
                            }
                        }

                        if (temp.Count() > 1)
                        {
                            AddInfoLine(temp[0], temp[1], c.Tag  !=null ? c.Tag.ToString() : null );
                        }
                        else if (temp.Count() == 1)
                        {
                            AddInfoLine(temp[0], null, null);
                        }
                    }
                    catch
                    {} // Just continue. Unknown types are just skipped.
                }
            }

            this.UseWaitCursor = false;
            this.PerformLayout();
        }


        /// <summary>
        /// Removes all panel controls and resets the row state; AddInfoLine needs m_colMax
        /// allocated here.
        /// </summary>
        public void ClearInfoPanel()
        {
            this.infopan.Controls.Clear();
            this.m_colMax = new int[3];
            this.m_top = 15;
            this.m_rows = 0;

        }


        /// <param name="label1">a label on the left hand side</param>
        public void AddInfoLine(string label1, string text1, string linktext , string tagtext = null)
        {
            // Adds one row of up to three cells, each tagged with row and column. The cells are
            // placed provisionally, and doLayout later moves columns 1 and 2.
            this.SuspendLayout();
            ControlTag ct;

            // Setup a useful vertical spacing
            int vSpace = 0;
            // Add the 1st cell
            if (!string.IsNullOrEmpty(label1))
            {
                var lbl = new Label() { Text = label1, AutoSize = true};
                lbl.PerformLayout();
                lbl.Location = new System.Drawing.Point(cDefaultHorizontalSpacing, this.m_top);
                ct = new ControlTag();
                ct.row = m_rows;
                ct.col = 0 ;
                lbl.Tag = ct;
                this.infopan.Controls.Add(lbl);
                // vSpace ends as the tallest cell; with an empty label and value it stays 0 and
                // the row only adds 5 pixels.
                vSpace = lbl.Height > vSpace ? lbl.Height : vSpace;
            }
            // Add the 2nd cell
            if (!string.IsNullOrEmpty(text1))
            {
                var tb = new TextBox() { ReadOnly = true, TextAlign = HorizontalAlignment.Right , Text = text1};
                tb.Width = 175;

                // Provisional position; doLayout moves this box to m_colMax[0] and stretches it.
                tb.Location = new Point(m_colMax[0] + 40, m_top - 1);
                tb.Click += OnTextClicked;
                new ToolTip(){ ReshowDelay = 505, InitialDelay = cDefaultWidth, ShowAlways = true}.SetToolTip(tb, text1);                
                ct = new ControlTag();
                ct.row = m_rows;
                ct.col = 1;
                tb.Tag = ct;
                this.infopan.Controls.Add(tb);
                vSpace = tb.Height > vSpace ? tb.Height : vSpace;


                // Add the 3rd cell 
                // Initially a button - but set size to suit the button 
                var btn = new Button();
                var toolTip = new ToolTip();
                ct = new ControlTag();
                ct.row = m_rows;
                ct.col = 2;
                if (string.IsNullOrEmpty(linktext))
                {
                    toolTip.SetToolTip(btn, "Kopier");
                    if (tagtext == null) ct.tag = text1;
                    else ct.tag = tagtext;
                    btn.Image = pelbenor.edag.tbm.Properties.Resources.copy;
                }
                else
                {
                    toolTip.SetToolTip(btn, "?");    
                    ct.tag = linktext;
                    btn.Image = pelbenor.edag.tbm.Properties.Resources.help_earth;
                }
                btn.Tag = ct;
                btn.Width = 23;
                btn.Height = 23;

                // Overrides the 23-pixel height so the button matches the text box.
                btn.Height = tb.Height;

                btn.Location = new Point(m_colMax[1] + tb.Left, m_top);
                btn.Click += btnClicked;
                this.infopan.Controls.Add(btn);

                
            }


            //  add rundt 
            m_rows ++;
            // For example a 22-pixel text box moves the next row down by 22 + 5 = 27 pixels.
            m_top += vSpace+cDefaultVerticalSpacing;

            this.ResumeLayout();
        }


        private void btnClicked(object sender, EventArgs e)
        {
            Control ctrl = sender as Control;
            if (ctrl != null )
            {
                try
                {
                    ControlTag ct = (ControlTag)ctrl.Tag;
                    if (!string.IsNullOrEmpty(ct.tag))
                    {
                        if (ct.tag.StartsWith("http://"))
                        {
                            System.Diagnostics.Process.Start(ct.tag);
                        }
                        else
                        {
                            Clipboard.SetText(ct.tag);
                        }
                    }
                }
                catch {}
            }
        }

        /// <summary>
        /// Runs on form and menu layout. It returns at once while the panel is empty, which also
        /// covers the Layout events fired during InitializeComponent, before m_colMax exists.
        /// </summary>
        private void doLayout(object sender, LayoutEventArgs e)
        {
            if (this.infopan.Controls.Count < 1) return;

            int[] colmax = new int[3] ;
            // First pass: widest control per column, using only controls whose Tag is a
            // ControlTag; legend icons have no tag and are skipped.
            foreach (Control o_o in this.infopan.Controls)
            {
                try
                {
                    ControlTag o = (ControlTag)o_o.Tag;
                    if ( o == null ) continue ;

                    if (o_o.Width > colmax[o.col]) colmax[o.col] = o_o.Width;
                }
                catch {}
            }

            // column 2 - full width - subsequent column start values 
            m_colMax[0] = colmax[0] + cDefaultHorizontalSpacing;
            // Example: widest label 60 gives value boxes x = 70; AddInfoLine places later buttons
            // at m_colMax[1] plus the box's left.
            m_colMax[1] = colmax[0] + colmax[1] + 20;
            m_colMax[2] = colmax[0] + colmax[1];

            int maxBtnHeight = 0;
            // resize the middle control
            foreach (Control o_o in this.infopan.Controls)
            {
                if (o_o.Tag != null)
                {
                    try
                    {
                        ControlTag ct = (ControlTag)o_o.Tag;
                        // Only column 1 is moved; column 0 keeps x = 10, and buttons are placed in
                        // the next pass.
                        if (ct.col > 0 && ct.col < 2)
                        {
                            o_o.Location = new Point(m_colMax[ct.col - 1], o_o.Location.Y);
                        }
                        if (ct.col == 1)
                        {
                            // Stretches the value box to 30 pixels short of the panel edge; with a
                            // 448-pixel panel and left 70 the width is 348.
                            o_o.Width = o_o.Parent.Width - (o_o.Left + 30);
                            // Holds the right edge of the first value box (70 + 348 = 418 in the
                            // example), which every button then takes as its x.
                            if (maxBtnHeight == 0) maxBtnHeight = o_o.Left + o_o.Width;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            //  [x]  button lokasjon     
            foreach (Control o_o in this.infopan.Controls)
            {
                if (o_o.Tag != null)
                {
                    try
                    {
                        ControlTag ct = (ControlTag)o_o.Tag;
                        if (ct.col == 2)
                        {
                            o_o.Location = new Point(maxBtnHeight, o_o.Location.Y);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }


        }

        private void tw_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode nd = e.Node;
            if (nd != null)
            {
                
                if (nd.Level == 0)
                {
                    this.SetupMainInfoPanel(nd);
                    return;
                }

                if (nd.Tag != null)
                {
                    try
                    {
                        string code = nd.Tag.ToString();
                        if (code.StartsWith("http://"))
                        {
                            Process.Start(code);
                            SetupInfoPanel(nd);
                        }
                    }
                    catch {}
                }
                else
                {
                    SetupInfoPanel(nd);
                }
            }
        }

       
        // Always link back to altinn
        private void lblLnk_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Marks the clicked link as visited, then opens its LinkData if it is a string.
            lblLnk.Links[lblLnk.Links.IndexOf(e.Link)].Visited = true;
            string linkData = e.Link.LinkData as string;
            if (linkData != null)
            {
                Process.Start(linkData);
            }

        }

        // save as xml
        private void mnuSave_Click(object sender, EventArgs e)
        {
            // The chosen file is created or overwritten with the raw XML, written through a
            // StreamWriter, which uses UTF-8 by default.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "Tilbakemelding.xml";
            if( dlg.ShowDialog() == DialogResult.OK )
            {
                using (var str = File.Create(dlg.FileName ) )
                {
                    using (var file = new StreamWriter(str) )
                    {
                        file.Write(this.content);
                        file.Flush();
                    }
                }
            }
        }

        private void btnVisGammel_Click(object sender, EventArgs e)
        {
            VisGammel();
        }

        /// <summary>
        /// Formats an amount as Norwegian currency with two decimals, prefixed by baseVal. A null
        /// amount gives a formatted zero, and text that fails all three parses is returned as
        /// given.
        /// </summary>
        private string BeloepString( string baseVal, string val)
        {
            NumberFormatInfo nfi = CultureInfo.GetCultureInfo("nb-NO").NumberFormat;

            if (val == null)
            {
               return string.Format(nfi, baseVal + "{0:C}", 0d);
             }
            else
            {
                double dblVal;
                // Parsed first with the current culture, then with '.' swapped to ',' and finally
                // ',' to '.'; for example "1234.5" under a comma-decimal culture fails the first
                // try and parses as 1234.5 on the second.
                if (double.TryParse(val, out dblVal))
                {
                    return string.Format(nfi, baseVal + "{0:C}", dblVal);
                }
                if (double.TryParse(val.Replace('.', ','), out dblVal))
                {
                    return string.Format(nfi, baseVal + "{0:C}", dblVal);
                }
                if (double.TryParse(val.Replace(',', '.'), out dblVal))
                {
                   return string.Format(nfi, baseVal + "{0:C}", dblVal);
                }
                return baseVal + val;
            }
        }


        /// <summary>
        /// Attached to the form, menu, tree and panel, so a click on any of them closes the value
        /// popup and clears the reference.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (m_textViewer != null)
            {
                m_textViewer.Close();
                m_textViewer = null;
            }
        }

    }
}
