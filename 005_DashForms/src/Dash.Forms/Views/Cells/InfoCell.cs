/*
 * Builds a centered title-over-value cell whose two labels bind to the Title and Value properties
 * of the cell's BindingContext, with a full-width separator below them.
 */
using Xamarin.Forms;
using Dash.Forms.Helpers;

namespace Dash.Forms.Views.Cells
{
	public class InfoCell : ViewCell
	{
		public Label Title { get; }
		public Label Detail { get; }
		public BoxView Separator { get; }


		public InfoCell()
		{
			var titleLbl = new Label
			{
				Style = Styles.BlackBoldLabelStyle,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.Center
			};

			Title = titleLbl;

			var detailLbl = new Label
			{
				Style = Styles.BlackLightLabelStyle,
				HorizontalTextAlignment = TextAlignment.Center
			};

			Detail = detailLbl;

			var separator = new BoxView
			{
				Margin = new Thickness(0, 10, 0, 0),
				Style = Styles.GrayHorizontalSeparator,
				WidthRequest = ScreenHelper.Instance.Width
			};

			// Title, Detail and Separator expose the same instances placed in the layout, so
			// changes made through them show on screen.
			Separator = separator;

			var stackLayout = new StackLayout
			{
				Padding = new Thickness(0, 10, 0, 0),
				Spacing = 5,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { titleLbl, detailLbl, separator }
			};

			// The bindings resolve by property name at runtime, so a context lacking Title or
			// Value leaves that label empty.
			titleLbl.SetBinding(Label.TextProperty, "Title");
			detailLbl.SetBinding(Label.TextProperty, "Value");

			View = stackLayout;
		}
	}
}
