using Dash.Data.Models.Dto;
using Dash.Forms.ViewModels;
using Dash.Forms.ValueConverters;
using Dash.Forms.Views.Cells;
using Xamarin.Forms;
using Dash.Common.Localization.Resources;

namespace Dash.Forms.Views.Templates
{
    /// <summary>
    /// A data template selector to control which data templates are used for viewing any
    /// given item in the newspage listview.
    /// </summary>
    public class NewsDataTemplateSelector: DataTemplateSelector
    {
        /// <summary>
        /// A data template for a displaying one news item.
        /// </summary>
        private readonly DataTemplate _newsItemDataTemplate;

        /// <summary>
        /// A data template for the empty news item. Used of no news exists for the selected category.
        /// </summary>
        private readonly DataTemplate _emptyCategoryDataTemplate;

        /// <summary>
        /// The value converter used to convert datetime to a date string.
        /// </summary>
        private readonly IValueConverter _dateConverter = new FuncConverter<System.DateTime, string>(NewsPageViewModel.FormatDateTime);

        /// <summary>
        /// Initializes a new instance of the <see cref="NewsDataTemplateSelector"/> class.
        /// </summary>
        public NewsDataTemplateSelector()
        {
            // Both templates wrap factories, so each realized row gets a fresh cell.
            _newsItemDataTemplate = new DataTemplate(CreateNewsItemCell);
            _emptyCategoryDataTemplate = new DataTemplate(CreateNewsEmptyCell);
        }

        /// <inheritdoc />
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var newsItem = item as NewsItem;

            if (newsItem != null)
            {
                // A news item with both title and content empty serves as the empty-category
                // placeholder. Null and other types land there too.
                if (!string.IsNullOrEmpty(newsItem.Title) || !string.IsNullOrEmpty(newsItem.Content))
                {
                    return _newsItemDataTemplate;
                }
            }

            return _emptyCategoryDataTemplate;
        }

        /// <summary>
        /// Creates a <see cref="NoNewsCell"/> for no news.
        /// </summary>
        /// <returns>The cell to display when there are no news for the selected category.</returns>
        private static NoNewsCell CreateNewsEmptyCell()
        {
            // The placeholder text is fixed and does not depend on the bound item.
            return new NoNewsCell { TextLabel = { Text = LocalizedStrings.NoNews } };
        }

        /// <summary>
        /// Creates a <see cref="NewsItemCell"/>. The cell includes a title label, publish date label and content label.
        /// </summary>
        /// <returns>A news item cell.</returns>
        private NewsItemCell CreateNewsItemCell()
        {
            var cell = new NewsItemCell();

            cell.TitleLbl.SetBinding(Label.TextProperty, nameof(NewsItem.Title), BindingMode.Default);
            cell.ContentLbl.SetBinding(Label.TextProperty, nameof(NewsItem.Content), BindingMode.Default);
            // Dates go through the view model's FormatDateTime, so this list formats them the same
            // way as the view model. PublishDate must be a DateTime for the converter.
            cell.PublishDateLbl.SetBinding(Label.TextProperty, nameof(NewsItem.PublishDate), BindingMode.Default, _dateConverter);

            return cell;
        }
    }
}
