/*
 * A no-op transaction: Commit, RollBack and Dispose do nothing, and IsActive is always false.
 */
using Pelbenor.Mapping.Data;

namespace Pelbenor.Mapping.SQL
{
    public class DummyTransaction : IPelbenorDBTransaction
    {
        public bool IsActive { get { return false; } }

        public void Commit()
        {
        }
        public void Dispose()
        {
        }

        public void RollBack()
        {
        }
    }
}
