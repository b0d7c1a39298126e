using System;

namespace Pelbenor.Import.Source.Helpers
{
    /// <summary>The outcome of one server's download: how many files came, or the error that stopped it.</summary>
    public class DownloadResult : EventArgs
    {
        public string ServerDescription { get; set; }
        public int FileCount { get; set; }
        public Exception Error { get; set; }
    }
}
