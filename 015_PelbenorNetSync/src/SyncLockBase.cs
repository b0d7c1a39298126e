using AdoWrapper;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping.Data;
using System;
using System.Diagnostics;

namespace Pelbenor.NetSync
{
    /// <summary>
    /// Base for locks held in the net-sync table through the host's sync object
    /// (pelbenorSyncLib.pelbenorSync), as TaskLockSlim does. A subclass sets the connection it works on
    /// and calls StartLocking; the lock is held until ReleaseLock or Dispose.
    /// </summary>
    public abstract class SyncLockBase : IDisposable
    {
        /// <summary>Maks antall millisekunder å vente på at en annen brukers lås av samme type skal frigis</summary>
        private const int LockTimeoutMS = 5000;

        protected IPelbenorDBConnection _con;
        private dynamic _pelbenorSync;
        private string _instanceGUID;
        private int _activeLockType;

        protected void StartLocking(int lockType, string description, int userID, string userName)
        {
            object sync = null;
            new ActivexHelper().CreateObject("pelbenorSyncLib.pelbenorSync", ref sync);
            _pelbenorSync = sync;
            if (!_pelbenorSync.Setup(PelbenorContextSingleton.Get().GetV3Context()))
            {
                throw new Exception("Feil oppstod ved kall til Setup() på objekt av typen pelbenorSyncLib.pelbenorSync. " + _pelbenorSync.m_error);
            }
            _instanceGUID = Guid.NewGuid().ToString();
            if (!_pelbenorSync.ActivateLock(lockType, _instanceGUID, description))
            {
                throw new Exception($"Failed to activate lock of type {lockType} with full description {description} for {userName} ({userID}). Errormessage:{_pelbenorSync.m_error}");
            }
            _activeLockType = lockType;
            if (!_pelbenorSync.AwaitLockRelease(lockType, LockTimeoutMS, _instanceGUID))
            {
                string holder = _pelbenorSync.m_error;
                ReleaseLock();
                throw new NetSyncException($"Opprettelse av nettsynkronisering lås feilet. Oppgave type {lockType} - {description} er i bruk av en annen bruker ({holder}). Prøv igjen om noen minutter", false);
            }
        }

        public void ReleaseLock()
        {
            if (_pelbenorSync != null && _activeLockType != 0)
            {
                try
                {
                    _pelbenorSync.DeActivateLock(_activeLockType, _instanceGUID);
                    _activeLockType = 0;
                }
                catch (Exception z)
                {
                    PELBENORHelper.LogException(new StackFrame(), z);
                }
            }
        }

        public void Dispose()
        {
            ReleaseLock();
        }
    }
}
