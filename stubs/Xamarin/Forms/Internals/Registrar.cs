// Stand-in for Xamarin.Forms.Internals.Registrar: what the platform's assemblies export (renderers, effects,
// dependencies). stubs/Android's Forms.Init calls RegisterAll; the host asks for the renderer of an element or an effect.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Xamarin.Forms.Internals
{
    public static class Registrar
    {
        static readonly object gate = new object();
        static readonly Dictionary<Type, Type> renderers = new Dictionary<Type, Type>();
        static readonly Dictionary<string, Type> effects = new Dictionary<string, Type>();

        // Reads [assembly: Dependency], [assembly: ExportRenderer] and [assembly: ExportEffect] (with the assembly's
        // [assembly: ResolutionGroupName]; effects of an assembly without a group name are not registered, as in Forms).
        public static void RegisterAll(params Assembly[] assemblies)
        {
            foreach (var assembly in assemblies ?? Array.Empty<Assembly>())
            {
                if (assembly == null)
                    continue;
                foreach (var dependency in assembly.GetCustomAttributes<DependencyAttribute>())
                    if (dependency.Implementor != null)
                        DependencyService.Register(dependency.Implementor);
                foreach (var export in assembly.GetCustomAttributes<ExportRendererAttribute>())
                    RegisterRenderer(export.HandlerType, export.TargetType);
                var group = assembly.GetCustomAttribute<ResolutionGroupNameAttribute>()?.ShortName;
                if (group != null)
                    foreach (var effect in assembly.GetCustomAttributes<ExportEffectAttribute>())
                        RegisterEffect(group + "." + effect.Id, effect.Type);
            }
        }

        public static void RegisterRenderer(Type elementType, Type rendererType)
        {
            if (elementType == null)
                throw new ArgumentNullException(nameof(elementType));
            if (rendererType == null)
                throw new ArgumentNullException(nameof(rendererType));
            lock (gate)
                renderers[elementType] = rendererType;
        }

        public static void RegisterEffect(string resolveId, Type effectType)
        {
            if (resolveId == null)
                throw new ArgumentNullException(nameof(resolveId));
            if (effectType == null)
                throw new ArgumentNullException(nameof(effectType));
            lock (gate)
                effects[resolveId] = effectType;
        }

        // The renderer registered for the element's type or its nearest base type; null when none is.
        public static Type GetRendererType(Type elementType)
        {
            lock (gate)
            {
                for (var type = elementType; type != null; type = type.BaseType)
                    if (renderers.TryGetValue(type, out var renderer))
                        return renderer;
            }
            return null;
        }

        // The effect registered as "Group.Name"; null when none is.
        public static Type GetEffectType(string resolveId)
        {
            if (resolveId == null)
                return null;
            lock (gate)
                return effects.TryGetValue(resolveId, out var effect) ? effect : null;
        }
    }
}
