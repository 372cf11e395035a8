// Stand-in for the assembly attributes Xamarin.Forms scans: Dependency, ExportRenderer, ExportEffect and
// ResolutionGroupName (read by Internals.Registrar.RegisterAll).
using System;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        internal Type Implementor { get; }
    }

    // As in Forms: the first type is the element, the second its renderer.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            HandlerType = handler;
            TargetType = target;
        }

        internal Type HandlerType { get; }

        internal Type TargetType { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportEffectAttribute : Attribute
    {
        public ExportEffectAttribute(Type effectType, string uniqueName)
        {
            if (uniqueName == null || uniqueName.Contains("."))
                throw new ArgumentException("uniqueName must be not be null or contain a .", nameof(uniqueName));
            Type = effectType;
            Id = uniqueName;
        }

        internal string Id { get; }

        internal Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResolutionGroupNameAttribute : Attribute
    {
        public ResolutionGroupNameAttribute(string name)
        {
            ShortName = name;
        }

        internal string ShortName { get; }
    }
}
