/*
 * Drives the wizard dialogs through their real buttons and checks what the window showed and what
 * Show returned. Script must be called before Show, so that its timer is already running once the
 * dialog opens; each tick runs one step that reads the window or clicks a button. A step that
 * throws is stored in the static _failure and closes the dialog, and Done turns it into a test
 * failure after Show returns. Content and SelfPage keep the flow control they are attached to, so
 * tests can check by reference that the wizard or handler handed itself to each page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using Pelbenor.WizardHelper;
using Telerik.WinControls.UI;

namespace Tests.Wizard
{
    /// <summary>Page content that keeps the flow control it is handed.</summary>
    public class Content : UserControl, IPageContent
    {
        /// <summary>
        /// Set only by AttachFlowControl; null means this content was never attached.
        /// </summary>
        public IFlowControl Flow;
        public void AttachFlowControl(IFlowControl flowControl) { Flow = flowControl; }
        void IPageContent.Close() { }
    }

    /// <summary>A page that is its own content, as 003's wizard pages are.</summary>
    public class SelfPage : Content, IPage
    {
        readonly string _name;
        public SelfPage(string name) { _name = name; }
        public int Index { get; set; }
        string IPage.Name => _name;
        public string Description => "Side " + _name;
        /// <summary>
        /// Returning itself means the flow control is attached to the page object, which the last
        /// test checks through Flow.
        /// </summary>
        public IPageContent GetContent() => this;
        void IPage.Hide() { }
        void IPage.Close() { }
        /// <summary>
        /// All validations return true, so navigation in these tests is never blocked by a page.
        /// </summary>
        public bool ValidateMoveNext() => true;
        public bool ValidateMovePrevious() => true;
        public bool ValidateClose() => true;
    }

    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// STA is needed for WinForms controls; NonParallelizable because _failure is one static field
    /// shared by every test.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA), NonParallelizable]
    public class WizardTests
    {
        /// <summary>
        /// Walks the control tree depth-first, yielding each parent before its children.
        /// </summary>
        static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        /// <summary>
        /// Single throws unless exactly one button carries one of the texts; passing "Avbryt" and
        /// "Ferdig" finds the close button whichever label it shows.
        /// </summary>
        static Button Button(Form view, params string[] texts) => All(view).OfType<Button>().Single(b => texts.Contains(b.Text));

        /// <summary>What the window shows: page description, close label, and whether back/next are enabled.</summary>
        static string State(Form view) =>
            All(view).OfType<Label>().Select(l => l.Text).First(t => t.StartsWith("Side")) + "|" + Button(view, "Avbryt", "Ferdig").Text
            + "|" + Button(view, "Forrige").Enabled + "|" + Button(view, "Neste").Enabled;

        /// <summary>
        /// Written from a timer tick, read by Done once Show has returned.
        /// </summary>
        static Exception _failure;

        /// <summary>
        /// Clears a failure left by an earlier test so it cannot fail this one.
        /// </summary>
        [SetUp]
        public void Reset() { _failure = null; }

        /// <summary>Runs the steps one by one from a timer while the wizard's dialog is open; a failing step
        /// closes the dialog and is reported by Done.</summary>
        static void Script(Form view, params Action[] steps)
        {
            // One step per 100 ms tick gives the dialog time to handle each click before the next
            // step reads it.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            int next = 0;
            timer.Tick += (s, e) =>
            {
                // After the last step the timer stops and nothing more is clicked.
                if (next == steps.Length) { timer.Stop(); return; }
                try { steps[next++](); }
                catch (Exception ex) { timer.Stop(); _failure = ex; view.Close(); }
            };
            timer.Start();
        }

        static T Done<T>(T result)
        {
            // Runs after Show has returned, because Done's argument is evaluated first.
            if (_failure != null) Assert.Fail(_failure.ToString());
            return result;
        }

        [Test]
        public void Wizard_MovesWithTheLabelsAndReportsCompletion()
        {
            var contents = Enumerable.Range(0, 3).Select(i => new Content()).ToArray();
            var pages = contents.Select((c, i) => (IPage)new DefaultPage("p" + i, "Side " + i, () => c)).ToArray();
            var view = new DefaultWizardForm("Veileder", 800, 500);
            var wizard = new Pelbenor.WizardHelper.Wizard(view, pages, FlowLabels.Defaults);
            var seen = new List<string>();
            Script(view,
                () => { seen.Add(State(view)); Button(view, "Neste").PerformClick(); },
                () => { seen.Add(State(view)); Button(view, "Neste").PerformClick(); },
                () => { seen.Add(State(view)); Button(view, "Forrige").PerformClick(); },
                () => { seen.Add(State(view)); Button(view, "Neste").PerformClick(); },
                () => Button(view, "Ferdig").PerformClick());

            Assert.IsTrue(Done(wizard.Show(null)));
            // Page 0 disables back; page 2 relabels close to "Ferdig" and disables next; going
            // back to page 1 restores "Avbryt". The unrecorded fifth step clicks "Ferdig", so Show
            // returns true.
            CollectionAssert.AreEqual(new[] { "Side 0|Avbryt|False|True", "Side 1|Avbryt|True|True", "Side 2|Ferdig|True|False", "Side 1|Avbryt|True|True" }, seen);
            Assert.IsTrue(contents.All(c => c.Flow == wizard));
        }

        [Test]
        public void Wizard_CancelledBeforeTheLastPage_IsNotCompleted()
        {
            var view = new DefaultWizardForm("Veileder", 800, 500);
            var wizard = new Pelbenor.WizardHelper.Wizard(view, new IPage[] { new DefaultPage("a", "Side a", () => new Content()), new DefaultPage("b", "Side b", () => new Content()) }, FlowLabels.Defaults);
            // Cancelling on the first of two pages makes Show return false.
            Script(view, () => Button(view, "Avbryt").PerformClick());
            Assert.IsFalse(Done(wizard.Show(null)));
        }

        [Test]
        public void WizardFlowHandler_RequestsPagesOnDemandAndHandsThemItsFlowControl()
        {
            var pages = new[] { new SelfPage("a"), new SelfPage("b"), new SelfPage("c") };
            var view = new DefaultWizardForm("Veileder", 800, 500);
            var handler = new WizardFlowHandler(view, FlowLabels.Defaults);
            var requested = new List<int>();
            // The handler asks for each page by index; the handler fills in the page and whether
            // it is the last one.
            handler.RequestPage += (s, e) => { requested.Add(e.Index); e.Page = pages[e.Index]; e.IsLastPage = e.Index == 2; };
            handler.SetStartPageIndex(1);
            string backFromLast = null;
            Script(view,
                () => Button(view, "Forrige").PerformClick(),
                () => Button(view, "Neste").PerformClick(),
                () => Button(view, "Neste").PerformClick(),
                () => Button(view, "Forrige").PerformClick(),
                () => { backFromLast = State(view); Button(view, "Neste").PerformClick(); },
                () => Button(view, "Ferdig").PerformClick());

            Assert.IsTrue(Done(handler.Show(null)));
            Assert.AreEqual("Side b|Avbryt|True|True", backFromLast);
            // Start 1, back 0, next 1, next 2, then back to 1 raises no request, and the next move
            // to 2 requests 2 again.
            CollectionAssert.AreEqual(new[] { 1, 0, 1, 2, 2 }, requested);
            // Page a, reached only by moving back, was still handed the handler.
            Assert.IsTrue(pages.All(p => p.Flow == handler));
        }
    }
}
