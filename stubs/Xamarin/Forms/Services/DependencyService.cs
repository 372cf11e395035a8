// Stand-in for Xamarin.Forms.DependencyService: implementations come from Register (or from [assembly: Dependency]
// through Internals.Registrar.RegisterAll); Get answers null when nothing implements the type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public static class DependencyService
    {
        static readonly object gate = new object();
        static readonly List<Type> implementors = new List<Type>();
        static readonly Dictionary<Type, Type> explicitImplementations = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> globalInstances = new Dictionary<Type, object>();

        /// <summary>
        /// Get scans no assemblies itself, so only types passed to Register can answer;
        /// Xamarin.Forms scans the loaded assemblies for [assembly: Dependency] attributes the
        /// first time it is used.
        /// </summary>
        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            Type implementation;
            lock (gate)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && globalInstances.TryGetValue(typeof(T), out var existing))
                    return (T)existing;
                if (!explicitImplementations.TryGetValue(typeof(T), out implementation))
                    implementation = implementors.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            }
            if (implementation == null)
                return null;
            var created = (T)Activator.CreateInstance(implementation, nonPublic: true);
            if (fetchTarget == DependencyFetchTarget.NewInstance)
                return created;
            lock (gate)
            {
                if (globalInstances.TryGetValue(typeof(T), out var raced))
                    return (T)raced;
                globalInstances[typeof(T)] = created;
            }
            return created;
        }

        public static void Register<T>() where T : class => Register(typeof(T));

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (gate)
            {
                explicitImplementations[typeof(T)] = typeof(TImpl);
                globalInstances.Remove(typeof(T));
            }
        }

        internal static void Register(Type implementor)
        {
            lock (gate)
            {
                if (!implementors.Contains(implementor))
                    implementors.Add(implementor);
            }
        }
    }
}
