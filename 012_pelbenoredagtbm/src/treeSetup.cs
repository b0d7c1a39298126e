/*
 * Turns an XML feedback document into a Windows Forms TreeView with icons, colours and formatted
 * amounts. A constructor parses the XML from a path or a StringReader into the shared root element
 * and records success in inited. SetupTreeView must then be called with the target tree, and it
 * returns false without touching the tree if parsing failed or the root has no content. For each
 * Mottak child it builds a top node and walks payment info, deliveries and periods through Get...
 * helpers, each of which returns a detached subtree. SetNodeColor marks nodes by the worst
 * deviation severity found beneath them, and the helpers fill the shared tagger object, which
 * becomes that Mottak node's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

namespace pelbenor.edag.tbm
{
    /// <summary>
    /// Holds one parsed document and the image list for the tree. The tagger field is rebuilt for
    /// each Mottak node while SetupTreeView runs, so the helpers that write to tagger only make
    /// sense when called from inside that method.
    /// </summary>
    class treeSetup
    {
        /// <summary>
        /// Root element of the loaded document; it stays null until an Init overload succeeds.
        /// Child lookups qualify names with a default namespace, so elements are only found when
        /// they are in that namespace.
        /// </summary>
        XElement elem;
        /// <summary>
        /// Set from the Init result in each constructor. A false value means loading threw, and
        /// SetupTreeView will then refuse to build anything.
        /// </summary>
        bool inited;
        /// <summary>
        /// Per-Mottak accumulator. SetupTreeView replaces it with a fresh NodeTag before visiting
        /// each Mottak, GetBetalingsinfo and GetTrekkTotal write fields into it, and it is finally
        /// stored as that Mottak node's Tag. Later writes overwrite earlier ones, so with two
        /// payment sections only the values of the last one remain.
        /// </summary>
        NodeTag tagger = null;

        /// <summary>
        /// Images are looked up by position. The indices used below (1, 3, 5, 6, 7, 8, 9, 10)
        /// follow the order in which LoadImageList adds them, so a list passed to the
        /// three-argument constructor is read with the same positions.
        /// </summary>
        public ImageList imgList { get; set; }
        public int errorImage { get; set; }
        public int meldingImage { get; set; }
        /// <summary>
        /// Stored in the Tag of every Detaljer node built by GetAvviksNode. When it is non-empty,
        /// those nodes are also underlined and get image 9.
        /// </summary>
        public string helpLink { get; set; }
        /// <summary>
        /// Norwegian (nb-NO) number format that AddBeloep uses for the {0:C} currency pattern, so
        /// the output format does not follow the machine's current culture.
        /// </summary>
        public NumberFormatInfo nfi { get; set; }

        /// <summary>
        /// Loads the document from a file path and builds the default image list. Init swallows
        /// exceptions from loading, so a bad path or malformed XML only shows up later, when
        /// SetupTreeView returns false.
        /// </summary>
        public treeSetup(string xmlFile)
        {
            nfi = CultureInfo.GetCultureInfo("nb-NO").NumberFormat;
            LoadImageList();
            inited = Init(xmlFile);
            
        }

        /// <summary>
        /// Same as the path constructor, but parses XML that is already held in memory, through the
        /// StringReader.
        /// </summary>
        public treeSetup(StringReader xmlFile)
        {
            nfi = CultureInfo.GetCultureInfo("nb-NO").NumberFormat;
            LoadImageList();
            inited = Init(xmlFile);

        }
        /// <summary>
        /// Uses a caller-supplied image list instead of calling LoadImageList. Nodes still refer to
        /// images by the fixed indices listed in LoadImageList.
        /// </summary>
        public treeSetup(string xmlFile, ImageList img )
        {
            nfi = CultureInfo.GetCultureInfo("nb-NO").NumberFormat;
            imgList = img;
            imgList = img;
            inited = Init(xmlFile);
            
        }

        ~treeSetup()
        {
           elem = null;
          
        }

        /// <summary>
        /// Order matters here. Each image's position is the index that SetupTreeView, SetNodeColor,
        /// GetLeveranseInfo and GetAvviksNode assign, so inserting or reordering images shifts
        /// every icon in the tree.
        /// </summary>
        private void LoadImageList()
        {
            imgList = new ImageList();
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.text_tree);      // 0
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.check);         // 1
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.forbidden);   // 2
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.information);    // 3
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.lightbulb_on);   // 4
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.stop);           // 5
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.warning);        // 6
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.document_text);  // 7
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.about);          // 8
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.help_earth);     // 9
            imgList.Images.Add(pelbenor.edag.tbm.Properties.Resources.delete2);        // 10
        }

        /// <summary>
        /// Opens the file and passes the stream to Init(Stream). Any exception, such as a missing
        /// file or a denied read, is caught and reported as false.
        /// </summary>
        private bool Init(string xmlFile)
        {
            try
            {
                using (FileStream fsXmlFile = File.OpenRead(xmlFile))
                    return Init(fsXmlFile);
            }
            catch
            {
            }
            return false;
        }

        private bool Init(StringReader rdr)
        {
            try
            {
                // XElement.Load reads the whole document at once. Malformed XML throws, and the
                // catch below turns that into a false result.
                elem = XElement.Load( rdr );
                return true;
            }
            catch
            {
            }
            return false;
        }

        private bool Init(Stream iostream)
        {
            try
            {
                // The StreamReader picks the encoding from a byte-order mark when one is present.
                // Disposing the reader also closes the passed stream.
                using ( TextReader tr = new StreamReader(iostream) )
                    elem = XElement.Load(tr);

                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Appends one top node per Mottak element to tw and returns true. Existing nodes in tw are
        /// not cleared, so a second call adds a second copy. Returns false when loading failed or
        /// the root has no content; the tree is not touched then.
        /// </summary>
        public bool SetupTreeView(TreeView tw)
        {
            if (!inited)
                return false;

            // IsEmpty is true only when the root has no content at all, for example a self-closing
            // root element.
            if (elem.IsEmpty)
                return false;

            // With an image list set, index 7 (the document icon) becomes the tree's default for
            // every node that does not set its own image.
            if (imgList != null)
            {
                tw.ImageList = imgList;
                tw.ImageKey = "7";
                tw.ImageIndex = 7;
                tw.SelectedImageIndex = tw.ImageIndex;
            }

            // Matches on LocalName, so Mottak elements are found in any namespace. The lookups
            // inside the loop use the root's or the element's default namespace.
            foreach (XElement elemMottak in elem.Elements().Where(e=>e.Name.LocalName.Equals("Mottak")))
            {
                TreeNode tnMottak;

                // The heading carries the message id this feedback refers to. Without that
                // element, the heading ends in '?'.
                if (elemMottak.Element(elem.GetDefaultNamespace() + "tilbakemeldingEtterMottakAvMeldingsId") != null)
                    tnMottak = tw.Nodes.Add("Tilbakemelding etter innsending " + elemMottak.Element(elem.GetDefaultNamespace() + "tilbakemeldingEtterMottakAvMeldingsId").Value);
                else
                    tnMottak = tw.Nodes.Add("Tilbakemelding etter innsending ?");

                // A fresh tag for each Mottak. It has to exist before GetBetalingsinfo and
                // GetTrekkTotal run below, because both write into it.
                tagger = new NodeTag();

                // The organisation number is read from opplysningspliktig/norskIdentifikator. If
                // either level is missing, the line is skipped.
                XElement ve = elemMottak.Element(elem.GetDefaultNamespace() + "opplysningspliktig");
                if ( ve != null )
                {
                    XElement pe = ve.Element(elem.GetDefaultNamespace() + "norskIdentifikator");
                    if (pe != null)
                        tnMottak.Nodes.Add("Organisasjonsnummer: " + pe.Value);
                }

                // The period value is stored in the tag, appended to the heading text, and also
                // shown as its own child with image 8.
                XElement kal = elemMottak.Element(elem.GetDefaultNamespace() + "kalendermaaned");
                if (kal != null)
                {
                    tagger.periode = kal.Value;
                    tnMottak.Text = tnMottak.Text + ", for periode " + kal.Value;
                    TreeNode tk = new TreeNode("Kalendermåned: " + kal.Value);
                    tk.ImageIndex = 8;
                    tk.SelectedImageIndex = tk.ImageIndex;
                    tnMottak.Nodes.Add(tk);
                }

                // Descendants finds payment sections at any depth under this Mottak. Each one
                // becomes a subtree and also updates tagger.
                foreach (XElement elemBetalingsInfo in elemMottak.Descendants( elemMottak.GetDefaultNamespace() + "innbetalingsinformasjon" ) )
                {
                    tnMottak.Nodes.Add(GetBetalingsinfo(elemBetalingsInfo));
                } // _foreach Betalingsinfo

                // Det skal finnes mottattLeveranse
                foreach (XElement elemLeveranseInfo in elemMottak.Descendants(elemMottak.GetDefaultNamespace() + "mottattLeveranse") )
                {
                    // Deviations are attached after the basic info, so they appear last.
                    // SetNodeColor then overrides the colour and icon chosen from mottakstatus
                    // whenever a deviation anywhere below has a recognised severity.
                    TreeNode tnLeveranseInfo = GetLeveranseInfo(elemLeveranseInfo);
                    if (elemLeveranseInfo.Elements(elemLeveranseInfo.GetDefaultNamespace() + "avvik").Any())
                    {
                        GetAvviksNodes(ref tnLeveranseInfo, elemLeveranseInfo.Elements(elemLeveranseInfo.GetDefaultNamespace() + "avvik"));
                    }
                    SetNodeColor(ref tnLeveranseInfo, elemLeveranseInfo);
                    tnMottak.Nodes.Add(tnLeveranseInfo);
                } // _foreach mottattLeveranse

                // Each received period gets its totals, its businesses and its direct deviations,
                // and is then coloured from every deviation beneath it.
                foreach (XElement elemMPer in elemMottak.Descendants(elemMottak.GetDefaultNamespace() + "mottattPeriode") )
                {
                    TreeNode tnMPer = new TreeNode("Mottatt Periode");
                    // This is the only call that passes true, so the tag's totals come from the
                    // periods' mottattAvgiftOgTrekkTotalt. Simplified-scheme totals and delivery
                    // totals are shown but not tagged. With several periods, the last one's totals
                    // win.
                    TreeNode tnTrekk = GetTrekkTotal(elemMPer.Element(elemMPer.GetDefaultNamespace() + "mottattAvgiftOgTrekkTotalt"),true);
                    // An absent section yields a node with no children, which is skipped here
                    // instead of being shown empty.
                    if (tnTrekk.Nodes.Count > 0)
                    {
                        tnTrekk.Text = "Mottatt avgift og trekk totalt";
                        tnMPer.Nodes.Add(tnTrekk);
                    } // _if Nodes.Count>0
                    tnTrekk = GetTrekkTotal(elemMPer.Element(elemMPer.GetDefaultNamespace() + "mottattAvgiftOgTrekkTotaltForForenkletOrdning"), false);
                    if (tnTrekk.Nodes.Count > 0)
                    {
                        tnTrekk.Text = "Mottatt avgift og trekk totalt Forenklet";
                        tnMPer.Nodes.Add(tnTrekk);
                    } // _if Nodes.Count>0

                    // Descendants also catches virksomhet elements that are nested deeper than
                    // direct children.
                    foreach (XElement elemVirksomhet in elemMPer.Descendants(elemMPer.GetDefaultNamespace() + "virksomhet") )
                    {
                        TreeNode tnVirks = GetVirksomhetsNode(elemVirksomhet);
                        tnMPer.Nodes.Add(tnVirks);
                    } // _foreachVirksomhet
                    if (elemMPer.Elements(elemMPer.GetDefaultNamespace() + "avvik").Any())
                    {
                        GetAvviksNodes(ref tnMPer, elemMPer.Elements(elemMPer.GetDefaultNamespace() + "avvik"));
                    }
                    // Colours the period by the worst severity among all deviations beneath it,
                    // including those of its businesses and income receivers.
                    SetNodeColor(ref tnMPer, elemMPer);
                    tnMottak.Nodes.Add(tnMPer);
                }// foreach mottatPeriode

                // Attached last so that the tag carries everything the helpers collected for this
                // Mottak.
                tnMottak.Tag = tagger;
            } // foreach mottak

            // Only the root nodes are expanded; every deeper level starts collapsed.
            foreach (TreeNode tn in tw.Nodes)
                tn.Expand();

            return true;
        }

        /// <summary>
        /// Picks colour and icon from the most severe deviation under e, checked in this order:
        /// avvisning (red, stop icon 5), oeyeblikkelig (orange-red, warning icon 6), retningslinje
        /// (yellow, information icon 3). For example, severities {retningslinje, avvisning} give
        /// red, because avvisning is checked first. If none match, the node keeps whatever colour
        /// and icon it already had. Matching is exact and case-sensitive. The ref parameter is
        /// never reassigned; all changes go to the node object itself.
        /// </summary>
        private void SetNodeColor(ref TreeNode nd, XElement e)
        {
            string[] s = GetAvviksStrings(e);
            if ( s.Contains("avvisning"))
            {
                nd.BackColor = Color.Red;
                nd.ImageIndex = 5;
                nd.SelectedImageIndex = nd.ImageIndex;
                return;
            }
            
            if (s.Contains("oeyeblikkelig"))
            {
                nd.BackColor = Color.OrangeRed;
                nd.ImageIndex = 6;
                nd.SelectedImageIndex = nd.ImageIndex;
                return;
            }

            if (s.Contains("retningslinje"))
            {
                nd.BackColor = Color.Yellow;
                nd.ImageIndex = 3;
                nd.SelectedImageIndex = nd.ImageIndex;
                return;
            }
        }

        /// <summary>
        /// Null input yields a bare 'Virksomhet' node. Otherwise the heading takes the value of the
        /// norskIdentifikator child, and each inntektsmottaker below it, at any depth, becomes a
        /// child. Direct deviations are then listed, and the node is coloured from all deviations
        /// beneath it.
        /// </summary>
        private TreeNode GetVirksomhetsNode(XElement v)
        {
            if (v == null) return new TreeNode("Virksomhet");

            TreeNode tnVirk = new TreeNode("Virksomhet " + v.Element(v.GetDefaultNamespace() + "norskIdentifikator").Value);
            foreach (XElement emp in v.Descendants( v.GetDefaultNamespace() + "inntektsmottaker"))
            {
                tnVirk.Nodes.Add(GetEmployeeNode(emp));
            } // At least one employee user

            if ( v.Elements( v.GetDefaultNamespace() + "avvik" ).Any() )
            {
                GetAvviksNodes(ref tnVirk, v.Elements(v.GetDefaultNamespace() + "avvik"));
                
            } // Gets avvik for virksomhet
            SetNodeColor(ref tnVirk, v);
            
           return tnVirk;


        }

        /// <summary>
        /// Collects the alvorlighetsgrad text of every avvik at any depth under elem, not only of
        /// direct children; avvik without a severity are skipped. This is why a parent is coloured
        /// by deviations reported on its descendants. An element with no deviations gives an empty
        /// array, and SetNodeColor then changes nothing.
        /// </summary>
        private string[] GetAvviksStrings(XElement elem)
        {
            List<string> vl = new List<string>();
            foreach (XElement avvik in elem.Descendants(elem.GetDefaultNamespace() + "avvik"))
            {
                XElement la = avvik.Element(avvik.GetDefaultNamespace() + "alvorlighetsgrad");
                if (la != null)
                    vl.Add(la.Value);
            } // _foreach avvik

            return vl.ToArray();
        }

        /// <summary>
        /// Builds an income receiver's subtree in this order: identifying fields, deviations from
        /// international identifiers, one child per employment, then incomes. Finally it colours
        /// the node from every deviation below it. Null input returns just the 'Inntektsmottaker'
        /// heading.
        /// </summary>
        private TreeNode GetEmployeeNode(XElement emp)
        {
            TreeNode tnEmp = new TreeNode("Inntektsmottaker");
            if (emp == null)
                return tnEmp;

            // ---- identifiserendeInformasjon
            XElement ei = emp.Element(emp.GetDefaultNamespace() + "identifiserendeInformasjon");
            if (ei != null)
            {
                // Each identifying field is shown only if present. Only the first element of each
                // name is used.
                if (ei.Elements(ei.GetDefaultNamespace() + "ansattnummer").Any())
                {
                    tnEmp.Nodes.Add("Ansattnummer: " + ei.Element(ei.GetDefaultNamespace() + "ansattnummer").Value);
                }
                if (ei.Elements(ei.GetDefaultNamespace() + "navn").Any())
                {
                    tnEmp.Nodes.Add("Navn: " + ei.Element(ei.GetDefaultNamespace() + "navn").Value);
                }
                if (ei.Elements(ei.GetDefaultNamespace() + "foedselsdato").Any())
                {
                    tnEmp.Nodes.Add("Fødselsdato: " + ei.Element(ei.GetDefaultNamespace() + "foedselsdato").Value);
                }
            } // identifiserendeInformasjon

            // The outer test skips the loop when no identifier carries a deviation. The loop then
            // lifts deviations from each internasjonalidentifikator directly onto the receiver
            // node, without creating an identifier node.
            if ( emp.Descendants( emp.GetDefaultNamespace() + "internasjonalidentifikator").Descendants(emp.GetDefaultNamespace() + "avvik").Any() )
            {
                foreach (XElement e in emp.Descendants( emp.GetDefaultNamespace() + "internasjonalidentifikator"))
                {
                    if ( e.Elements( emp.GetDefaultNamespace() + "avvik").Any() )
                    {
                        GetAvviksNodes(ref tnEmp, e.Elements(emp.GetDefaultNamespace() + "avvik"));
                    }
                }
            }

            // Each employment becomes its own child. An employment without child elements comes
            // back as a node with empty text.
            if (emp.Elements( emp.GetDefaultNamespace() + "arbeidsforhold" ).Any() )
            {
                foreach (XElement ans in emp.Elements(emp.GetDefaultNamespace() + "arbeidsforhold"))
                {
                    TreeNode tnAns = GetArbeidsforholdsNode(ans);
                    tnEmp.Nodes.Add(tnAns);
                }
            }
            if (emp.Elements( emp.GetDefaultNamespace() + "inntekt" ).Any() )
            {
                GetInntektsNodes(ref tnEmp, emp.Elements(emp.GetDefaultNamespace() + "inntekt"));
            }
           SetNodeColor(ref tnEmp, emp);
            return tnEmp;
        }

        /// <summary>
        /// Returns an empty-text node for null or childless input. Otherwise the heading holds the
        /// arbeidsforholdId when present. Then come one line per known field in fixed order, the
        /// vessel, leaves, deductions, withholdings, incomes and deviations, and finally colouring
        /// from all deviations below.
        /// </summary>
        private TreeNode GetArbeidsforholdsNode(XElement ans)
        {
            if (ans == null) return new TreeNode("");
            if (!ans.HasElements) return new TreeNode("");

            XElement ns = ans.Element(ans.GetDefaultNamespace() + "arbeidsforholdId");
            TreeNode tnAns;
            if (ns != null)
                tnAns = new TreeNode("Stilling (" + ns.Value + ")");
            else
                tnAns = new TreeNode("Stilling ");

            ns = ans.Element(ans.GetDefaultNamespace() + "typeArbeidsforhold");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Type arbeidsforhold: " + ns.Value));
            }
            ns = ans.Element(ans.GetDefaultNamespace() + "startdato");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Startdato: " + ns.Value));
            }
            ns = ans.Element(ans.GetDefaultNamespace() + "sluttdato");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Sluttdato: " + ns.Value));
            }
            ns = ans.Element(ans.GetDefaultNamespace() + "antallTimerPerUkeSomEnFullStillingTilsvarer");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Timer pr. uke: " + ns.Value));
            }
            ns = ans.Element(ans.GetDefaultNamespace() + "avloenningstype");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Avlønningstype: " + ns.Value));
            }
            ns = ans.Element(ans.GetDefaultNamespace() + "yrke");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Yrke: " + ns.Value));
            }
            ns = ans.Element(ans.GetDefaultNamespace() + "arbeidstidsordning");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Arbeidstidsordning: " + ns.Value));
            }
            ns = ans.Element(ans.GetDefaultNamespace() + "stillingsprosent");
            if (ns != null)
            {
                // The raw value gets a percent sign appended without parsing, so '80' shows as
                // 'Stillingsprosent: 80%'.
                tnAns.Nodes.Add(new TreeNode("Stillingsprosent: " + ns.Value + "%"));
            }

            ns = ans.Element(ans.GetDefaultNamespace() + "sisteLoennsendringsdato");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Siste Lønnsendringsdato: " + ns.Value));
            }
            ns = ans.Element(ans.GetDefaultNamespace() + "loennsansiennitet");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Ansiennitet: " + ns.Value));
            }
            ns = ans.Element(ans.GetDefaultNamespace() + "loennstrinn");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Lønnstrinn: " + ns.Value));
            }
            ns = ans.Element(ans.GetDefaultNamespace() + "sisteDatoForStillingsprosentendring");
            if (ns != null)
            {
                tnAns.Nodes.Add(new TreeNode("Sist endret %: " + ns.Value));
            }
            // Only the first fartoey element is shown, even if there are several.
            if (ans.Elements(ans.GetDefaultNamespace() + "fartoey").Any())
            {
                tnAns.Nodes.Add(GetFartoy(ans.Element(ans.GetDefaultNamespace() + "fartoey")));
            }

            // Leaves, deductions, withholdings and incomes are added as groups of sibling nodes
            // directly under the employment, not under a group heading.
            if (ans.Elements(ans.GetDefaultNamespace() + "permisjon").Any())
            {
                GetPermNodes(ref tnAns, ans.Elements(ans.GetDefaultNamespace() + "permisjon"));
            }

            if (ans.Elements(ans.GetDefaultNamespace() + "fradrag").Any())
            {
                GetFradragNodes(ref tnAns, ans.Elements(ans.GetDefaultNamespace() + "fradrag"));
            }

            if (ans.Elements(ans.GetDefaultNamespace() + "forskuddstrekk").Any())
            {
               GetForskuddstrekksNodes( ref tnAns, ans.Elements(ans.GetDefaultNamespace() + "forskuddstrekk"));
            }

            if (ans.Elements(ans.GetDefaultNamespace() + "inntekt").Any())
            {
                GetInntektsNodes(ref tnAns, ans.Elements(ans.GetDefaultNamespace() + "inntekt"));
            }

            if (ans.Elements(ans.GetDefaultNamespace() + "avvik").Any())
            {
                GetAvviksNodes(ref tnAns, ans.Elements(ans.GetDefaultNamespace() + "avvik"));
            }
            // Runs even when there are no direct deviations, because deviations inside leaves,
            // deductions or incomes also count toward the employment's colour.
            SetNodeColor(ref tnAns, ans);

            return tnAns;
        }

        /// <summary>
        /// Adds one child per element, in document order. GetForskuddstrekksNodes, GetFradragNodes
        /// and GetPermNodes have the same shape and differ only in the builder they call. The ref
        /// parameter is never reassigned.
        /// </summary>
        private void GetInntektsNodes(ref TreeNode addTo, IEnumerable<XElement> elem)
        {
            foreach (XElement el in elem)
            {
                addTo.Nodes.Add(GetInntektsNode(el));
            }
        }

        private void GetForskuddstrekksNodes(ref TreeNode addTo, IEnumerable<XElement> elem)
        {
            foreach (XElement el in elem)
            {
                addTo.Nodes.Add(GetForskuddstrekkNode(el));
            }
        }

        private void GetFradragNodes(ref TreeNode addTo, IEnumerable<XElement> elem)
        {
            foreach (XElement el in elem)
            {
                addTo.Nodes.Add(GetFradragNode(el));
            }
        } // FradragsNodes

        private void GetPermNodes(ref TreeNode addTo, IEnumerable<XElement> elem)
        {
            foreach (XElement el in elem)
            {
                addTo.Nodes.Add(GetPermNode(el));
            }
        } // PermisjonsNodes


        /// <summary>
        /// Builds one income node. Scalar fields come first, then at most one type-specific child,
        /// then deviations. Null or childless input gives a bare 'Inntekt' node.
        /// </summary>
        private TreeNode GetInntektsNode(XElement elem)
        {
            TreeNode tnRoot = new TreeNode( "Inntekt" );
            if (elem == null) return tnRoot;
            if (!elem.HasElements) return tnRoot;

            XElement el = elem.Element(elem.GetDefaultNamespace() + "skatteOgAvgiftsregel");
            if (el != null)
            {
                tnRoot.Nodes.Add("Skatte og avgiftsregel: " + el.Value);
            }
            el = elem.Element(elem.GetDefaultNamespace() + "startdatoOpptjeningsperiode");
            if (el != null)
            {
                tnRoot.Nodes.Add("Startdato opptjeningsperiode: " + el.Value);
            }
            el = elem.Element(elem.GetDefaultNamespace() + "sluttdatoOpptjeningsperiode");
            if (el != null)
            {
                tnRoot.Nodes.Add("Sluttdato opptjeningsperiode: " + el.Value);
            }
            el = elem.Element(elem.GetDefaultNamespace() + "fordel");
            if (el != null)
            {
                tnRoot.Nodes.Add("Skatte og fordel: " + el.Value);
            }
            el = elem.Element(elem.GetDefaultNamespace() + "utloeserArbeidsgiveravgift");
            if (el != null)
            {
                // TrueFalseString renders 'true' in any case, or '1', as 'Ja', and everything else
                // as 'Nei'.
                tnRoot.Nodes.Add("Utløser AGA: " + TrueFalseString(el));
            }
            el = elem.Element(elem.GetDefaultNamespace() + "inngaarIGrunnlagForTrekk");
            if (el != null)
            {
                tnRoot.Nodes.Add("Inngår i grunnlag for trekk: " + TrueFalseString(el));
            }
            el = elem.Element(elem.GetDefaultNamespace() + "beloep");
            if (el != null)
            {
                // AddBeloep formats the amount as nb-NO currency when it parses, and otherwise
                // shows the raw text.
                tnRoot.Nodes.Add( AddBeloep("Beløp: ", el.Value));
            }
            el = elem.Element(elem.GetDefaultNamespace() + "arbeidsforholdId");
            if (el != null)
            {
                tnRoot.Nodes.Add("Arbeidsforhold: " + el.Value);
            }

            TreeNode tnChild = null;
            XElement tilldyp = null;
            // Priority order is loennsinntekt, ytelseFraOffentlige, pensjonEllerTrygd,
            // naeringsinntekt. Because this is an else-if chain, an element carrying two kinds
            // shows only the one with higher priority.
            if (elem.Elements(elem.GetDefaultNamespace() + "loennsinntekt").Any())
            {
                tnChild = new TreeNode("Lønnsinntekt");
                tilldyp = elem.Element(elem.GetDefaultNamespace() + "loennsinntekt");
                XElement el2 = tilldyp.Element(elem.GetDefaultNamespace() + "beskrivelse");
                if (el2 != null)
                {
                    tnChild.Nodes.Add("Beskrivelse: " + el2.Value);
                }
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "ytelseFraOffentlige").Any())
            {
                tnChild = new TreeNode("Ytelse fra offentlige");
                tilldyp = elem.Element(elem.GetDefaultNamespace() + "ytelseFraOffentlige");
                XElement el2 = tilldyp.Element(elem.GetDefaultNamespace() + "beskrivelse");
                if (el2 != null)
                {
                    tnChild.Nodes.Add("Beskrivelse: " + el2.Value);
                }
                // The specification fields are read from the spesifikasjon child, but each is
                // shown directly under the 'Ytelse fra offentlige' node.
                XElement el3 = tilldyp.Element(elem.GetDefaultNamespace() + "spesifikasjon");
                if (el3 != null)
                {
                    XElement el4 = el3.Element(elem.GetDefaultNamespace() + "skattemessigBosattILand");
                    if (el4 != null)
                        tnChild.Nodes.Add("Skattemessig bosatt land: " + el4.Value);
                    el4 = el3.Element(elem.GetDefaultNamespace() + "opptjeningsland");
                    if (el4 != null)
                        tnChild.Nodes.Add("Opptjeningsland: " + el4.Value);
                    el4 = el3.Element(elem.GetDefaultNamespace() + "erOpptjentPaaHjelpefartoey");
                    if (el4 != null)
                        tnChild.Nodes.Add("På hjelpefartøy: " + TrueFalseString(el4));
                    el4 = el3.Element(elem.GetDefaultNamespace() + "erOpptjentPaaKontintentalsokkel");
                    if (el4 != null)
                        tnChild.Nodes.Add("På sokkelen: " + TrueFalseString(el4));

                }
                // antall is looked up on the ytelseFraOffentlige element itself, not inside
                // spesifikasjon.
                XElement el5 = tilldyp.Element(elem.GetDefaultNamespace() + "antall");
                {
                    if (el5 != null)
                        tnChild.Nodes.Add("Antall: " + el5.Value);
                }
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "pensjonEllerTrygd").Any())
            {
                tnChild = new TreeNode("Pensjon eller trygd");
                tilldyp = elem.Element(elem.GetDefaultNamespace() + "pensjonEllerTrygd");
                XElement el2 = tilldyp.Element(elem.GetDefaultNamespace() + "beskrivelse");
                if (el2 != null)
                {
                    tnChild.Nodes.Add("Beskrivelse: " + el2.Value);
                }
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "naeringsinntekt").Any())
            {
                tnChild = new TreeNode("Næringsinntekt");
                tilldyp = elem.Element(elem.GetDefaultNamespace() + "naeringsinntekt");
                XElement el2 = tilldyp.Element(elem.GetDefaultNamespace() + "beskrivelse");
                if (el2 != null)
                {
                    tnChild.Nodes.Add("Beskrivelse: " + el2.Value);
                }
            }

            // tilldyp is always set together with tnChild, so a Tilleggsinformasjon child is
            // always added. When that element is missing, the child is a heading with no children.
            if (tnChild != null)
            {
                if (tilldyp != null)
                    tnChild.Nodes.Add(GetTypeOfTilleggsInformasjon(tilldyp.Element(elem.GetDefaultNamespace() + "tilleggsinformasjon")));

                tnRoot.Nodes.Add(tnChild);
            }

            // Unlike employment and receiver nodes, an income is only coloured when it has direct
            // deviations. When it does, nested deviations also count toward its colour.
            if (elem.Elements(elem.GetDefaultNamespace() + "avvik").Any())
            {
                GetAvviksNodes(ref tnRoot, elem.Elements(elem.GetDefaultNamespace() + "avvik"));
                SetNodeColor(ref tnRoot, elem);
            } // Avviksliste?
            return tnRoot;
        }

        /// <summary>
        /// Shows at most one kind of additional information: the first element found in the listed
        /// order wins. Null or childless input gives only the heading.
        /// </summary>
        private TreeNode GetTypeOfTilleggsInformasjon(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Tilleggsinformasjon:");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            if (elem.Elements(elem.GetDefaultNamespace() + "bilOgBaat").Any())
            {
                tnTil.Nodes.Add(GetBilOgBaat(elem.Element(elem.GetDefaultNamespace() + "bilOgBaat")));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "dagmammaIEgenBolig").Any())
            {
                tnTil.Nodes.Add(GetDagmamma(elem.Element(elem.GetDefaultNamespace() + "dagmammaIEgenBolig")));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "etterbetalingsperiode").Any())
            {
                tnTil.Nodes.Add(GetEtterbetaling(elem.Element(elem.GetDefaultNamespace() + "etterbetalingsperiode")));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "inntektPaaNorskKontinentalsokkel").Any())
            {
                tnTil.Nodes.Add(GetSokkel(elem.Element(elem.GetDefaultNamespace() + "inntektPaaNorskKontinentalsokkel")));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "inntjeningsforhold").Any())
            {
                // This kind nests an element of the same name one level deeper, and only that
                // inner value is shown. If the inner element is absent, nothing is added.
                XElement el = elem.Element(elem.GetDefaultNamespace() + "inntjeningsforhold");
                if (el.Element(elem.GetDefaultNamespace() + "inntjeningsforhold") != null)
                    tnTil.Nodes.Add(new TreeNode("Spesielle inntjeningsforhold: " + el.Element(elem.GetDefaultNamespace() + "inntjeningsforhold").Value));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "livrente").Any())
            {
                tnTil.Nodes.Add(GetLivrente(elem.Element(elem.GetDefaultNamespace() + "livrente")));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "lottOgPart").Any())
            {
                tnTil.Nodes.Add(GetLottOgPart(elem.Element(elem.GetDefaultNamespace() + "lottOgPart")));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "nettoloenn").Any())
            {
                tnTil.Nodes.Add(GetNettoLonn(elem.Element(elem.GetDefaultNamespace() + "nettoloenn")));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "pensjon").Any())
            {
                tnTil.Nodes.Add(GetPensjon(elem.Element(elem.GetDefaultNamespace() + "pensjon")));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "reiseKostOgLosji").Any())
            {
                tnTil.Nodes.Add(GetReiseKost(elem.Element(elem.GetDefaultNamespace() + "reiseKostOgLosji")));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "utenlandskArtist").Any())
            {
                tnTil.Nodes.Add(GetUtlArtist(elem.Element(elem.GetDefaultNamespace() + "utenlandskArtist")));
            }
            else if (elem.Elements(elem.GetDefaultNamespace() + "bonusFraForsvaret").Any())
            {
                tnTil.Nodes.Add(GetBonusFraForsv(elem.Element(elem.GetDefaultNamespace() + "bonusFraForsvaret")));
            }
            return tnTil;
        }

        /// <summary>
        /// Like the other small builders below it, this returns the heading alone for null or
        /// childless input and adds a line for each field that is present.
        /// </summary>
        private TreeNode GetBonusFraForsv(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Bonus fra forsvaret");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el = elem.Element(elem.GetDefaultNamespace() + "aaretUtbetalingenGjelderFor");
            if ( el != null)
            {
                tnTil.Nodes.Add("Året utbetalingen gjelder for: " + el.Value);
            }

            return tnTil;
        }

        /// <summary>
        /// Values are shown as raw text; none of them go through AddBeloep.
        /// </summary>
        private TreeNode GetUtlArtist(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Utenlandsk artist");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el = elem.Element(elem.GetDefaultNamespace() + "inntektsaar");
            if (el != null)
            {
                tnTil.Nodes.Add("Inntektsår: " + el.Value);
            }
            el = elem.Element(elem.GetDefaultNamespace() + "oppgrossingsgrunnlag");
            if (el != null)
            {
                tnTil.Nodes.Add("Oppgrossingsgrunnlag: " + el.Value);
            }
            el = elem.Element(elem.GetDefaultNamespace() + "trukketArtistskatt");
            if (el != null)
            {
                tnTil.Nodes.Add("trukketArtistskatt: " + el.Value);
            }
            return tnTil;
        }

        /// <summary>
        /// Shows the person type and number of trips, each only when present.
        /// </summary>
        private TreeNode GetReiseKost(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Reise, kost og losji");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el5 = elem.Element(elem.GetDefaultNamespace() + "persontype");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Persontype: " + el5.Value);
            }

            el5 = elem.Element(elem.GetDefaultNamespace() + "antallReiser");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Antall reiser: " + el5.Value);
            }

            return tnTil;
        }

        /// <summary>
        /// The three amounts go through AddBeloep, while the two grades are shown raw. tidsrom
        /// becomes a 'Periode' child even when it has neither a start nor an end date.
        /// </summary>
        private TreeNode GetPensjon(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Pensjon");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el5 = elem.Element(elem.GetDefaultNamespace() + "grunnpensjonsbeloep");
            if (el5 != null)
            {
                tnTil.Nodes.Add(AddBeloep("Grunnpensjonsbeløp: ", el5.Value));
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "tilleggspensjonsbeloep");
            if (el5 != null)
            {
                tnTil.Nodes.Add(AddBeloep("Tilleggspensjonsbeløp: ", el5.Value));
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "ufoeregrad");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Uføregrad: " + el5.Value);
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "pensjonsgrad");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Pensjonsgrad: " + el5.Value);
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "heravEtterlattepensjon");
            if (el5 != null)
            {
                tnTil.Nodes.Add(AddBeloep("Herav etteralttepensjone: ", el5.Value));
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "tidsrom");
            if (el5 != null)
            {
                XElement dyp = el5.Element(elem.GetDefaultNamespace() + "startdato");
                TreeNode tn = new TreeNode("Periode");
                if (dyp != null)
                {
                    tn.Nodes.Add("Startdato: " + dyp.Value);
                }
                dyp = el5.Element(elem.GetDefaultNamespace() + "sluttdato");
                if (dyp != null)
                {
                    tn.Nodes.Add("Sluttdato: " + dyp.Value);
                }
                tnTil.Nodes.Add(tn);
            }

            return tnTil;
        }

        /// <summary>
        /// bilinformasjon reuses GetBilOgBaat, so it appears under the heading 'Bil og Båt'.
        /// </summary>
        private TreeNode GetNettoLonn(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Nettolønn");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el5 = elem.Element(elem.GetDefaultNamespace() + "oppgrossingstabellnummer");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Oppgrossingstabellnummer: " + el5.Value);
            }
            if (elem.Elements(elem.GetDefaultNamespace() + "bilinformasjon").Any())
            {
                tnTil.Nodes.Add(GetBilOgBaat(elem.Element(elem.GetDefaultNamespace() + "bilinformasjon")));
            }

            el5 = elem.Element(elem.GetDefaultNamespace() + "betaltSkattebeloepIUtlandet");
            if (el5 != null)
            {
                tnTil.Nodes.Add(AddBeloep("Betalt skattebeløp i utlandet: ", el5.Value));
            }

            return tnTil;
        }

        /// <summary>
        /// Only the number of days is read from this element.
        /// </summary>
        private TreeNode GetLottOgPart(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Lott og part");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el5 = elem.Element(elem.GetDefaultNamespace() + "antallDager");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Antall dager: " + el5.Value);
            }

            return tnTil;
        }

        /// <summary>
        /// Only the total paid amount is read, formatted as currency.
        /// </summary>
        private TreeNode GetLivrente(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Livrente");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el5 = elem.Element(elem.GetDefaultNamespace() + "totaltUtbetaltBeloep");
            if (el5 != null)
            {
                tnTil.Nodes.Add(AddBeloep("Totalt utbetalt beløp: ", el5.Value));
            }
            return tnTil;
        }

        /// <summary>
        /// Dates from tidsrom are added directly under this node, not under a separate period child
        /// as in GetPensjon.
        /// </summary>
        private TreeNode GetSokkel(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Inntekt på kontintentalsokkelen");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el5 = elem.Element(elem.GetDefaultNamespace() + "tidsrom");
            if (el5 != null)
            {
                XElement el6 = el5.Element(elem.GetDefaultNamespace() + "startdato");
                if (el6 != null)
                {
                    tnTil.Nodes.Add("Startdato: " + el6.Value);
                }
                XElement el7 = el5.Element(elem.GetDefaultNamespace() + "sluttdato");
                if (el7 != null)
                {
                    tnTil.Nodes.Add("Sluttdato: " + el7.Value);
                }
            }

            el5 = elem.Element(elem.GetDefaultNamespace() + "gjelderLoennFoerste60Dager");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Gjelder lønn først 60 dager: " + TrueFalseString(el5));
            }
            return tnTil;
        }

        /// <summary>
        /// Turns the result of TrueFalse into the Norwegian 'Ja' or 'Nei'.
        /// </summary>
        private string TrueFalseString(XElement e)
        {
            if (TrueFalse(e)) return "Ja";

            return "Nei";
        }

        /// <summary>
        /// True for 'true' in any letter case or for exactly '1'. Every other value gives false,
        /// including 'false', '0', ' 1 ' with surrounding spaces, and empty text. A null element
        /// gives true, but every caller in this class checks for null first.
        /// </summary>
        private bool TrueFalse(XElement e)
        {
            if (e == null) return true;

            if (e.Value.ToLower().Equals("true"))
                return true;

            if (e.Value.Equals("1"))
                return true;

            return false;
        }

        /// <summary>
        /// Start and end dates are shown as raw text, each only when present.
        /// </summary>
        private TreeNode GetEtterbetaling(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Etterbetalingsperiode");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el5 = elem.Element(elem.GetDefaultNamespace() + "startdato");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Startdato: " + el5.Value);
            }
            XElement el7 = elem.Element(elem.GetDefaultNamespace() + "sluttdato");
            if (el7 != null)
            {
                tnTil.Nodes.Add("Sluttdato: " + el7.Value);
            }

            return tnTil;
        }

        /// <summary>
        /// Number of children and number of months are shown as raw text.
        /// </summary>
        private TreeNode GetDagmamma(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Dagmamma i egen bolig");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el5 = elem.Element(elem.GetDefaultNamespace( ) + "antallBarn");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Antall barn: " + el5.Value);
            }
            XElement el7 = elem.Element(elem.GetDefaultNamespace() + "antallMaaneder");
            if (el7 != null)
            {
                tnTil.Nodes.Add("Antall måneder: " + el7.Value);
            }

            return tnTil;
        }

        /// <summary>
        /// Shared by tilleggsinformasjon/bilOgBaat and by nettoloenn/bilinformasjon.
        /// listeprisForBil is shown raw, not through AddBeloep.
        /// </summary>
        private TreeNode GetBilOgBaat(XElement elem)
        {
            TreeNode tnTil = new TreeNode("Bil og Båt");
            if (elem == null) return tnTil;
            if (!elem.HasElements) return tnTil;

            XElement el5 = elem.Element(elem.GetDefaultNamespace() + "antallKilometer");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Antall kilometer: " + el5.Value);
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "antallReiser");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Antall reiser: " + el5.Value);
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "heravAntallKilometerMellomHjemOgArbeid");
            if (el5 != null)
            { 
                tnTil.Nodes.Add("Antall km mellom hjem og arbeid: " + el5.Value);
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "listeprisForBil");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Listepris for bil: " + el5.Value);
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "bilregistreringsnummer");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Bilregistreringsnummer: " + el5.Value);
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "erBilpool");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Er Bilpool:" + TrueFalseString(el5));
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "erAnnenbil");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Er annen bil:" + TrueFalseString(el5));
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "erBilUtenforStandardregelen");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Er bil utenfor standardregelen: " + TrueFalseString(el5));
            }
            el5 = elem.Element(elem.GetDefaultNamespace() + "personklassifiseringAvBilbruker");
            if (el5 != null)
            {
                tnTil.Nodes.Add("Personklassifisering av bilbruker: " + el5.Value);
            }
            return tnTil;
        }

        /// <summary>
        /// Withholding and deduction nodes colour themselves only when they have direct deviations;
        /// otherwise they keep the tree's default look.
        /// </summary>
        private TreeNode GetForskuddstrekkNode(XElement elem)
        {
            TreeNode tnFT = new TreeNode("Forskuddstrekk");
            if (elem == null) return tnFT;
            if (!elem.HasElements) return tnFT;

            XElement el = elem.Element(elem.GetDefaultNamespace() + "beskrivelse");
            if (el != null)
            {
                tnFT.Nodes.Add("Beskrivelse " + el.Value);
            }
            el = elem.Element(elem.GetDefaultNamespace() + "beloep");
            if (el != null)
            {
                tnFT.Nodes.Add(AddBeloep("Beløp ", el.Value));
            }

            if (elem.Elements(elem.GetDefaultNamespace() + "avvik").Any())
            {
                GetAvviksNodes(ref tnFT, elem.Elements(elem.GetDefaultNamespace() + "avvik"));
                SetNodeColor(ref tnFT, elem);
            } // Avviksliste?

            return tnFT;
        }

        /// <summary>
        /// Same layout as GetForskuddstrekkNode: description, amount as currency, then any direct
        /// deviations.
        /// </summary>
        private TreeNode GetFradragNode(XElement elem)
        {
            TreeNode tnFT = new TreeNode("Fradrag");
            if (elem == null) return tnFT;
            if (!elem.HasElements) return tnFT;

            XElement el = elem.Element(elem.GetDefaultNamespace() + "beskrivelse");
            if (el != null)
            {
                tnFT.Nodes.Add("Beskrivelse " + el.Value);
            }
            el = elem.Element(elem.GetDefaultNamespace() + "beloep");
            if (el != null)
            {
                tnFT.Nodes.Add(AddBeloep("Beløp ", el.Value));
            }

            if (elem.Elements(elem.GetDefaultNamespace() + "avvik").Any())
            {
                GetAvviksNodes(ref tnFT, elem.Elements(elem.GetDefaultNamespace() + "avvik"));
                SetNodeColor(ref tnFT, elem);
            } // Avviksliste?
            return tnFT;
        }

        /// <summary>
        /// perm must be non-null. GetPermNodes only passes elements taken from an enumeration,
        /// which are never null. When the id is present it goes into the heading, so id 3 gives
        /// 'Permisjon (3)'.
        /// </summary>
        private TreeNode GetPermNode(XElement perm)
        {
            XElement el = perm.Element(perm.GetDefaultNamespace() + "startdato");
            XElement el2 = perm.Element(perm.GetDefaultNamespace() + "sluttdato");
            XElement el3 = perm.Element(perm.GetDefaultNamespace() + "permisjonsprosent");
            XElement el4 = perm.Element(perm.GetDefaultNamespace() + "permisjonsId");
            XElement el5 = perm.Element(perm.GetDefaultNamespace() + "beskrivelse");

            TreeNode tnPerm;
            if (el4 != null)
                tnPerm = new TreeNode("Permisjon (" + el4.Value + ")");
            else
                tnPerm = new TreeNode("Permisjon");

            if (el != null)
            {
                tnPerm.Nodes.Add(new TreeNode("Startdato: " + el.Value));
            }
            if (el2 != null)
            {
                tnPerm.Nodes.Add(new TreeNode("Sluttdato: " + el2.Value));
            }
            if (el3 != null)
            {
                // The leave percentage, like the position percentage, gets a percent sign appended
                // without parsing.
                tnPerm.Nodes.Add(new TreeNode("Permisjonsprosent: " + el3.Value + "%"));
            }
            if (el5 != null)
            {
                tnPerm.Nodes.Add(new TreeNode("Beskrivelse: " + el5.Value));
            }
            if (perm.Elements(perm.GetDefaultNamespace() + "avvik").Any())
            {
                GetAvviksNodes(ref tnPerm, perm.Elements(perm.GetDefaultNamespace() + "avvik"));
                SetNodeColor(ref tnPerm, perm);
            } // Avviksliste?
            return tnPerm;
        }

        /// <summary>
        /// Null or childless input still produces a 'Fartøy' node with no children. Otherwise
        /// register, ship type and trade area are added, each only when present.
        /// </summary>
        private TreeNode GetFartoy(XElement elem)
        {
            if (elem == null) return new TreeNode("Fartøy");
            if (!elem.HasElements) return new TreeNode("Fartøy");

            TreeNode tnFartoy = new TreeNode("Fartøy");
            XElement el = elem.Element(elem.GetDefaultNamespace() + "skipsregister");
            if (el != null) tnFartoy.Nodes.Add("Skipsregister: " + el.Value);

            XElement el2 = elem.Element(elem.GetDefaultNamespace() + "skipstype");
            if (el2 != null) tnFartoy.Nodes.Add("Skipstype: " + el2.Value);

            XElement el3 = elem.Element(elem.GetDefaultNamespace() + "fartsområde");
            if (el3 != null) tnFartoy.Nodes.Add("Fartsområde: " + el3.Value);
            return tnFartoy;
        }


        /// <summary>
        /// Each avvik becomes a separate child through GetAvviksNode. The caller decides whether to
        /// colour the parent.
        /// </summary>
        private void GetAvviksNodes(ref TreeNode addTo, IEnumerable<XElement> elems)
        {
            foreach (XElement e in elems)
            {
                addTo.Nodes.Add(GetAvviksNode(e));
            }
        }

        /// <summary>
        /// The heading needs meldingsId. If it is missing, the Value access throws and the catch
        /// returns a bare 'Leveranseinfo' node, without any of the other details of this delivery.
        /// </summary>
        private TreeNode GetLeveranseInfo(XElement el)
        {
            try
            {
                TreeNode tnLev = new TreeNode("Mottatt leveranse " + el.Element(el.GetDefaultNamespace() + "meldingsId").Value);
                XElement elx = el.Element(el.GetDefaultNamespace() + "antallInntektsmottakere");
                if (elx != null)
                {
                    tnLev.Nodes.Add("Antall inntektsmottakere: " + elx.Value);
                }
                elx = el.Element(el.GetDefaultNamespace() + "mottakstatus");
                if (elx != null)
                {
                    tnLev.Nodes.Add("Mottaksstatus: " + elx.Value);
                    // Status is compared in lower case, so 'Mottatt' and 'MOTTATT' both give green
                    // with check icon 1. avvist gives red with stop icon 5. erstattet gives
                    // yellow-green, struck-through text and icon 10. Other statuses leave the
                    // default look. SetupTreeView may later override colour and icon through
                    // SetNodeColor.
                    string s = elx.Value.ToLower();
                    if (s.Equals("avvist"))
                    {
                        tnLev.BackColor = Color.Red;
                        tnLev.ImageIndex = 5;
                        tnLev.SelectedImageIndex = tnLev.ImageIndex;
                    }
                    else if (s.Equals("mottatt"))
                    {
                        tnLev.BackColor = Color.LightGreen;
                        tnLev.ImageIndex = 1;
                        tnLev.SelectedImageIndex = tnLev.ImageIndex;
                    }
                    else if (s.Equals("erstattet"))
                    {
                        tnLev.BackColor = Color.YellowGreen;
                        tnLev.NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Strikeout);
                        tnLev.ImageIndex = 10;
                        tnLev.SelectedImageIndex = tnLev.ImageIndex;
                    }
                }
                elx = el.Element(el.GetDefaultNamespace() + "altinnReferanse");
                if (elx != null)
                {
                    tnLev.Nodes.Add("Altinn Referanse: " + elx.Value);
                }
                elx = el.Element(el.GetDefaultNamespace() + "leveringstidspunkt");
                if (elx != null)
                {
                    tnLev.Nodes.Add("Leveringstidspunkt: " + elx.Value);
                }
                elx = el.Element(el.GetDefaultNamespace() + "tidsstempelFraAltinn");
                if (elx != null)
                {
                    tnLev.Nodes.Add("Tidsstempel fra AltInn: " + elx.Value);
                }

                // Passing false keeps delivery totals out of the tag; both sections are shown only
                // when they produced children.
                TreeNode tnSub = GetTrekkTotal(el.Element(el.GetDefaultNamespace() + "mottattAvgiftOgTrekkTotalt"), false);
                if (tnSub.Nodes.Count > 0)
                {
                    tnSub.Text = "Mottatt avgift og trekk totalt";
                    tnLev.Nodes.Add(tnSub);
                }
                tnSub = GetTrekkTotal(el.Element(el.GetDefaultNamespace() + "mottattAvgiftOgTrekkTotaltForForenkletOrdning"), false);
                if (tnSub.Nodes.Count > 0)
                {
                    tnSub.Text = "Mottatt avgift og trekk totalt forenklet";
                    tnLev.Nodes.Add(tnSub);
                }
                return tnLev;
            }
            catch (Exception)
            {
                return new TreeNode("Leveranseinfo");
            }

        }

        /// <summary>
        /// Builds a 'Total' node of sums formatted by AddBeloep, plus the payment date. When
        /// bAddTag is true, the raw sum strings, not the formatted ones, are also copied into
        /// tagger. If el is null, the first Element call throws and the catch returns a childless
        /// 'Total' node, which callers drop by checking Nodes.Count.
        /// </summary>
        private TreeNode GetTrekkTotal(XElement el, bool bAddTag)
        {
            try
            {
                TreeNode tr = new TreeNode("Total");

                XElement e2 = el.Element(el.GetDefaultNamespace() + "sumForskuddstrekk");
                if (e2 != null)
                {
                    tr.Nodes.Add(AddBeloep("Sum forskuddstrekk: " , e2.Value));
                    if (bAddTag)
                        tagger.ftrekk = e2.Value;
                }

                e2 = el.Element(el.GetDefaultNamespace() + "sumArbeidsgiveravgift");
                if (e2 != null)
                {
                    tr.Nodes.Add(AddBeloep("Sum Arbeidsgiveravgift: ", e2.Value));
                    if (bAddTag)
                        tagger.aga = e2.Value;
                }
                e2 = el.Element(el.GetDefaultNamespace() + "sumFinansskattLoenn");
                if (e2 != null)
                {
                    tr.Nodes.Add(AddBeloep("Sum Finansskatt: " , e2.Value));
                    if (bAddTag)
                        tagger.finansskatt = e2.Value;
                }
                e2 = el.Element(el.GetDefaultNamespace() + "sumUtleggstrekk");
                if (e2 != null)
                {
                    tr.Nodes.Add(AddBeloep("Sum Utleggstrekk: " , e2.Value));
                    if (bAddTag)
                        tagger.utleggstrekk = e2.Value;
                }
                // The payment date is only displayed; it is never copied into the tag.
                e2 = el.Element(el.GetDefaultNamespace() + "loennsutbetalingsdato");
                if (e2 != null)
                {
                    tr.Nodes.Add("Lønnsutbetalingsdato: " + e2.Value);
                }
                return tr;
            }
            catch
            {
                return new TreeNode("Total");

            }
        }

        /// <summary>
        /// Lists the account number, KID numbers and due date, copying each raw value into tagger
        /// as it goes, then colours the node from deviations below it. Any exception yields a node
        /// titled 'err'. Fields copied into tagger before the exception stay there.
        /// </summary>
        private TreeNode GetBetalingsinfo(XElement el)
        {
            try
            {
                TreeNode tnBeta = new TreeNode("Innbetalingsinformasjon");
                XElement elx = el.Element(el.GetDefaultNamespace() + "kontonummer");
                if (elx != null)
                {
                    tnBeta.Nodes.Add("Kontonummer: " + elx.Value);
                    tagger.kontonr = elx.Value;
                }
                elx = el.Element(el.GetDefaultNamespace() + "kidForArbeidsgiveravgift");
                if (elx != null)
                {
                    tnBeta.Nodes.Add("KID AGA: " + elx.Value);
                    tagger.kid_aga = elx.Value;
                }
                elx = el.Element(el.GetDefaultNamespace() + "kidForForskuddstrekk");
                if (elx != null)
                {
                    tnBeta.Nodes.Add("KID Forskuddstrekk: " + elx.Value);
                    tagger.kid_ftrekk = elx.Value;
                }
                elx = el.Element(el.GetDefaultNamespace() + "kidForFinansskattLoenn");
                if (elx != null)
                {
                    tnBeta.Nodes.Add("KID Finansskatt: " + elx.Value);
                    tagger.kid_finans = elx.Value;
                }
                elx = el.Element(el.GetDefaultNamespace() + "kidForUtleggstrekk");
                if (elx != null)
                {
                    tnBeta.Nodes.Add("KID Utleggstrekk: " + elx.Value);
                    tagger.kid_utleggstrekk = elx.Value;
                }
                elx = el.Element(el.GetDefaultNamespace() + "forfallsdato");
                if (elx != null)
                {
                    tagger.fdato = elx.Value;
                    tnBeta.Nodes.Add("Forfallsdato: " + elx.Value);
                }
                SetNodeColor(ref tnBeta, el);
                return tnBeta;
            }
            catch
            {
                return new TreeNode("err");
            }

        }

        /// <summary>
        /// Builds one deviation node. It starts red. retningslinje switches it to yellow, while
        /// avvisning and oeyeblikkelig stay red and only change the icon, to 5 and 6. The severity
        /// comparison is case-sensitive, so other spellings keep red with the default icon. Any
        /// exception yields an 'err' node.
        /// </summary>
        private TreeNode GetAvviksNode(XElement el)
        {
            try
            {
                XElement elId = el.Element(el.GetDefaultNamespace() + "id");
                XElement elNavn = el.Element(el.GetDefaultNamespace() + "navn");
                XElement elAlvorlighetsgrad = el.Element(el.GetDefaultNamespace() + "alvorlighetsgrad");
                XElement elDetaljer = el.Element(el.GetDefaultNamespace() + "detaljer");

                TreeNode tnAvvik = new TreeNode("Avvik");
                tnAvvik.BackColor = Color.Red;
                if (elId != null)
                {
                    tnAvvik.Nodes.Add("ID: " + elId.Value);
                }
                if (elNavn != null)
                {
                    tnAvvik.Nodes.Add("Type: " + elNavn.Value);
                }
                if (elAlvorlighetsgrad != null)
                {
                    tnAvvik.Nodes.Add("Alvorlighetsgrad: " + elAlvorlighetsgrad.Value);
                    if (elAlvorlighetsgrad.Value.Equals("avvisning"))
                    {
                        tnAvvik.ImageIndex = 5;
                        tnAvvik.SelectedImageIndex = tnAvvik.ImageIndex;
                    }
                    else if (elAlvorlighetsgrad.Value.Equals("oeyeblikkelig"))
                    {
                        tnAvvik.ImageIndex = 6;
                        tnAvvik.SelectedImageIndex = tnAvvik.ImageIndex;
                    }
                    else if (elAlvorlighetsgrad.Value.Equals("retningslinje"))
                    {
                        tnAvvik.BackColor = Color.Yellow;
                        tnAvvik.ImageIndex = 3;
                        tnAvvik.SelectedImageIndex = tnAvvik.ImageIndex;
                    }
                }

                if (elDetaljer != null)
                {
                    // The Detaljer node stores helpLink in its Tag even when helpLink is null or
                    // empty. Only a non-empty link adds the underline and the globe icon 9.
                    TreeNode tnDet = new TreeNode("Detaljer: " + elDetaljer.Value);
                    tnDet.Tag = helpLink;
                    if (!string.IsNullOrEmpty(helpLink))
                    {
                        tnDet.NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Underline);
                        tnDet.ImageIndex = 9;
                        tnDet.SelectedImageIndex = tnDet.ImageIndex;
                    }
                    tnAvvik.Nodes.Add(tnDet);
                }
                return tnAvvik;
            }
            catch (Exception)
            {
                return new TreeNode("err");
            }
        }

        /// <summary>
        /// Prefixes baseVal and formats val as currency with nfi, trying three parses: the value as
        /// given, then with '.' replaced by ',', then with ',' replaced by '.'. In a culture whose
        /// decimal mark is ',' and which does not accept '.', '1234.50' fails the first try,
        /// becomes '1234,50', and parses to 1234.5. If no attempt parses, the raw text is appended
        /// unchanged, so 'abc' gives 'Beløp: abc'.
        /// </summary>
        private string AddBeloep(string baseVal, string val)
        {
            double dbVerdi;
            // double.TryParse without a format provider parses with the current culture; only the
            // output uses nfi.
            if (double.TryParse(val, out dbVerdi) )
                return string.Format(nfi, baseVal + "{0:C}", dbVerdi);

            if (double.TryParse(val.Replace('.', ','),out dbVerdi))
                return string.Format(nfi, baseVal + "{0:C}", dbVerdi);

            if ( double.TryParse(val.Replace(',','.'), out dbVerdi)  )
                return string.Format(nfi, baseVal + "{0:C}", dbVerdi);

            return baseVal + val;
        }
    }
}
