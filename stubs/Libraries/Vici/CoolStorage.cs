// Stand-in for Vici.CoolStorage (not served): the members 008's OnlineClientSyncData uses. An abstract record
// class is mapped to a table with [MapTo]; List(filter) reads the rows through the query handler that the
// program sets (CSConfig.QueryHandler), and fills a generated subclass that implements the abstract properties.
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Reflection.Emit;

namespace Vici.CoolStorage
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MapToAttribute : Attribute
    {
        public MapToAttribute(string tableName) { TableName = tableName; }
        public string TableName { get; }
    }

    public static partial class CSConfig
    {
        /// <summary>Runs a SELECT and returns its rows; set by the program that owns the database connection.</summary>
        public static Func<string, DataTable> QueryHandler { get; set; }
    }

    public abstract partial class CSObject<T, TKey> where T : CSObject<T, TKey>
    {
        private static Type _implementation;

        public static List<T> List(string filter)
        {
            var map = typeof(T).GetCustomAttribute<MapToAttribute>(true);
            if (CSConfig.QueryHandler == null)
                throw new InvalidOperationException("No CoolStorage database is set up");
            var table = CSConfig.QueryHandler("SELECT * FROM " + map.TableName + (string.IsNullOrEmpty(filter) ? "" : " WHERE " + filter));
            var list = new List<T>();
            foreach (DataRow row in table.Rows)
                list.Add(Fill(row));
            return list;
        }

        private static T Fill(DataRow row)
        {
            var item = (T)Activator.CreateInstance(Implementation());
            foreach (DataColumn col in row.Table.Columns)
            {
                var prop = typeof(T).GetProperty(col.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (prop != null && row[col] != DBNull.Value)
                    prop.SetValue(item, Convert.ChangeType(row[col], Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType));
            }
            return item;
        }

        // Builds, once, a subclass of T whose abstract properties are backed by fields.
        private static Type Implementation()
        {
            if (_implementation != null) return _implementation;
            var module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("CS_" + typeof(T).Name), AssemblyBuilderAccess.Run)
                .DefineDynamicModule("CS_" + typeof(T).Name);
            var tb = module.DefineType(typeof(T).Name + "_Impl", TypeAttributes.Public | TypeAttributes.Class, typeof(T));
            foreach (var prop in typeof(T).GetProperties())
            {
                var getter = prop.GetGetMethod();
                if (getter == null || !getter.IsAbstract) continue;
                var field = tb.DefineField("_" + prop.Name, prop.PropertyType, FieldAttributes.Private);
                var attrs = MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName;
                var get = tb.DefineMethod(getter.Name, attrs, prop.PropertyType, Type.EmptyTypes);
                var il = get.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Ldfld, field); il.Emit(OpCodes.Ret);
                tb.DefineMethodOverride(get, getter);
                var setter = prop.GetSetMethod();
                if (setter == null) continue;
                var set = tb.DefineMethod(setter.Name, attrs, null, new[] { prop.PropertyType });
                il = set.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Ldarg_1); il.Emit(OpCodes.Stfld, field); il.Emit(OpCodes.Ret);
                tb.DefineMethodOverride(set, setter);
            }
            return _implementation = tb.CreateType();
        }
    }
}
