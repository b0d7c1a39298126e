using Pelbenor.BizFactory;
using Pelbenor.Common.CTextInterop;

namespace Pelbenor.Common.Layouts
{
    /// <summary>
    /// A host layout (screen texts, lists) by name and type, as the host's standard library hands it out
    /// (us.stdlib.getlayout): a text table, read as CText. An unknown layout is empty.
    /// </summary>
    public class PELBENORLayout : CText
    {
        public PELBENORLayout(string layname, string laytype)
        {
            dynamic us = PelbenorContextSingleton.Get().GetV3Context();
            TextData = (string)us.stdlib.getlayout(layname, laytype);
        }
    }
}
