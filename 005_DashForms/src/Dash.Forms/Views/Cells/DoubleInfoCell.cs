/*
 * Builds a list cell with two equal columns and a gray separator under them. The left column shows
 * a title and a value, both bound by property name to BaseFooter.Title and BaseFooter.Value
 * through a LocalizedTextConverter. The right column shows the fixed ConnectingFlight text above
 * the bound ConnectionFlight value. All bindings resolve against whatever BindingContext the list
 * assigns, so the cell works with any object that has those three property names.
 */
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    /// <summary>
    /// The connecting-gate footer of a flight, shown beside the connecting flight: two <see cref="InfoCell"/>-like columns.
    /// </summary>
    public class DoubleInfoCell : ViewCell
    {
        /// <summary>
        /// Static, so every cell shares one converter instance; only the two left-column bindings
        /// pass through it.
        /// </summary>
        private static readonly IValueConverter TextConverter = new LocalizedTextConverter();

        public DoubleInfoCell()
        {
            var gateTitleLbl = new Label
            {
                Style = Styles.BlackBoldLabelStyle,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };

            var gateLbl = new Label
            {
                Style = Styles.BlackLightLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var flightTitleLbl = new Label
            {
                Style = Styles.BlackBoldLabelStyle,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = LocalizedStrings.ConnectingFlight
            };

            var flightLbl = new Label
            {
                Style = Styles.BlackLightLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Asks for the width ScreenHelper reports for the screen, so the line is requested
            // across the whole row rather than sized to its content.
            var separator = new BoxView
            {
                Margin = new Thickness(0, 10, 0, 0),
                Style = Styles.GrayHorizontalSeparator,
                WidthRequest = ScreenHelper.Instance.Width
            };

            // Two star columns split the available width equally, with 10 between them; each
            // column receives a title-over-value stack.
            var columns = new Grid
            {
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            // Column 0, row 0 gets the gate pair; the next line puts the connecting-flight pair in
            // column 1 of the same row.
            columns.Children.Add(new StackLayout { Spacing = 5, Children = { gateTitleLbl, gateLbl } }, 0, 0);
            columns.Children.Add(new StackLayout { Spacing = 5, Children = { flightTitleLbl, flightLbl } }, 1, 0);

            View = new StackLayout
            {
                Padding = new Thickness(0, 10, 0, 0),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { columns, separator }
            };

            // The names come from nameof, so renaming the BaseFooter properties keeps these paths
            // in step.
            gateTitleLbl.SetBinding(Label.TextProperty, nameof(BaseFooter.Title), BindingMode.Default, TextConverter);
            gateLbl.SetBinding(Label.TextProperty, nameof(BaseFooter.Value), BindingMode.Default, TextConverter);
            // No converter here, so the connecting flight is shown exactly as bound, and a null
            // value leaves the label empty.
            flightLbl.SetBinding(Label.TextProperty, nameof(BaseFooter.ConnectionFlight));
        }
    }
}
