/*
 * Implements IPelbenorUserSync without doing any locking: both lock methods return true whatever
 * key, register or flags they get, and ReleaseSync and Dispose do nothing.
 */
using Pelbenor.Common.HelpLib;

namespace Pelbenor.NetSync
{
    public class DummyUserSync : IPelbenorUserSync
    {
        public bool LockEntity(int key, UserSyncRegister register, bool silent = true, bool autoReleaseCurrent = true)
        {
            return true;
        }
        public bool SafeLockEntity(int key, UserSyncRegister register, bool silent = true, bool autoReleaseCurrent = true)
        {
            return true;
        }
        public void ReleaseSync()
        {
        }
        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
