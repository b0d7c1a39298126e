// Stand-in for the host's net-sync component (pelbenorSyncLib.pelbenorSync): task locks and numbers taken
// from a series under a lock. A lock is a row of c..NettSync (type, the taker's key); it is granted when no
// earlier row of its type is left. GetSerie takes the series' lock, hands out its next number (c..NrSerie)
// and Release writes the following number back when asked. SilentMode, GetMaxKey, NoNrSerie and FillGaps
// are kept as set; the stand-in shows no messages and always numbers from the series.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using AdoWrapper;

namespace V3Host.Components
{
    [ProgId("pelbenorSyncLib.pelbenorSync")]
    public class pelbenorSync
    {
        private US _us;
        private string _serieKey, _serieName;
        private int _serieLockType, _serieNumber;

        public string m_error { get; set; } = "";
        public bool SilentMode { get; set; }
        public bool GetMaxKey { get; set; }
        public bool NoNrSerie { get; set; }
        public bool FillGaps { get; set; }

        private Connection Con => _us.db.connection1;
        private string C => $"pelbenor_{_us.Client}..";
        private static KeyValuePair<string, object> P(string name, object value) => new KeyValuePair<string, object>(name, value);

        private T Run<T>(Func<T> action, T onError)
        {
            m_error = "";
            try { return action(); }
            catch (Exception ex) { m_error = ex.Message; return onError; }
        }

        public bool Setup(object us)
        {
            _us = us as US;
            m_error = _us == null ? "Setup: the host's context object is missing" : "";
            return _us != null;
        }

        public bool ActivateLock(int lockType, string key, string description) => Run(() =>
        {
            Con.Execute($"INSERT INTO {C}NettSync (LockType, LockKey, Description, UserName, Stamp) VALUES (@t, @k, @d, @u, @s)",
                P("@t", lockType), P("@k", key), P("@d", description), P("@u", _us.UserName), P("@s", DateTime.Now));
            return true;
        }, false);

        /// <summary>Waits until no lock of the type taken before this key's is left; false (m_error says by whom) on timeout.</summary>
        public bool AwaitLockRelease(int lockType, int timeoutMS, string key) => Run(() =>
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMS);
            while (true)
            {
                object holder = Con.Scalar($"SELECT UserName FROM {C}NettSync WHERE LockType = @t AND ID < (SELECT MIN(ID) FROM {C}NettSync WHERE LockKey = @k) ORDER BY ID",
                    P("@t", lockType), P("@k", key));
                if (holder == null)
                    return true;
                if (DateTime.Now >= until)
                {
                    m_error = $"Lås av type {lockType} holdes av {holder}";
                    return false;
                }
                Thread.Sleep(50);
            }
        }, false);

        public bool DeActivateLock(int lockType, string key) => Run(() =>
        {
            Con.Execute($"DELETE FROM {C}NettSync WHERE LockType = @t AND LockKey = @k", P("@t", lockType), P("@k", key));
            return true;
        }, false);

        /// <summary>The series' next number (or number, when the caller has one already), held under the lock until Release.</summary>
        public int GetSerie(string name, int lockType, int number, string keyCheck) => Run(() =>
        {
            string key = Guid.NewGuid().ToString();
            if (!ActivateLock(lockType, key, "nummerserie " + name))
                return 0;
            if (!AwaitLockRelease(lockType, 5000, key))
            {
                string busy = m_error;
                DeActivateLock(lockType, key);
                m_error = busy;
                return 0;
            }
            object next = Con.Scalar($"SELECT Neste FROM {C}NrSerie WHERE Navn = @n", P("@n", name));
            if (next == null)
            {
                DeActivateLock(lockType, key);
                m_error = "Fant ikke nummerserie " + name;
                return 0;
            }
            _serieKey = key; _serieName = name; _serieLockType = lockType;
            return _serieNumber = number > 0 ? number : Convert.ToInt32(next);
        }, 0);

        public void Release(bool updateSeries, string name)
        {
            if (_serieKey == null)
                return;
            Run(() =>
            {
                if (updateSeries)
                    Con.Execute($"UPDATE {C}NrSerie SET Neste = @next WHERE Navn = @n AND Neste <= @num",
                        P("@next", _serieNumber + 1), P("@n", string.IsNullOrEmpty(name) ? _serieName : name), P("@num", _serieNumber));
                return DeActivateLock(_serieLockType, _serieKey);
            }, false);
            _serieKey = null;
        }
    }
}
