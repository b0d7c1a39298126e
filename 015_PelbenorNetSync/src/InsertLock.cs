/*
 * Locks a database table for inserts through a late-bound COM object that ActivexHelper creates by
 * ProgID and calls by member name. InsertLock creates the object, gives it the current V3 context
 * and forwards the lock, release and error text. InsertSession takes the lock in its constructor
 * and releases it on Dispose, so a using block bounds the insert.
 */
using System;
using System.Runtime.InteropServices;
using AdoWrapper;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.NetSync
{
    /// <summary>
    /// An InsertLock encapsulates the COM object pelbenorSyncLib.uInsertLock.
    /// This class enables you to lock a table while new rows are inserted.
    ///</summary>
    public class InsertLock : IDisposable
    {
        private ActivexHelper _axh;

        public string LastErrorMessage => p_GetErrorMsg();

        public bool UseSeparateConnection
        {
            get
            {
                object p = null;
                _axh.GetProperty(_uInsertLock, "UseSeparateConnection", ref p);
                return p != null && (bool)p;
            }
            set
            {
                _axh.SetProperty(_uInsertLock, "UseSeparateConnection", value);
            }
        }

        public InsertLock()
        {
            _axh = new ActivexHelper();
            // CreateObject fills _uInsertLock through the ref argument, and a null value
            // afterwards is treated as a creation failure.
            _axh.CreateObject("pelbenorSyncLib.uInsertLock", ref _uInsertLock);
            if (_uInsertLock == null)
            {
                throw new Exception("Failed to create COM object of type pelbenorSyncLib.uInsertLock");
            }
            // Sets the object's us property by reference to the current V3 context before any lock
            // call uses it.
            _axh.SetRefProperty(_uInsertLock, "us", PelbenorContextSingleton.Get().GetV3Context());
        }

        public bool LockForInsert(string tableName)
        {
            // Inside an active transaction the lock is switched to a separate connection before
            // locking; outside one the current setting is left unchanged.
            if (PelbenorContextSingleton.Get().IsTransActive && !UseSeparateConnection)
            {
                UseSeparateConnection = true;
            }
            object p = null;
            _axh.CallFunction(_uInsertLock, "LockForInsert", ref p, new object[] { tableName });
            // False or a null return means the lock was not obtained, and LastErrorMessage then
            // holds the object's m_error text.
            return p != null && (bool)p;
        }

        public void ReleaseLock()
        {
            _axh.CallMethod(_uInsertLock, "ReleaseLock");
        }

        private string p_GetErrorMsg(string defaultMsg = "")
        {
            object p = null;
            _axh.GetProperty(_uInsertLock, "m_error", ref p);
            // Returns the object's m_error text, or defaultMsg when that text is empty.
            string text = p.SafeToString();
            if (string.IsNullOrEmpty(text))
            {
                text = defaultMsg;
            }
            return text;
        }

        #region IDisposable Support

        private bool disposedValue = false;
        private object _uInsertLock;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The lock is released before the COM reference is freed, because ReleaseLock
                    // still calls into the object.
                    ReleaseLock();
                    if (_uInsertLock != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(_uInsertLock);
                        _uInsertLock = null;
                    }
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion IDisposable Support
    }

    public class InsertSession : IDisposable
    {
        #region IDisposable Support

        private bool disposedValue = false;
        private InsertLock _lock;

        public InsertSession(string tableName)
        {
            _lock = new InsertLock();
            if (!_lock.LockForInsert(tableName))
            {
                string msg = _lock.LastErrorMessage;
                // Error text that is empty or only whitespace is replaced by a Norwegian message
                // naming the table, so the thrown exception is never blank.
                if (string.IsNullOrWhiteSpace(msg))
                {
                    msg = "Opprettelse av ny rad (record) i tabellen " + tableName + " feilet. Metodekall LockForInsert feilet uten at feilmelding ble spesifisert";
                }
                throw new Exception(msg);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls do nothing, so the lock is released at
            // most once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _lock.ReleaseLock();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
