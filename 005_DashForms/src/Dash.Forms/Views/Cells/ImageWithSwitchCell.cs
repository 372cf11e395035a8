/*
 * Builds a row with an icon, a title over a date, and a switch pushed to the right edge. No
 * bindings are set, so callers fill Icon, TitleLbl and DateLbl and handle the Switch through the
 * exposed properties.
 */
using Xamarin.Forms;
using Dash.Forms.Helpers;

namespace Dash.Forms.Views.Cells
{
	public class ImageWithSwitchCell : ViewCell
	{
		public Label TitleLbl { get; }
		public Switch Switch { get; }
		public Label DateLbl { get; }
		public FFImageLoading.Forms.CachedImage Icon { get; }

		public ImageWithSwitchCell()
		{
			Icon = new FFImageLoading.Forms.CachedImage()
			{
				WidthRequest = 25,
				HeightRequest = 25
			};

			TitleLbl = new Label
			{
				TextColor = Styles.BlackTextColor,
				FontSize = RuntimePlatform.On(16, new RuntimePlatform.PlatformValue<int>[] { RuntimePlatform.iOS(14) }),
				LineBreakMode = LineBreakMode.TailTruncation,
				FontFamily = Styles.DefaultFontFamily,
			};

			DateLbl = new Label
			{
				TextColor = Styles.Gray3,
				FontSize = RuntimePlatform.On(14, new RuntimePlatform.PlatformValue<int>[] { RuntimePlatform.iOS(12) }),
				FontFamily = Styles.DefaultFontFamily,
			};

			var entryStackLayout = new StackLayout
			{
				Spacing = 1,
				Children = { TitleLbl, DateLbl }
			};

			// Starts toggled on. EndAndExpand takes the leftover row width, so the switch sits at
			// the right end.
			Switch = new Switch { IsToggled = true, HorizontalOptions = LayoutOptions.EndAndExpand };

			var innerLayoutStackLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 25,
				Children = { Icon, entryStackLayout, Switch }
			};

			View = new StackLayout
			{
				Padding = 10,
				Children = { innerLayoutStackLayout } 
			};
		}

	}
}
