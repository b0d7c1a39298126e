using AdoWrapper;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using System;
using System.Runtime.InteropServices;

namespace Pelbenor.NetSync
{
    /// <summary>
    /// Klasse for synkronisering av skjermbilde mot nettsynkroniseringstabellen
    /// </summary>
    public class TaskSync : IDisposable
    {
        private ActivexHelper _axh;

        /// <summary>
        /// Held as object; every member is reached by name through ActivexHelper.
        /// </summary>
        private object _pelbenorSync;
        private bool disposedValue;

        /// <summary>
        /// Ikke vis brukermelding. Vanlige meldinger (Vennligst vent....) blir heller ikke vist
        /// </summary>
        public bool SilentMode { 
            // Each get or set is a call into the COM object; false is the default given to the
            // conversion of the read value.
            get => p_GetPropertyValue("SilentMode", false);
            set => p_SetPropertyValue("SilentMode", value);
        }

        /// <summary>
        /// Setter egenskapen GetMaxKey på synkroniseringsobjektet.
        /// </summary>
        public bool GetMaxKey { set => p_SetPropertyValue("GetMaxKey", value); }

        /// <summary>
        /// Setter eller henter egenskapen NoNrSerie på synkroniseringsobjektet.
        /// </summary>
        public bool NoNrSerie 
        { 
            get => p_GetPropertyValue("NoNrSerie", false);
            set=> p_SetPropertyValue("NoNrSerie", value);
        }

        /// <summary>
        /// Fyller hull i en nummerserie.
        /// </summary>
        public bool FillGaps { set => p_SetPropertyValue("FillGaps", value); }


        public TaskSync()
        {
            _axh = new ActivexHelper();
            object ok = null;

            _axh.CreateObject("pelbenorSyncLib.pelbenorSync", ref _pelbenorSync);

            _axh.CallFunction(_pelbenorSync, "Setup", ref ok, new object[] { PelbenorContextSingleton.Get().GetV3Context()});

            // A null result is treated the same as false, so the constructor throws unless Setup
            // returned true.
            if ( ok == null || (bool)ok==false ) 
            { 
                throw new Exception(p_GetErrorMsg("Feil oppstod ved opprettelse av objekt av typen pelbenorSyncLib.pelbenorSync")); 
            }
        }

        /// <summary>
        /// Henter neste ledige nummer fra nummerserie
        /// </summary>
        /// <param name="name">Nummerseriens navn</param>
        /// <param name="lockType">Låstype</param>
        /// <param name="number">Hvis man allerede har hentet neste ledige nummer</param>
        /// <param name="keyCheck">Tilleggsinformasjon til nummerserien</param>
        /// <returns>Neste ledige nummer</returns>
        public int GetSeries(string name, SyncLockType lockType, int number = 0, string keyCheck = "")
        {
            // Thin wrapper that passes the enum as its integer value.
            return GetSeriesUndefined(name, (int)lockType, number, keyCheck);
        }

        /// <summary>
        /// Henter neste ledige nummer fra nummerserie, med låstype angitt som tall
        /// </summary>
        /// <param name="name">Nummerseriens navn</param>
        /// <param name="lockType">Låstype som tall</param>
        /// <param name="number">Hvis man allerede har hentet neste ledige nummer</param>
        /// <param name="keyCheck">Tilleggsinformasjon til nummerserien</param>
        /// <returns>Neste ledige nummer</returns>
        public int GetSeriesUndefined(string name, int lockType, int number = 0, string keyCheck = "")
        {
            object nretVal = null;
            // A nonzero number is passed on when the caller already has the next free number.
            _axh.CallFunction(_pelbenorSync, "GetSerie", ref nretVal, new object[] { name, lockType, number, keyCheck });

            // Converted with 0 as default, and any result of 0 or less counts as failure. A series
            // therefore never returns 0 or a negative number.
            int retVal = nretVal.ToInt(0);
            if (retVal<=0)
            {
                // The error text is read before SilentMode. The flag passed is the inverse of
                // SilentMode, so with SilentMode = true it is false.
                throw new NetSyncException(p_GetErrorMsg("Feil ved uthenting av neste ledige nummer fra nummerserie"), !SilentMode);
            }

            return retVal;
        }

        /// <summary>
        /// Frigi nummerserie
        /// </summary>
        /// <param name="updateSeries">Om nummerserien skal oppdateres</param>
        /// <param name="sName">Nummerseriens navn</param>
        public void ReleaseSeries(bool updateSeries, string sName = "")
        {
            // An empty name is passed through unchanged to Release.
            _axh.CallMethod(_pelbenorSync, "Release", new object[] { updateSeries, sName });
        }

        #region Protected/private methods

        private string p_GetErrorMsg(string defaultMsg)
        {
            object objVal = null;
            _axh.GetProperty(_pelbenorSync, "m_error", ref objVal);

            string errorMsg = objVal.SafeToString();
            if (string.IsNullOrEmpty(errorMsg))
                errorMsg = defaultMsg;
            return errorMsg;
        }

        private T p_GetPropertyValue<T>(string propName, T defaultValue)
        {
            object val = null;
            _axh.GetProperty(_pelbenorSync, propName, ref val);
            return val.SafeConvert<T>(defaultValue);
        }

        private void p_SetPropertyValue(string propName, object value)
        {
            _axh.SetProperty(_pelbenorSync, propName, value);
        }

        #endregion

        private void p_ReleaseCOMObject()
        {
            try
            {
                if (_pelbenorSync != null)
                {
                    // Release is called with updateSeries false, so disposing frees a held series
                    // without updating it. Exceptions are swallowed, so neither Dispose nor the
                    // finalizer throws.
                    ReleaseSeries(false);
                    Marshal.ReleaseComObject(_pelbenorSync);
                }
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// The disposedValue guard makes release run once, whether reached from Dispose or the
        /// finalizer; disposing is not used.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                p_ReleaseCOMObject();
                disposedValue = true;
            }
        }

        ~TaskSync()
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
