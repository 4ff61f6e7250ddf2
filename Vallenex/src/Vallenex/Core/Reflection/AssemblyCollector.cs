using System;
using System.Collections.Generic;
using System.Reflection;

namespace Vallenex.Core.Reflection
{
    /// <summary>
    /// Collects an assembly and, transitively, the referenced assemblies that can be loaded.
    /// </summary>
    public static class AssemblyCollector
    {
        public static List<Assembly> AllReferences(Assembly root)
        {
            var result = new List<Assembly>();
            var seen = new HashSet<string>();
            var pending = new Queue<Assembly>();
            pending.Enqueue(root);
            seen.Add(root.FullName);

            while (pending.Count > 0)
            {
                var assembly = pending.Dequeue();
                result.Add(assembly);
                foreach (var name in assembly.GetReferencedAssemblies())
                {
                    if (!seen.Add(name.FullName))
                        continue;
                    try
                    {
                        pending.Enqueue(Assembly.Load(name));
                    }
                    catch (Exception)
                    {
                        // An assembly that cannot be loaded is left out.
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Finds the methods carrying an attribute in a set of assemblies.
    /// </summary>
    public static class MethodCollector
    {
        public static List<MethodInfo> AllWithAttribute<TAttribute>(IEnumerable<Assembly> assemblies, BindingFlags bindingFlags, bool requiresInstance)
            where TAttribute : Attribute
        {
            var result = new List<MethodInfo>();
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }

                foreach (var type in types)
                {
                    foreach (var method in type.GetMethods(bindingFlags | BindingFlags.DeclaredOnly))
                    {
                        if (method.IsStatic == requiresInstance)
                            continue;
                        if (method.IsDefined(typeof(TAttribute), false))
                            result.Add(method);
                    }
                }
            }
            return result;
        }
    }
}
