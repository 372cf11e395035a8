/*
 * Shows a list of items for the user to pick one, optionally grouped under headers, and hands the
 * picked item to a command. The constructor builds a PickerPageViewModel from the items, format,
 * format arguments and command, then binds the list's rows to its Items. Each row's text comes
 * from the view model's FormatDisplayText through a converter. When the view model reports grouped
 * items, grouping is turned on and headers show each group's Key. A selection is cleared at once
 * so the same row can be picked again, and then the command runs.
 */
using System.Linq;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public class PickerPage<TElement> : BaseBackNavBarContentPage
    {
        /// <summary>
        /// Resolves to the property name "Key" of IGrouping; both the group display binding and the
        /// header title bind to it.
        /// </summary>
        private const string GROUPING_KEY_PATH = nameof(IGrouping<string, TElement>.Key);

        private readonly PickerPageViewModel<TElement> _vm;
        private readonly IValueConverter _displayTextFormatConverter;
        private readonly IValueConverter _textUppercaseConverter = new TextUppercaseConverter();

        public PickerPage(
            string title,
            int selectedIndex,
            System.Collections.Generic.IEnumerable<TElement> items,
            string format,
            string[] formatArguments,
            System.Windows.Input.ICommand itemSelected) :
            base(title, selectedIndex)
        {
            _vm = new PickerPageViewModel<TElement>(items, format, formatArguments, itemSelected);
            // Wraps FormatDisplayText so each row's bound item is passed through it; it needs _vm,
            // so it must come after the line above.
            _displayTextFormatConverter = new FuncConverter<object, string>(_vm.FormatDisplayText);

            BindingContext = _vm;

            // Grouped lists take their caching strategy from the platform helper; ungrouped lists
            // always recycle elements.
            var listView = new ListView(_vm.ItemsAreGrouped ? RuntimePlatform.GetGroupedListViewCachingStrategy() : ListViewCachingStrategy.RecycleElement)
            {
                IsGroupingEnabled = _vm.ItemsAreGrouped,
                ItemTemplate = new DataTemplate(CreateTextCell),
                BindingContext = _vm
            };

            if (_vm.ItemsAreGrouped)
            {
                // Group display text is the key in uppercase.
                listView.GroupDisplayBinding = new Binding(GROUPING_KEY_PATH, BindingMode.OneWay, _textUppercaseConverter);
                listView.GroupHeaderTemplate = new DataTemplate(CreateHeaderCell);
            }

            // Binds by path to the view model's Items property, which is the BindingContext set
            // just above.
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Items", BindingMode.OneWay);
            listView.ItemSelected += OnItemSelected;

            MainView.Content = listView;
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null)
            {
                // Setting SelectedItem to null raises ItemSelected again with a null item, so the
                // handler is detached first; otherwise the command would also run with null.
                listView.ItemSelected -= OnItemSelected;
                listView.SelectedItem = null;
                listView.ItemSelected += OnItemSelected;
            }

            // Runs even when the sender is not a ListView, with whatever item the event carried.
            _vm.ItemSelectedCommand.Execute(e.SelectedItem);
        }

        private Cell CreateHeaderCell()
        {
            // The ListView replaces this context with each group, so Key resolves on the group;
            // unlike GroupDisplayBinding this title is not uppercased.
            var cell = new SimpleCell
            {
                BindingContext = _vm.Items,
                Title =
                {
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = Styles.TitleFontFamily
                }
            };
            cell.Title.SetBinding(Label.TextProperty, new Binding(GROUPING_KEY_PATH));

            cell.Arrow.IsVisible = false;

            return cell;
        }

        private SimpleCell CreateTextCell()
        {
            var cell = new SimpleCell
            {
                BindingContext = _vm.Items
            };
            // The "." path binds the whole item, which the converter turns into display text.
            cell.Title.SetBinding(Label.TextProperty, ".", BindingMode.OneWay, _displayTextFormatConverter);

            cell.Arrow.IsVisible = false;

            return cell;
        }
    }
}
