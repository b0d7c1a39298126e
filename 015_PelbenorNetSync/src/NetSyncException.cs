using System;

namespace Pelbenor.NetSync
{
    /// <summary>
    /// A lock or number could not be had. messageShown tells whether the user has already been shown the
    /// message (UserSync after the user answers No, TaskSync when the sync object is not silent).
    /// </summary>
    public class NetSyncException : Exception
    {
        public bool MessageShown { get; }

        public NetSyncException(string message, bool messageShown) : base(message)
        {
            MessageShown = messageShown;
        }
    }
}
