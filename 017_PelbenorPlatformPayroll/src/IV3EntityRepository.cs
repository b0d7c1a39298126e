using System.Collections;
using System.Collections.Generic;

namespace Pelbenor.Platform.Payroll
{
    /// <summary>
    /// Reads and saves one kind of local (V3) row, untyped for callers that do not know the row type.
    /// </summary>
    public interface IV3EntityRepository
    {
        object Get(int id);
        IList GetAll();
        IList GetByForeignKey(int fKey);
        void Save(IList entities);
    }

    /// <summary>
    /// The typed form: T is the row's model.
    /// </summary>
    public interface IV3EntityRepository<T> : IV3EntityRepository
    {
        new T Get(int id);
        new List<T> GetAll();
        new List<T> GetByForeignKey(int fKey);
        void Save(List<T> entities);
    }
}
