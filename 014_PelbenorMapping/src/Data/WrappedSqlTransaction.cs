/*
 * Wraps a SqlTransaction so it can be finished only once, and announces completion through
 * TransactionFinished. Disposing an unfinished wrapper rolls it back before disposing the inner
 * transaction.
 */
using System;
using System.Data.SqlClient;

namespace Pelbenor.Mapping.Data
{
    /// <summary>
    /// Dekker SqlTransaction for å kunne
    /// validere at manuelt kodet kompleks logikk
    /// holdes innafor en samlet transaksjon
    /// </summary>
    public class WrappedSqlTransaction : IPelbenorDBTransaction
    {
        private SqlTransaction _trans;
        /// <summary>
        /// Starts false, so a new wrapper counts as active until Commit, RollBack or Dispose.
        /// </summary>
        bool _isTransFinished;

        public event EventHandler TransactionFinished;

        public bool IsActive
        {
            get { return !_isTransFinished; }
        }

        public SqlTransaction SQLTransReference
        {
            get { return _trans; }
        }

        public WrappedSqlTransaction(SqlTransaction trans)
        {
            _trans = trans;
        }

        public void Commit()
        {
            if (!_isTransFinished)
            {
                // The flag is set before committing, so a second call does nothing and a commit
                // that throws is not retried; the event fires only after a successful commit.
                _isTransFinished = true;
                _trans.Commit();
                TransactionFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RollBack()
        {
            if (!_isTransFinished)
            {
                _isTransFinished = true;
                _trans.Rollback();
                TransactionFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            if (!_isTransFinished)
                RollBack();

            if (_trans != null)
            {
                try
                {
                    _trans.Dispose();
                }
                finally
                {
                    // Cleared even if Dispose throws, so a repeated Dispose skips this block.
                    _trans = null;
                }
            }
        }
    }
}
