/*
 * Builds a white invoice row with a bold title on top and, beneath it, the travel date on the left
 * and the PNR locator right-aligned on the same line. No bindings are set, so callers fill the
 * three exposed labels.
 */
using Xamarin.Forms;
using Dash.Forms.Helpers;

namespace Dash.Forms.Views.Cells
{
	public class InvoiceCell : ViewCell
	{
		public Label TitleLabel { get; }
		public Label PnrLocatorLabel { get; }
		public Label TravelDateLabel { get; }
		public InvoiceCell()
		{
			TitleLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				TextColor = Styles.BlackTextColor,
				FontFamily = Styles.DefaultFontFamily,
			};

			PnrLocatorLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.End,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				TextColor = Styles.GrayTextColor,
				FontFamily = Styles.DefaultFontFamily,
			};

			TravelDateLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = Styles.BlackTextColor,
				FontFamily = Styles.DefaultFontFamily,
			};

			// Both labels use FillAndExpand and share the leftover row width. The End text
			// alignment of PnrLocatorLabel pushes its text to the right edge of its share.
			var travelDateStackLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { TravelDateLabel, PnrLocatorLabel }
			};

			// Horizontal padding of 15 and vertical padding of 5 inset the content from the cell
			// edges. The white background is set on this layout, not on the cell.
			var titleStackLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.White,
				Spacing = 5,
				Padding = new Thickness(15, 5),
				Children = { TitleLabel, travelDateStackLayout }
			};

			View = titleStackLayout;
		}
	}
}
