/*
 * Manages eFaktura activation per customer account through a late-bound COM object, which the
 * constructor creates and gives the V3 context. Activate and deactivate calls share a job number:
 * it starts at zero, and after the first successful call it takes the job number the library last
 * returned, so later calls from the same instance reuse that job. A failed call throws an
 * exception carrying the library's m_error text, or a fixed message when that text is empty. Table
 * checking uses a second, short-lived COM object.
 */
using AdoWrapper;
using System;
using System.Data.SqlClient;
using Pelbenor.BizFactory;
using Pelbenor.Common;
using System.Runtime.InteropServices;
using System.Dynamic;
using Pelbenor.Automation.Logging;

namespace Pelbenor.Automation.MELLARIO.Helpers
{
    class EFakturaHelper : IDisposable
    {
        dynamic _uEfakturaLib;
        int _currentJobID;

        public EFakturaHelper()
        {
            CheckCOMLib();
        }

        public void CheckAndCreateTables()
        {
            dynamic efakturaLib = null;
            try
            {
                ActivexHelper avh = new ActivexHelper();

                // This object is created separately from _uEfakturaLib and is released in finally,
                // so it is freed even when creation or the check throws.
                avh.CreateObject("uf_EfakturaLib.uf_Efaktura", ref efakturaLib);
                if (efakturaLib == null)
                    throw new Exception("Failed to create instance of COM library uf_EfakturaLib.uf_Efaktura");
                // The context is assigned before CheckAndCreateTables, as is also done for the
                // long-lived object.
                efakturaLib.Us = PelbenorContextSingleton.Get().GetV3Context();
                if (!efakturaLib.CheckAndCreateTables())
                {
                    string errorMessage = efakturaLib.m_error;
                    if (string.IsNullOrWhiteSpace(errorMessage))
                        errorMessage = "Uspesifisert feil oppstod ved sjekk på eFaktura tabeller (database)";
                    throw new Exception(errorMessage);
                }
            }
            finally
            {
                if (efakturaLib != null)
                    Marshal.ReleaseComObject(efakturaLib);
            }
        }

        public bool HasLicenceAccess()
        {
            return _uEfakturaLib.HasLicenseAccess();
        }

        public void DeactivateCustomer(int accountNo, string currentCategories)
        {            
            if (!_uEfakturaLib.DeactivateForCustomer(accountNo, _currentJobID, currentCategories))
            {
                string errorMessage = _uEfakturaLib.m_error;
                if (string.IsNullOrEmpty(errorMessage))
                    errorMessage = "Metodekall DeactivateForCustomer til uEfaktura feilet uten spesifisert feilmelding";
                throw new Exception(errorMessage);
            }
            // Example: the first call passes job 0 and the library then reports 42, so every later
            // call passes 42. A failed call throws before this point and leaves the job number
            // unchanged.
            if (_currentJobID == 0)
                _currentJobID = _uEfakturaLib.LastReturnedJobNo;
        }

        public void ActivateCustomer(int accountNo, string eFakturaAddress, string currentCategories)
        {
            
            if (!_uEfakturaLib.ActivateForCustomer(accountNo, eFakturaAddress, _currentJobID, currentCategories))
            {
                string errorMessage = _uEfakturaLib.m_error;
                if (string.IsNullOrEmpty(errorMessage))
                    errorMessage = "Metodekall ActivateForCustomer til uEfaktura feilet uten spesifisert feilmelding";
                throw new Exception(errorMessage);
            }
            if (_currentJobID == 0)
                _currentJobID = _uEfakturaLib.LastReturnedJobNo;
        }

        public void Dispose()
        {
            // Releases only the object created by the constructor.
            if (_uEfakturaLib != null)
                Marshal.ReleaseComObject(_uEfakturaLib);
        }

        void CheckCOMLib()
        {
            // Skips creation when the object already exists.
            if (_uEfakturaLib == null)
            {
                ActivexHelper avh = new ActivexHelper();

                avh.CreateObject("uEFakturaLib.uEfaktura", ref _uEfakturaLib);
                if (_uEfakturaLib == null)
                    throw new Exception("Failed to create instance of COM library uEFakturaLib.uEfaktura");
                _uEfakturaLib.Us = PelbenorContextSingleton.Get().GetV3Context();
            }
        }
    }
}
