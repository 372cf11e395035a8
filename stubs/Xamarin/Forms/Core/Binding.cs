// Stand-in for Xamarin.Forms.Binding, BindingBase, BindingMode, IValueConverter and the SetBinding extension.
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime,
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public delegate void CollectionSynchronizationCallback(IEnumerable collection, object context, Action accessMethod, bool writeAccess);

    public abstract class BindingBase
    {
        sealed class Synchronization
        {
            public object Context;
            public CollectionSynchronizationCallback Callback;
        }

        static readonly ConditionalWeakTable<IEnumerable, Synchronization> synchronized = new ConditionalWeakTable<IEnumerable, Synchronization>();

        internal BindingBase()
        {
        }

        /// <summary>
        /// These setters, and the ones on Binding below, accept any change at any time here.
        /// Xamarin.Forms instead throws InvalidOperationException once the binding is applied.
        /// </summary>
        public BindingMode Mode { get; set; }

        public string StringFormat { get; set; }

        public object TargetNullValue { get; set; }

        public object FallbackValue { get; set; }

        // A collection changed on other threads: readers (lists) enter it through the callback.
        public static void EnableCollectionSynchronization(IEnumerable collection, object context, CollectionSynchronizationCallback callback)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            synchronized.AddOrUpdate(collection, new Synchronization { Context = context, Callback = callback });
        }

        internal static void ReadCollection(IEnumerable collection, Action read)
        {
            if (collection != null && synchronized.TryGetValue(collection, out var sync))
                sync.Callback(collection, sync.Context, read, false);
            else
                read();
        }

        internal abstract BindingExpression CreateExpression(BindableObject target, BindableProperty property);
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            // An empty or whitespace path is accepted here and later read as "." by
            // BindingExpression. Xamarin.Forms throws ArgumentException for it.
            Path = path ?? throw new ArgumentNullException(nameof(path));
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; } = SelfPath;

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public object Source { get; set; }

        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property) =>
            new BindingExpression(this, target, property);
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null) =>
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
