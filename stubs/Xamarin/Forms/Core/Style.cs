// Stand-in for Xamarin.Forms.Style and Setter: setters give values below local ones (a local value always wins).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public sealed class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType));
        }

        public Type TargetType { get; }

        public Style BasedOn { get; set; }

        public IList<Setter> Setters { get; } = new List<Setter>();

        IEnumerable<Setter> AllSetters()
        {
            if (BasedOn != null)
                foreach (var setter in BasedOn.AllSetters())
                    yield return setter;
            foreach (var setter in Setters)
                yield return setter;
        }

        /// <summary>
        /// Forms throws when the target is not a TargetType; this stub applies the setters to any
        /// target.
        /// </summary>
        internal void Apply(BindableObject target)
        {
            foreach (var setter in AllSetters())
                if (setter.Property != null)
                    target.SetStyleValue(setter.Property, setter.Value);
        }

        internal void Unapply(BindableObject target)
        {
            foreach (var setter in AllSetters())
                if (setter.Property != null)
                    target.ClearStyleValue(setter.Property);
        }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }

        public object Value { get; set; }
    }
}
