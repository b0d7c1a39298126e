/*
 * Supplies the TableMapping list for type T that SqlFilterBuilder consumes.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Pelbenor.Mapping
{
    public interface IMappingDataProvider<T>
    {
        List<TableMapping<T>> GetMappingForType();
    }

}
