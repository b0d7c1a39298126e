/*
 * Takes a general sync lock described by free text, either for the current context user over a new
 * V3 shared connection or for a given connection and user.
 */
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping.Data;
using Pelbenor.BizFactory;

namespace Pelbenor.NetSync
{
    public class SyncLock : SyncLockBase
    {
        public SyncLock(SyncLockType lockType, string lockDesc) :
            this(new V3SharedConnection(),
                lockType,
                lockDesc,
                PelbenorContextSingleton.Get().CurrentUserName,
                PELBENORConvert.ToInt(PelbenorContextSingleton.Get().CurrentUserId, 0))
        {
        }
        public SyncLock(IPelbenorDBConnection con, SyncLockType lockType, string lockDesc, string userName, int userID)
        {
            _con = con;
            // A connection inside an active transaction is replaced by a new one before locking.
            if (_con.IsTransActive)
            {
                _con = _con.CreateNewConnection();
            }
            StartLocking((int)lockType, lockDesc, userID, userName);
        }
    }
}
