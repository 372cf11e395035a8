using Dash.Data.Models.Dto;
using Dash.Forms.ValueConverters;
using Dash.Forms.Views.Cells;
using Xamarin.Forms;

namespace Dash.Forms.Views.Templates
{
    /// <summary>
    /// A data template selector to control which data templates are used for viewing any
    /// given footer item.
    /// </summary>
    public class FooterTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The data template used for traditional footers.
        /// </summary>
        private readonly DataTemplate _footerDataTemplate;

        /// <summary>
        /// The data template used for double footers.
        /// </summary>
        private readonly DataTemplate _doubleFooterDecisionDataTemplate;

        /// <summary>
        /// The data template used for the hotel amenities.
        /// </summary>
        private readonly DataTemplate _hotelAmenityDataTemplate;

        /// <summary>
        /// Converter to change the information color if it is clickable.
        /// </summary>
        private readonly IValueConverter _booleanToColorConverter = new BooleanToColorConverter(Helpers.Styles.LinkColor, Helpers.Styles.BlackTextColor);

        /// <summary>
        /// Converter to localize the text if needed.
        /// </summary>
        private readonly IValueConverter _localizationConverter = new LocalizedTextConverter();

        public FooterTemplateSelector()
        {
            _footerDataTemplate = new DataTemplate(CreateFooterCell);
            // This template is built from the type, so DoubleInfoCell sets up its own bindings
            // rather than having them applied here.
            _doubleFooterDecisionDataTemplate = new DataTemplate(typeof(DoubleInfoCell));
            _hotelAmenityDataTemplate = new DataTemplate(CreateHotelAmenityCell);
        }

        /// <inheritdoc />
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A direct cast throws for any item that is not a BaseFooter. Null passes the cast and
            // gets the plain footer.
            var footerItem = (BaseFooter)item;

            if (footerItem != null)
            {
                // Keys are matched exactly and case-sensitively. Any other key uses the plain
                // footer template.
                switch (footerItem.Key)
                {
                    case "connectingGate":
                        return _doubleFooterDecisionDataTemplate;
                    case "amenities":
                        return _hotelAmenityDataTemplate;
                }
            }

            return _footerDataTemplate;
        }

        /// <summary>
        /// Creates a <see cref="InfoCell"/> for basic footer information.
        /// </summary>
        /// <returns>A new info cell for trip footer information.</returns>
        private Cell CreateFooterCell()
        {
            var cell = new InfoCell { };

            // Title and value go through the localization converter, so either may be shown
            // localized.
            cell.Title.SetBinding(Label.TextProperty, nameof(BaseFooter.Title), BindingMode.Default, _localizationConverter);
            cell.Detail.SetBinding(Label.TextProperty, nameof(BaseFooter.Value), BindingMode.Default, _localizationConverter);
            // Actionable picks the detail text color, either the link color or the black text
            // color.
            cell.Detail.SetBinding(Label.TextColorProperty, nameof(BaseFooter.Actionable), BindingMode.Default, _booleanToColorConverter);

            return cell;
        }

        private Cell CreateHotelAmenityCell()
        {
            var cell = new InfoCell { };

            // Amenity titles and values bypass the localization converter and are shown as given.
            cell.Title.SetBinding(Label.TextProperty, nameof(BaseFooter.Title), BindingMode.Default);
            cell.Detail.SetBinding(Label.TextProperty, nameof(BaseFooter.Value), BindingMode.Default);

            return cell;
        }
    }
}
