/*
 * Converts an object value to a requested Type through a single method.
 */
using System;

namespace Pelbenor.Mapping
{
    public interface ISafeTypeConverter
    {
        object SafeConvert(object value, Type dataType);
    }
}
