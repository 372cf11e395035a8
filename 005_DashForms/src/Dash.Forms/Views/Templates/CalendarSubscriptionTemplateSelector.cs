using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;

using Xamarin.Forms;

namespace Dash.Forms.Views.Templates
{
    /// <summary>
    /// A data template selector to control which data templates are used for viewing any
    /// given item in the "Shared Calendars" view.
    /// </summary>
    public class CalendarSubscriptionTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The current context's view model.
        /// </summary>
        private readonly CalendarSubscriptionViewModel _viewModel;

        /// <summary>
        /// The data template used for calendar subscription entries.
        /// </summary>
        private readonly DataTemplate _calendarSubscriptionDataTemplate;

        /// <summary>
        /// A data template for an empty view state indicator.
        /// </summary>
        private readonly DataTemplate _noResultsTemplate;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarSubscriptionTemplateSelector"/> class.
        /// </summary>
        /// <param name="viewModel">The current context's view model.</param>
        public CalendarSubscriptionTemplateSelector(CalendarSubscriptionViewModel viewModel)
        {
            _viewModel = viewModel;
            // Each template wraps a factory, so every realized row gets its own cell instance.
            _calendarSubscriptionDataTemplate = new DataTemplate(CreateCell);
            _noResultsTemplate = new DataTemplate(CreateNoResultsCell);
        }

        /// <inheritdoc />
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Null items, items of other types and the shared Empty setting all fall through to
            // the no-results template. Only a real setting gets a subscription cell.
            if (item is CalendarSubscriptionSetting setting && setting != CalendarSubscriptionSetting.Empty)
            {
                return _calendarSubscriptionDataTemplate;
            }

            return _noResultsTemplate;
        }

        /// <summary>
        /// Creates a <see cref="SharedCalendarCell"/>.
        /// </summary>
        /// <returns>A new shared calendar cell.</returns>
        private Cell CreateCell()
        {
            // The list view assigns each row's item as the cell's binding context, so the Email
            // binding below resolves against that row's setting.
            var cell = new SharedCalendarCell(_viewModel) { BindingContext = _viewModel.Settings };

            cell.RecipientLabel.SetBinding(Label.TextProperty, nameof(CalendarSubscriptionSetting.Email), BindingMode.OneWay);

            return cell;
        }

        /// <summary>
        /// Creates a view cell for when there are no results.
        /// </summary>
        /// <returns>The cell to display when there are no results for this section.</returns>
        private static Cell CreateNoResultsCell()
        {
            // The icon is hidden and the title centered so the message stands alone in the row.
            var noResultsCell = new TextIconCell { };
            noResultsCell.IconLbl.IsVisible = false;
            noResultsCell.TitleLbl.HorizontalTextAlignment = TextAlignment.Center;
            noResultsCell.TitleLbl.Text = LocalizedStrings.NoResults;

            return noResultsCell;
        }
    }
}
