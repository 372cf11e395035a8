/*
 * Builds a banner: a cover image with an optional semi-transparent tint, layered under a centered
 * title and an optional detail line, followed by a badge image pulled up over the banner's lower
 * edge. The constructor flags are fixed at creation, and callers fill the image sources and label
 * texts through the exposed properties afterwards.
 */
using Dash.Forms.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views.Controls
{
    public class ImageBanner : StackLayout
    {
        public CachedImage BackgroundImg { get; }

        public Label Title { get; }

        public Label Detail { get; }

        public CachedImage BadgeImg { get; }

		#region Constructors
		public ImageBanner(bool hasDetail, bool hasTint)
		{
			this.VerticalOptions = LayoutOptions.Fill;
			this.Spacing = 0;

			// parentGrid stacks the image layer and the text layer in cell 0,0, while childGrid
			// stacks the image and the tint; in each grid the child added later draws on top.
			Grid parentGrid = new Grid();
			Grid childGrid = new Grid();

			this.BackgroundImg = new CachedImage
			{
				Aspect = Aspect.AspectFill,
				HeightRequest = Dash.Forms.Helpers.Styles.BannerImageSize,
				LoadingPlaceholder = "im_imageoverlay.png",
			};

			BoxView viewOverlayTint = new BoxView
			{
				BackgroundColor = Color.FromRgba(0, 99, 164, 150),
                IsVisible = hasTint,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			childGrid.Children.Add(this.BackgroundImg, 0, 0);
			childGrid.Children.Add(viewOverlayTint, 0, 0);

			this.Title = new Label
			{
				FontSize = Styles.CustomFontSize.Title,
				Style = Styles.TitleImageStyle,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			this.Detail = new Label()
			{
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				Style = Styles.TitleImageStyle,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			var viewboxOptions = new StackLayout
			{
				Spacing = 5,
				VerticalOptions = LayoutOptions.Center,
				Children = { this.Title }
			};

            // Detail is always created, but without hasDetail it is never added, so text set on it
            // stays invisible.
            if(hasDetail)
            {
                viewboxOptions.Children.Add(this.Detail);
            }

			parentGrid.Children.Add(childGrid, 0, 0);
			parentGrid.Children.Add(viewboxOptions, 0, 0);

			// TranslationY moves the badge 35 units up after layout, so it overlaps the banner
			// without changing the stack's measured height.
			this.BadgeImg = new CachedImage()
			{
				Source = "im_badges_hotel.png",
				TranslationY = -35,
			};

			this.Children.Add(parentGrid);
			this.Children.Add(this.BadgeImg);
		}
		#endregion
	}
}
