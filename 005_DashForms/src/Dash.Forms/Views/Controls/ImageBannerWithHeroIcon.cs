/*
 * Builds a banner variant whose text row puts an icon between two single-line titles, over a cover
 * image with an optional semi-transparent tint and above a detail line. The badge image is always
 * created but is attached below the banner only when hasBadge is set. hasBlur only toggles the
 * tint's visibility. Callers set image sources and label texts through the exposed properties
 * after construction.
 */
using Dash.Forms.Effects;
using Dash.Forms.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views.Controls
{
    public class ImageBannerWithHeroIcon : StackLayout
    {
        public CachedImage BackgroundImg { get;  }

        public Label FirstTitle { get; }

        public Label SecondTitle { get; }

        public Label Detail { get; }

        public CachedImage BadgeImg { get; }

        public CachedImage HeroIcon { get; }

        #region Constructors
        public ImageBannerWithHeroIcon(bool hasBadge, bool hasBlur)
        {
            this.VerticalOptions = LayoutOptions.Fill;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.Spacing = 0;

            Grid parentGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            Grid childGrid = new Grid();
            
            this.BackgroundImg = new CachedImage
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                HeightRequest = Dash.Forms.Helpers.Styles.BannerImageSize,
                LoadingPlaceholder = "im_imageoverlay.png",
            };

            // An alpha of 150 out of 255 lets the background image show through the tint. The tint
            // covers the whole cell because it shares cell 0,0 with the image.
            BoxView viewOverlayTint = new BoxView
            {
                BackgroundColor = Color.FromRgba(0, 99, 164, 150),
                IsVisible = hasBlur,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            childGrid.Children.Add(this.BackgroundImg, 0, 0);
            childGrid.Children.Add(viewOverlayTint, 0, 0);

            // Both titles use identical autoshrink settings: at most one line, a minimum scale
            // factor of 0.5 and no tightening. This keeps the two sides of the icon styled alike.
            this.FirstTitle = new Label
            {
                FontSize = Styles.CustomFontSize.Xxxl,
                Style = Styles.TitleImageStyle,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Effects = { new LabelAutoshrinkEffect { MaximumNumberOfLines = 1, MinimumScaleFactor = 0.5, AllowTightening = false } },
                HorizontalTextAlignment = TextAlignment.Center
            };

            // The icon source is a fixed default, and callers can replace it through the HeroIcon
            // property.
            HeroIcon = new CachedImage()
            {
                Source = "im_airport_mondo.png"
            };

            this.SecondTitle = new Label
            {
                FontSize = Styles.CustomFontSize.Xxxl,
                Style = Styles.TitleImageStyle,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Effects = { new LabelAutoshrinkEffect { MaximumNumberOfLines = 1, MinimumScaleFactor = 0.5, AllowTightening = false } },
                HorizontalTextAlignment = TextAlignment.Center
            };

            // The two outer star columns split the width left over after the auto-sized icon
            // column equally. For example, a grid laid out 300 units wide with a 40-unit icon
            // gives each title 130 units.
            Grid titlesWithIconGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        Height = GridLength.Auto
                    },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    },
                    new ColumnDefinition()
                    {
                        Width = GridLength.Auto
                    },
                    new ColumnDefinition()
                    {
                        Width = GridLength.Star
                    }
                },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    this.FirstTitle,
                    this.HeroIcon,
                    this.SecondTitle
                }
            };

            // These calls assign each view its column in row 0, and the column index is what
            // places the icon between the two titles.
            titlesWithIconGrid.Children.Add(this.FirstTitle, 0, 0);
            titlesWithIconGrid.Children.Add(this.HeroIcon, 1, 0);
            titlesWithIconGrid.Children.Add(this.SecondTitle, 2, 0);

            this.Detail = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Style = Styles.TitleImageStyle,
                FontAttributes = FontAttributes.Bold,
            };

            // Stacks the title row above the detail with 5 units between them, centered vertically
            // over the image layer in the shared cell.
            var viewboxOptions = new StackLayout
            {
                Spacing = 5,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {titlesWithIconGrid, this.Detail }
            };

            parentGrid.Children.Add(childGrid, 0, 0);
            parentGrid.Children.Add(viewboxOptions, 0, 0);

            // A TranslationY of -30 lifts the badge 30 units after layout, so it overlaps the
            // banner's bottom edge without changing the measured height.
            this.BadgeImg = new CachedImage()
            {
                Source = "im_badges_hotel.png",
                TranslationY = -30,
            };

            this.Children.Add(parentGrid);

            // Without hasBadge the badge is still built and exposed, so setting its source has no
            // visible effect.
            if(hasBadge)
            {
                this.Children.Add(this.BadgeImg);
            }
        }
        #endregion
    }
}
