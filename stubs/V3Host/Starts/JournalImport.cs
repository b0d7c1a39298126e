// The host's journal entry import: `journal-import` opens Manager's list of the web company's vouchers as a dialog.
using Pelbenor.Platform.UI;

namespace V3Host.Starts
{
    [HostStart("journal-import")]
    public static class JournalImport
    {
        public static int Run(string[] args)
        {
            new Manager().ShowJournalEntryImport(0, true);
            return 0;
        }
    }
}
