/*
 * Wraps a transaction on a dynamic database object, starting one unless one is already active. A
 * single flag marks it settled; Commit, RollBack and Dispose act only while it is unset, so the
 * first call wins and Dispose rolls back a transaction still open.
 */
using System;
using Pelbenor.BizFactory;

namespace Pelbenor.Mapping.Data
{
    public class PelbenorDBTransaction : IPelbenorDBTransaction, IDisposable
    {
        dynamic _udbRef;
        bool _isTransHandled = false;

        public bool IsActive => !_isTransHandled;

        public PelbenorDBTransaction() : this(PelbenorContextSingleton.Get().GetV3Context()) { }

        public PelbenorDBTransaction(dynamic usObject)
        {
            if(usObject == null)
            {
                throw new ArgumentNullException("Can not create/start transaction. Us object missing (null)");
            }

            // An already active transaction is left alone: the instance starts settled, so none of
            // its methods touch it.
            if (usObject.db.TransActive)
            {
                this._isTransHandled = true;
                return;
            }
            if (usObject == null)
            {
                throw new Exception("Failed to create PelbenorDBTransaction. Us-object is missing (null)");
            }
            _udbRef = usObject.db;
            // A false result from beginTransEx also leaves the instance settled.
            _isTransHandled = !_udbRef.beginTransEx("PelbenorDBTransaction");
        }


        public void Commit()
        {
            if (!_isTransHandled)
            {
                // Set before committing, so a commit that throws is not rolled back later by
                // Dispose.
                this._isTransHandled = true;
                _udbRef.committrans();
            }
        }


        public void RollBack()
        {
            if (!_isTransHandled)
            {
                this._isTransHandled = true;
                _udbRef.rollback();
            }
        }

        public void Dispose()
        {
            if (!_isTransHandled)
            {
                RollBack();
            }
        }
    }
}
