/*
 * Disposable transaction handle that reports whether it is active and can commit or roll back.
 */
using System;

namespace Pelbenor.Mapping
{
    public interface IPelbenorDBTransaction : IDisposable
    {
        bool IsActive { get;}
        void RollBack();

        void Commit();
    }

}
