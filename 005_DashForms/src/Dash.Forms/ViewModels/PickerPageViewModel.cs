/*
 * Holds the data for a generic picker list. It stores the items, works out once whether TElement
 * is an IGrouping so the view can show groups, and builds each row's text. That text comes from a
 * format string whose placeholders are filled with named properties read from the item by
 * reflection. Selection is handed on to a command the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public class PickerPageViewModel<TElement> : BaseViewModel
    {
        private readonly ICommand _itemSelected;

        public PickerPageViewModel(IEnumerable<TElement> items, string format, string[] formatArguments, ICommand itemSelected)
        {
            Items = new ObservableRangeCollection<TElement>(items);
            Format = format;
            FormatArguments = formatArguments;

            _itemSelected = itemSelected;
            ItemSelectedCommand = new Command(ExecuteItemSelected);
            // Depends only on TElement, so it is worked out once per instance, at construction.
            ItemsAreGrouped = GenericParameterImplementsIGrouping();
        }

        private void ExecuteItemSelected(object obj)
        {
            _itemSelected?.Execute(obj);
        }

        private static readonly Type _typeofIGrouping = typeof(IGrouping<,>);

        /// <summary>
        /// True when TElement is itself a closed IGrouping interface, or implements one. Example:
        /// IGrouping&lt;string,int&gt; gives true, and List&lt;int&gt; gives false.
        /// </summary>
        private static bool GenericParameterImplementsIGrouping()
        {
            var tInfo = typeof(TElement);
            var tInfoIsGenericIGrouping = TypeIsGenericIGrouping(tInfo);
            var tInfoImplementsIGrouping = !tInfoIsGenericIGrouping && tInfo.GetInterfaces().Any(TypeIsGenericIGrouping);
            return tInfoIsGenericIGrouping || tInfoImplementsIGrouping;
        }

        private static bool TypeIsGenericIGrouping(Type type) => type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == _typeofIGrouping;

        public string Format
        {
            get => _format;
            set => SetProperty(ref _format, value);
        }
        private string _format;

        public string[] FormatArguments
        {
            get => _formatArguments;
            // Null is stored as an empty array, so readers never see a null array.
            set => SetProperty(ref _formatArguments, value ?? new string[] { });
        }
        private string[] _formatArguments = new string[] { };

        public Command ItemSelectedCommand { get; }

        public ObservableRangeCollection<TElement> Items { get; }

        public bool ItemsAreGrouped { get; }

        /// <summary>
        /// Example: Format "{0} ({1})", FormatArguments ["Name","Code"], and an item with Name
        /// "Oslo" and Code "OSL" give "Oslo (OSL)". A null item gives zero values, and "{0}" then
        /// throws FormatException. ToString of null is null, so the result is an empty string.
        /// </summary>
        public string FormatDisplayText(object item)
        {
            string result;

            if (!string.IsNullOrEmpty(Format))
            {
                try
                {
                    var propertyValues = GetPropertyValuesForFormatArguments(item);
                    result = string.Format(Format, propertyValues);
                }
                catch (FormatException)
                {
                    // when the format supplied is invalid
                    result = item?.ToString();
                }
            }
            else
            {
                result = item?.ToString();
            }

            return result ?? string.Empty;
        }

        /// <summary>
        /// Values are ordered by each property's position in FormatArguments, and gaps are closed.
        /// Example: names ["Name","Missing","Code"] give indices 0 and 2. The array becomes [Name,
        /// Code], so {1} receives Code. Array.IndexOf returns the first position, so a repeated
        /// name is filled only once.
        /// </summary>
        private string[] GetPropertyValuesForFormatArguments(object item)
        {
            var result = new string[] { };

            if (item != null)
            {
                var vals = new Dictionary<int, string>();
                var itemType = item.GetType();
                if (FormatArguments != null && FormatArguments.Length > 0)
                {
                    foreach (var property in itemType.GetProperties())
                    {
                        if ((FormatArguments ?? new string[] { }).Contains(property.Name))
                        {
                            var idx = Array.IndexOf(FormatArguments, property.Name);
                            if (!vals.ContainsKey(idx))
                            {
                                // Named properties must be strings. The cast throws for other
                                // types, and FormatDisplayText catches only FormatException.
                                vals.Add(idx, (string)property.GetValue(item, null));
                            }
                        }
                    }
                }
                result = vals.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value).ToArray();
            }

            return result;
        }
    }
}
