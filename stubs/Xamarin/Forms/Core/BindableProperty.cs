// Stand-in for Xamarin.Forms.BindableProperty: the description of a property that the engine in BindableObject stores.
using System;

namespace Xamarin.Forms
{
    /// <summary>
    /// In Forms, CreateReadOnly is public and returns a BindablePropertyKey, and values are set
    /// through that key. Here read-only properties are plain BindableProperty objects made by an
    /// internal CreateReadOnly, with no key.
    /// </summary>
    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);

        public delegate object CoerceValueDelegate(BindableObject bindable, object value);

        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        // What a converter returns to say "no value".
        public static readonly object UnsetValue = new object();

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsReadOnly = isReadOnly;

            // A null (or differently typed) default on a value type falls back to default(T) or is converted.
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !TypeConversion.TryConvert(ref defaultValue, returnType))
                throw new ArgumentException($"Default value of {propertyName} is not a {returnType.Name}", nameof(defaultValue));
            // Forms throws for any non-null default that is not already an instance of the return
            // type, such as an int 0 on a double property. This stub first tries
            // TypeConversion.TryConvert and throws only if that fails.
            DefaultValue = defaultValue;
        }

        public string PropertyName { get; }

        public Type ReturnType { get; }

        public Type DeclaringType { get; }

        public object DefaultValue { get; }

        public BindingMode DefaultBindingMode { get; }

        public bool IsReadOnly { get; }

        internal ValidateValueDelegate ValidateValue { get; }

        internal BindingPropertyChangedDelegate PropertyChanged { get; }

        internal BindingPropertyChangingDelegate PropertyChanging { get; }

        internal CoerceValueDelegate CoerceValue { get; }

        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged,
                propertyChanging, coerceValue, defaultValueCreator);

        // Properties only the stand-in itself sets (Width, Height, ScrollX…).
        internal static BindableProperty CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingPropertyChangedDelegate propertyChanged = null) =>
            new BindableProperty(propertyName, returnType, declaringType, defaultValue, BindingMode.OneWayToSource, null,
                propertyChanged, null, null, null, true);

        public override string ToString() => $"{DeclaringType?.Name}.{PropertyName}";
    }
}
