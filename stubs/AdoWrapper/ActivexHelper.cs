// Stand-in for the in-house ADO wrapper's ActivexHelper (late-bound COM over the host's components):
// CreateObject finds the loaded class whose [ProgId] or full name is the ProgID, and the property and
// method helpers reach members by name through reflection (case-insensitive, as COM's IDispatch).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace AdoWrapper
{
    public class ActivexHelper
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.OptionalParamBinding;

        public string LastError { get; private set; }

        private static Type Find(string progId)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var hit = types.FirstOrDefault(t => t.IsClass && !t.IsAbstract &&
                    (string.Equals(t.GetCustomAttribute<ProgIdAttribute>()?.Value, progId, StringComparison.OrdinalIgnoreCase)
                     || string.Equals(t.FullName, progId, StringComparison.OrdinalIgnoreCase)));
                if (hit != null) return hit;
            }
            return null;
        }

        /// <summary>Loads the assemblies in the program's folder that are not loaded yet.</summary>
        private static void LoadFolder()
        {
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
            foreach (var f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
                if (!loaded.Contains(Path.GetFileNameWithoutExtension(f)))
                    try { Assembly.LoadFrom(f); } catch (Exception) { /* not a .NET assembly */ }
        }

        private bool Try(Action action)
        {
            try { action(); LastError = null; return true; }
            catch (Exception e) { LastError = (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message; return false; }
        }

        public bool CreateObject(string progId, ref object obj)
        {
            object created = null;
            bool ok = Try(() =>
            {
                Type t = Find(progId);
                // A ProgID resolves here only to a .NET class in the loaded assemblies or in the
                // program's folder; the registry of COM classes that a real COM CreateObject looks
                // up is never consulted.
                if (t == null) { LoadFolder(); t = Find(progId); }
                created = Activator.CreateInstance(t ?? throw new TypeLoadException("No class registered for ProgID " + progId));
            });
            obj = created;
            return ok;
        }

        public bool GetProperty(object o, string name, ref object value)
        {
            object res = null;
            bool ok = Try(() => res = o.GetType().InvokeMember(name, Any | BindingFlags.GetProperty | BindingFlags.GetField, null, o, null));
            value = res;
            return ok;
        }

        public bool SetProperty(object o, string name, object value) =>
            Try(() => o.GetType().InvokeMember(name, Any | BindingFlags.SetProperty | BindingFlags.SetField, null, o, new[] { value }));

        /// <summary>COM's property put by reference; the same assignment for .NET classes.</summary>
        public bool SetRefProperty(object o, string name, object value) => SetProperty(o, name, value);

        public bool CallFunction(object o, string name, ref object result, params object[] args)
        {
            object res = null;
            bool ok = Try(() => res = o.GetType().InvokeMember(name, Any | BindingFlags.InvokeMethod, null, o, args));
            result = res;
            return ok;
        }

        public bool CallMethod(object o, string name, params object[] args)
        {
            object ignored = null;
            return CallFunction(o, name, ref ignored, args);
        }
    }
}
