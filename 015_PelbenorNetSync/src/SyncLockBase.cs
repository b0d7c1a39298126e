using Pelbenor.Mapping.Data;
using System;

namespace Pelbenor.NetSync
{
    /// <summary>
    /// Base for locks held in the net-sync table through the host's sync object, by a TaskLockSlim.
    /// A subclass sets the connection it works on and calls StartLocking; the lock is held until
    /// ReleaseLock or Dispose. The host takes the user from the current context.
    /// </summary>
    public abstract class SyncLockBase : IDisposable
    {
        /// <summary>Maks antall millisekunder å vente på at en annen brukers lås av samme type skal frigis</summary>
        private const int LockTimeoutMS = 5000;

        protected IPelbenorDBConnection _con;
        private TaskLockSlim _lock;

        protected void StartLocking(int lockType, string description, int userID, string userName)
        {
            _lock = new TaskLockSlim((SyncLockType)lockType, description, LockTimeoutMS);
        }

        public void ReleaseLock()
        {
            _lock?.Dispose();
            _lock = null;
        }

        public void Dispose()
        {
            ReleaseLock();
        }
    }
}
