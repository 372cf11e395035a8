// Stand-in for Xamarin.Forms' binding expression: follows a path ("." , "Name" or "A.B") from the binding's source
// (the target's BindingContext unless Binding.Source is set), listens to INotifyPropertyChanged on every step,
// converts (IValueConverter, StringFormat, type coercion) and writes back for TwoWay/OneWayToSource.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    internal sealed class BindingExpression
    {
        static readonly ConcurrentDictionary<(Type, string), PropertyInfo> properties = new ConcurrentDictionary<(Type, string), PropertyInfo>();

        readonly Binding binding;
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly string[] parts;
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> listening =
            new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object context;
        bool attached;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        {
            this.binding = binding;
            this.target = target;
            this.property = property;
            Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
            var path = (binding.Path ?? Binding.SelfPath).Trim();
            // Only dotted property names are understood here. A Xamarin.Forms path such as
            // Items[0] also holds indexers; this split makes "Items[0]" a property name that
            // FindProperty never finds, so the path does not resolve.
            parts = path == Binding.SelfPath || path.Length == 0
                ? Array.Empty<string>()
                : path.Split('.').Select(p => p.Trim()).ToArray();
        }

        public BindingMode Mode { get; }

        bool IsSelf => parts.Length == 0;

        // (Re)binds to a new context and pushes the value.
        public void Apply(object bindingContext)
        {
            // As in Forms, a binding set while there is no context (and no Source) waits for one: nothing is converted.
            if (!attached && binding.Source == null && bindingContext == null)
                return;
            attached = true;
            context = binding.Source ?? bindingContext;
            Refresh();
        }

        public void Detach()
        {
            attached = false;
            StopListening();
        }

        void StopListening()
        {
            foreach (var (source, handler) in listening)
                source.PropertyChanged -= handler;
            listening.Clear();
        }

        void Refresh()
        {
            if (!attached)
                return;
            StopListening();
            var resolved = Resolve(Mode != BindingMode.OneTime, out var value);
            if (Mode == BindingMode.OneWayToSource)
            {
                ApplyBack();
                return;
            }
            if (resolved)
                PushToTarget(value);
            else if (binding.FallbackValue != null)
                target.SetValueCore(property, binding.FallbackValue, BindableObject.ValueSource.Binding);
            else
                target.ClearBindingValue(property);
        }

        // Walks the path; listens on each object on the way when asked.
        bool Resolve(bool listen, out object value)
        {
            value = context;
            if (IsSelf)
                return true;
            for (var i = 0; i < parts.Length; i++)
            {
                if (value == null)
                    return false;
                if (listen && value is INotifyPropertyChanged notifying)
                    Listen(notifying, parts[i]);
                var info = FindProperty(value.GetType(), parts[i]);
                if (info == null || !info.CanRead)
                    return false;
                value = info.GetValue(value);
            }
            return true;
        }

        void Listen(INotifyPropertyChanged source, string name)
        {
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                    MainThreadGate.Run(Refresh);
            };
            // The handler is a strong subscription, so the source keeps this expression and its
            // target reachable until StopListening runs. Xamarin.Forms listens through weak
            // proxies instead.
            source.PropertyChanged += handler;
            listening.Add((source, handler));
        }

        void PushToTarget(object value)
        {
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (ReferenceEquals(value, BindableProperty.UnsetValue))
            {
                target.ClearBindingValue(property);
                return;
            }
            if (!string.IsNullOrWhiteSpace(binding.StringFormat) &&
                (property.ReturnType == typeof(string) || property.ReturnType == typeof(object)))
                value = string.Format(CultureInfo.CurrentCulture, binding.StringFormat, value);
            if (value == null && binding.TargetNullValue != null)
                value = binding.TargetNullValue;
            target.SetValueCore(property, value, BindableObject.ValueSource.Binding);
        }

        // Target → source (TwoWay, OneWayToSource).
        public void ApplyBack()
        {
            if (!attached || IsSelf)
                return;
            object owner = context;
            for (var i = 0; i < parts.Length - 1 && owner != null; i++)
                owner = FindProperty(owner.GetType(), parts[i])?.GetValue(owner);
            if (owner == null)
                return;
            var info = FindProperty(owner.GetType(), parts[parts.Length - 1]);
            if (info == null || info.SetMethod == null || !info.SetMethod.IsPublic)
                return;
            var value = target.GetValue(property);
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, info.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (ReferenceEquals(value, BindableProperty.UnsetValue) || !TypeConversion.TryConvert(ref value, info.PropertyType))
                return;
            if (Equals(info.GetValue(owner), value))
                return;
            info.SetValue(owner, value);
        }

        // The most derived public instance property of that name (also through interfaces).
        internal static PropertyInfo FindProperty(Type type, string name) =>
            properties.GetOrAdd((type, name), key =>
            {
                var (t, n) = key;
                var candidates = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.Name == n && p.GetIndexParameters().Length == 0)
                    .ToList();
                if (candidates.Count == 0)
                    candidates = t.GetInterfaces()
                        .SelectMany(i => i.GetProperties())
                        .Where(p => p.Name == n && p.GetIndexParameters().Length == 0)
                        .ToList();
                return candidates
                    .OrderByDescending(p => Depth(p.DeclaringType))
                    .FirstOrDefault();
            });

        static int Depth(Type type)
        {
            var depth = 0;
            for (var t = type; t != null; t = t.BaseType)
                depth++;
            return depth;
        }

        // One reading of a binding against an object (Picker.ItemDisplayBinding).
        internal static object Evaluate(BindingBase bindingBase, object source)
        {
            if (!(bindingBase is Binding b))
                return source;
            var value = source;
            var path = (b.Path ?? Binding.SelfPath).Trim();
            if (path != Binding.SelfPath && path.Length > 0)
            {
                foreach (var part in path.Split('.'))
                {
                    if (value == null)
                        return null;
                    value = FindProperty(value.GetType(), part.Trim())?.GetValue(value);
                }
            }
            if (b.Converter != null)
                value = b.Converter.Convert(value, typeof(string), b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!string.IsNullOrWhiteSpace(b.StringFormat))
                value = string.Format(CultureInfo.CurrentCulture, b.StringFormat, value);
            return value;
        }
    }
}
