// Stand-in for Xamarin.Forms.BindableObject: the property engine. A value comes from (in this order) a local value
// (SetValue or a binding), a style setter, or the property's default; changes raise the property's changed callback
// and PropertyChanged; the BindingContext is inherited from the parent unless it was set on the object itself.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        sealed class Slot
        {
            public object Local;
            public bool HasLocal;
            public bool Inherited;
            public object StyleValue;
            public bool HasStyle;
            public object CreatedDefault;
            public bool HasCreatedDefault;
            public BindingExpression Binding;
        }

        // Local: SetValue; Binding: a binding's push; Style: a setter; Inherited: the parent's BindingContext;
        // Platform: what the platform (renderer, host, the stand-in itself) sets, as SetValueFromRenderer in Forms.
        internal enum ValueSource { Local, Binding, Style, Inherited, Platform }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(
            nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (bindable, oldValue, newValue) => bindable.BindingContextChangedCore());

        /// <summary>
        /// Forms also offers a PropertyChanging event and OnPropertyChanging; this stub has
        /// neither, and only a property's own PropertyChanging callback is raised.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty property, bool create)
        {
            if (!slots.TryGetValue(property, out var slot) && create)
                slots[property] = slot = new Slot();
            return slot;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            var slot = GetSlot(property, false);
            if (slot != null)
            {
                if (slot.HasLocal)
                    return slot.Local;
                if (slot.HasStyle)
                    return slot.StyleValue;
                if (slot.HasCreatedDefault)
                    return slot.CreatedDefault;
            }
            if (property.DefaultValueCreator != null)
            {
                slot = GetSlot(property, true);
                slot.CreatedDefault = property.DefaultValueCreator(this);
                slot.HasCreatedDefault = true;
                return slot.CreatedDefault;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (property.IsReadOnly)
                throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetValueCore(property, value, ValueSource.Local);
        }

        internal void SetValueCore(BindableProperty property, object value, ValueSource source)
        {
            // When conversion fails, Forms logs a warning and leaves the value unchanged for every
            // source; here a null is replaced by Activator.CreateInstance of the return type (0
            // for an int), and any other unconvertible value throws for a local or platform set
            // and is dropped otherwise.
            if (!TypeConversion.TryConvert(ref value, property.ReturnType))
            {
                if (value == null)
                    value = Activator.CreateInstance(property.ReturnType);
                else if (source == ValueSource.Local || source == ValueSource.Platform)
                    throw new ArgumentException($"Value is not valid for {property.PropertyName}: {value}", nameof(value));
                else
                    return;
            }
            // Forms throws ArgumentException on a failed check whatever the source; here only a
            // local or platform set throws, and a value from a binding, style or inheritance is
            // dropped silently.
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
            {
                if (source == ValueSource.Local || source == ValueSource.Platform)
                    throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
                return;
            }
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);

            var slot = GetSlot(property, true);
            if (source == ValueSource.Local && slot.Binding != null &&
                (slot.Binding.Mode == BindingMode.OneWay || slot.Binding.Mode == BindingMode.OneTime))
                RemoveBinding(property);

            ChangeValue(property, () =>
            {
                if (source == ValueSource.Style)
                {
                    slot.StyleValue = value;
                    slot.HasStyle = true;
                }
                else
                {
                    slot.Local = value;
                    slot.HasLocal = true;
                    slot.Inherited = source == ValueSource.Inherited;
                }
            }, source);
        }

        // Applies a change to the stored values and tells everyone who listens when the visible value changed.
        void ChangeValue(BindableProperty property, Action store, ValueSource source)
        {
            var oldValue = GetValue(property);
            store();
            var newValue = GetValue(property);
            var same = property == BindingContextProperty ? ReferenceEquals(oldValue, newValue) : Equals(oldValue, newValue);
            if (same)
                return;

            // (raised once the new value is stored: the stand-in keeps no undo)
            property.PropertyChanging?.Invoke(this, oldValue, newValue);

            var binding = GetSlot(property, false)?.Binding;
            if (binding != null && source != ValueSource.Binding &&
                (binding.Mode == BindingMode.TwoWay || binding.Mode == BindingMode.OneWayToSource))
                binding.ApplyBack();

            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, oldValue, newValue);
        }

        internal void SetStyleValue(BindableProperty property, object value)
        {
            if (!TypeConversion.TryConvert(ref value, property.ReturnType))
                return;
            SetValueCore(property, value, ValueSource.Style);
        }

        internal void ClearStyleValue(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot == null || !slot.HasStyle)
                return;
            ChangeValue(property, () => { slot.HasStyle = false; slot.StyleValue = null; }, ValueSource.Style);
        }

        // A binding that cannot reach its source shows the style's or the default value again.
        internal void ClearBindingValue(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot == null || !slot.HasLocal)
                return;
            ChangeValue(property, () => { slot.HasLocal = false; slot.Local = null; }, ValueSource.Binding);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            var slot = GetSlot(targetProperty, true);
            slot.Binding?.Detach();
            var expression = binding.CreateExpression(this, targetProperty);
            slot.Binding = expression;
            expression.Apply(BindingContext);
        }

        public void RemoveBinding(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot?.Binding == null)
                return;
            slot.Binding.Detach();
            slot.Binding = null;
        }

        // The parent hands its BindingContext down; a context set on the object itself is kept.
        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null)
                return;
            var slot = bindable.GetSlot(BindingContextProperty, true);
            if (slot.HasLocal && !slot.Inherited)
                return;
            bindable.SetValueCore(BindingContextProperty, value, ValueSource.Inherited);
        }

        void BindingContextChangedCore()
        {
            var context = BindingContext;
            foreach (var entry in slots.ToArray())
            {
                if (entry.Key != BindingContextProperty && entry.Value.Binding != null)
                    entry.Value.Binding.Apply(context);
            }
            OnBindingContextChanged();
        }

        /// <summary>
        /// Empty here, whereas Forms' version raises BindingContextChanged, an event this stub
        /// lacks; overrides that call base notify no one.
        /// </summary>
        protected virtual void OnBindingContextChanged()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
