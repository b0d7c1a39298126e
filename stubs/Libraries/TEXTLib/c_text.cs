// Stand-in for the host's text-table library TEXTLib (COM interop, not served): the dividers of its text data,
// the same ones Pelbenor.Common.CTextInterop.CText reads and writes.
namespace TEXTLib
{
    public class c_text
    {
        public string TextdataRowDivider { get; set; } = "\u0005";
        public string TextdataColumnDivider { get; set; } = "\u0006";
    }
}
