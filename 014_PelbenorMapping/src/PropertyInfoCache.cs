/*
 * Caches, per type, the public properties whose type is a value type or string, so reflection runs
 * once per type under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Pelbenor.Mapping {
  public class PropertyInfoCache {

    /// <summary>
    /// A plain static Dictionary; every access locks on the dictionary itself.
    /// </summary>
    private static Dictionary<Type, PropertyInfo[]> _propInfoCache = new Dictionary<Type, PropertyInfo[]>();

    public static PropertyInfo[] GetValueTypeProperties(Type objType) {

      lock (_propInfoCache) {
        if (!_propInfoCache.ContainsKey(objType)) {
          // Nullable<T> properties are kept because Nullable is a struct; reference-typed
          // properties other than string are dropped.
          _propInfoCache[objType] = objType.GetProperties().Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string)).ToArray();
        }

        return _propInfoCache[objType];
      }
    }
  }
}
