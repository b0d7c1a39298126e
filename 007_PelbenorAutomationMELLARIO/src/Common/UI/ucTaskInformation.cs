using System.Windows.Forms;

namespace Pelbenor.Automation.Common.UI
{
    /// <summary>
    /// The information tab of a task in the scheduler: the task's HTML text, with an optional line
    /// of text below it.
    /// </summary>
    public class ucTaskInformation : UserControl, IAutomationCustomControl
    {
        public ucTaskInformation(string html, string title, string footer = "")
        {
            Title = title;
            var browser = new WebBrowser { Dock = DockStyle.Fill, DocumentText = html };
            Controls.Add(browser);
            if (!string.IsNullOrEmpty(footer))
                Controls.Add(new Label { Dock = DockStyle.Bottom, Text = footer });
        }

        public string Title { get; }
    }
}
