/*
 * Holds a cross-user task lock through a late-bound COM synchronization object for as long as an
 * instance lives. The constructor creates the object, runs Setup with the current context,
 * activates a lock under a new GUID, then waits for other holders to release it. Any failure
 * throws; a wait timeout first deactivates the lock. Dispose or the finalizer deactivates a
 * still-active lock and releases the COM object. Error text comes from the object's m_error,
 * falling back to a default.
 */
using AdoWrapper;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Pelbenor.NetSync
{
    /// <summary>
    /// Klasse for synkronisering av skjermbilde mot nettsynkroniseringstabellen
    /// </summary>
    public class TaskLockSlim : IDisposable
    {
        private ActivexHelper _axh;

        /// <summary>
        /// Declared dynamic, so member names such as ActivateLock and m_error are resolved only at
        /// run time.
        /// </summary>
        private dynamic _pelbenorSync;
        private string _instanceGUID;
        /// <summary>
        /// Zero means no active lock, and ReleaseLock resets it to zero, so a second release does
        /// nothing.
        /// </summary>
        private int _activeLockType;
        private bool disposedValue;

        /// <summary>
        /// Oppretting av lås via COM-objekt.
        /// </summary>
        /// <param name="lockType">Låstype</param>
        /// <param name="lockDescription">Beskrivelse av låsen</param>
        /// <param name="timeoutMS">Maks antall millisekunder å vente på at en annen lås skal frigis</param>
        public TaskLockSlim(SyncLockType lockType, string lockDescription, int timeoutMS)
        {
            _axh = new ActivexHelper();
            _axh.CreateObject("pelbenorSyncLib.pelbenorSync", ref _pelbenorSync);

            if ( !_pelbenorSync.Setup(PelbenorContextSingleton.Get().GetV3Context()) ) 
            { 
                throw new Exception(p_GetErrorMsg("Feil oppstod ved kall til Setup() på objekt av typen pelbenorSyncLib.pelbenorSync")); 
            }
            // This GUID identifies this instance's lock in ActivateLock, AwaitLockRelease and
            // DeActivateLock.
            _instanceGUID = Guid.NewGuid().ToString();

            if (!_pelbenorSync.ActivateLock((int)lockType, _instanceGUID, lockDescription))
            { 
                throw new Exception($"Failed to activate lock of type {lockType} with full description {lockDescription}. Errormessage:{p_GetErrorMsg("Not specified")}");  
            }
            // Set only after activation succeeds, so a failed activation leaves 0 and nothing to
            // deactivate.
            _activeLockType = (int)lockType;

            if ( !_pelbenorSync.AwaitLockRelease((int)lockType, timeoutMS, _instanceGUID ) ) 
            {
                // The lock is deactivated here because a throwing constructor leaves the caller no
                // instance to dispose.
                ReleaseLock();
                throw new NetSyncException($"Opprettelse av nettsynkronisering lås feilet. Oppgave type {(int)lockType} - {lockDescription} er i bruk av en annen bruker. Prøv igjen om noen minutter", false );
            }
        }

        private void ReleaseLock()
        {
            if ( _pelbenorSync != null && _activeLockType!=0)
            {
                try
                {
                    _pelbenorSync.DeActivateLock(_activeLockType, _instanceGUID);
                    _activeLockType = 0;
                }
                catch (Exception z)
                {
                    // The error is logged rather than rethrown, so disposal continues;
                    // _activeLockType then stays nonzero.
                    PELBENORHelper.LogException(new StackFrame(), z);
                }
            }
        }

        private string p_GetErrorMsg(string defaultMsg)
        {
            string errorMsg = _pelbenorSync.m_error;
            if (string.IsNullOrEmpty(errorMsg))
                errorMsg = defaultMsg;
            return errorMsg;
        }

        private void p_ReleaseCOMObject()
        {
            try
            {
                if (_pelbenorSync != null)
                {
                    ReleaseLock();
                    // The lock is released first because deactivation needs the COM object still
                    // alive.
                    Marshal.ReleaseComObject(_pelbenorSync);
                }
            }
            catch (Exception)
            { }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                p_ReleaseCOMObject();
                disposedValue = true;
            }
        }

        ~TaskLockSlim()
        {
            // Ikke endre denne koden. Plasser opprydningskode i metoden "Dispose(bool disposing)".
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Denne koden legges til for å implementere det valgbare finaliseringsmønsteret.
            GC.SuppressFinalize(this);
        }
    }
}
