// Headless stand-in: what the Objective-C runtime does by name here is done by reflection: a selector finds the
// [Export]/[Action] method of a target, a [Register] name finds the class.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
    public static class Messaging
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> methods = new ConcurrentDictionary<(Type, string), MethodInfo>();
        static readonly ConcurrentDictionary<string, Type> classes = new ConcurrentDictionary<string, Type>();

        /// <summary>The method of the type (or its bases) exported under the selector, or null.</summary>
        public static MethodInfo Find(Type type, string selector)
        {
            if (type == null || string.IsNullOrEmpty(selector))
            {
                return null;
            }
            return methods.GetOrAdd((type, selector), key =>
            {
                for (var t = key.Item1; t != null; t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(All))
                    {
                        if (m.GetCustomAttributes<ExportAttribute>(true).Any(a => a.Selector == key.Item2))
                        {
                            return m.IsVirtual ? GetMostDerived(key.Item1, m) : m;
                        }
                    }
                }
                return null;
            });
        }

        static MethodInfo GetMostDerived(Type type, MethodInfo m)
        {
            var baseDef = m.GetBaseDefinition();
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var c in t.GetMethods(All))
                {
                    if (c.IsVirtual && c.GetBaseDefinition() == baseDef)
                    {
                        return c;
                    }
                }
            }
            return m;
        }

        /// <summary>True if the target has a method for the selector.</summary>
        public static bool Responds(object target, string selector) => target != null && Find(target.GetType(), selector) != null;

        /// <summary>Calls the target's method for the selector with as many of the arguments as it takes.</summary>
        public static object Send(object target, string selector, params object[] args)
        {
            var m = target == null ? null : Find(target.GetType(), selector);
            // A null target returns null, as a message to nil does, but a target with no method
            // for the selector also returns null here, where the Objective-C runtime raises
            // NSInvalidArgumentException for an unrecognized selector.
            if (m == null)
            {
                return null;
            }
            var ps = m.GetParameters();
            var pass = new object[ps.Length];
            for (var i = 0; i < ps.Length && i < args.Length; i++)
            {
                pass[i] = args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i]) ? null : args[i];
            }
            try
            {
                return m.Invoke(target, pass);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>The class registered under the name ([Register]) or, failing that, a class of that name.</summary>
        public static Type FindClass(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (classes.TryGetValue(name, out var known))
            {
                return known;
            }
            var found = Lookup(name);
            if (found != null)
            {
                classes[name] = found;
            }
            return found;
        }

        static bool referencesLoaded;

        /// <summary>Loads the assemblies the program references (a class named only in a nib may be in one not loaded yet).</summary>
        static void LoadReferences()
        {
            if (referencesLoaded)
            {
                return;
            }
            referencesLoaded = true;
            var seen = new System.Collections.Generic.HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var pending = new System.Collections.Generic.Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            while (pending.Count > 0)
            {
                foreach (var r in pending.Dequeue().GetReferencedAssemblies())
                {
                    if (r.Name.StartsWith("System", StringComparison.Ordinal) || r.Name.StartsWith("Microsoft", StringComparison.Ordinal)
                        || r.Name == "netstandard" || r.Name == "mscorlib" || !seen.Add(r.Name))
                    {
                        continue;
                    }
                    try
                    {
                        pending.Enqueue(Assembly.Load(r));
                    }
                    catch (Exception e) when (e is System.IO.IOException || e is BadImageFormatException)
                    {
                    }
                }
            }
        }

        static bool folderLoaded;

        /// <summary>Loads the other assemblies beside the program (one that nothing references by code).</summary>
        static void LoadFolder()
        {
            if (folderLoaded)
            {
                return;
            }
            folderLoaded = true;
            var loaded = new System.Collections.Generic.HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            foreach (var file in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                var name = System.IO.Path.GetFileNameWithoutExtension(file);
                if (loaded.Contains(name) || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
                    || name.StartsWith("xunit", StringComparison.Ordinal) || name.StartsWith("SixLabors", StringComparison.Ordinal))
                {
                    continue;
                }
                try
                {
                    Assembly.LoadFrom(file);
                }
                catch (Exception e) when (e is System.IO.IOException || e is BadImageFormatException)
                {
                }
            }
        }

        static Type Lookup(string n)
        {
            LoadReferences();
            return Search(n) ?? (LoadFolderThen(n));
        }

        static Type LoadFolderThen(string n)
        {
            if (folderLoaded)
            {
                return null;
            }
            LoadFolder();
            return Search(n);
        }

        static Type Search(string n)
        {
            {
                Type plain = null;
                Type own = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.IsDynamic)
                    {
                        continue;
                    }
                    Type[] types;
                    try
                    {
                        types = asm.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }
                    foreach (var t in types)
                    {
                        if (!typeof(NSObject).IsAssignableFrom(t))
                        {
                            continue;
                        }
                        var reg = t.GetCustomAttribute<RegisterAttribute>(false);
                        if (reg != null && reg.Name == n)
                        {
                            if (asm != typeof(NSObject).Assembly)
                            {
                                return t;
                            }
                            own = own ?? t;
                        }
                        if (t.Name == n)
                        {
                            if (asm == typeof(NSObject).Assembly)
                            {
                                own = own ?? t;
                            }
                            else
                            {
                                plain = plain ?? t;
                            }
                        }
                    }
                }
                return plain ?? own;
            }
        }
    }
}
