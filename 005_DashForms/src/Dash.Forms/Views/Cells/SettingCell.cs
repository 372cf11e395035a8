/*
 * Builds a settings row: an icon on the left and, beside it, a column holding the title with an
 * optional red badge, followed by a separator line. The badge text and visibility come from two
 * bindable properties on the cell itself. The badge label and frame bind to these with the cell as
 * their binding context, so the badge stays hidden unless BadgeVisibility is set to true. On iOS
 * the icon, the title and the whole view are centered vertically.
 */
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public class SettingCell : ViewCell
    {

        #region Properties
        public Label TitleLbl { get; }

        public CachedImage Icon { get; }

        public BoxView Separator { get; }

        /// <summary>
        /// The default is false, so a new cell shows no badge until this property is set.
        /// </summary>
        public static readonly BindableProperty BadgeVisibilityProperty =
          BindableProperty.Create(nameof(BadgeVisibility), typeof(Boolean), typeof(SettingCell), false);
        /// <summary>
        /// The default is an empty string, so the badge label is empty until text is assigned.
        /// </summary>
        public static readonly BindableProperty BadgeTextProperty =
                  BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(SettingCell), "");

        public bool BadgeVisibility
        {
            get => (bool)GetValue(BadgeVisibilityProperty);
            set => SetValue(BadgeVisibilityProperty, value);
        }

        public string BadgeText
        {
            get => (string)GetValue(BadgeTextProperty);
            set => SetValue(BadgeTextProperty, value);
        }
        #endregion


        public SettingCell()
        {
            // The margin is 5 on the left, 0 on top, 5 on the right and 8 at the bottom.
            Icon = new CachedImage()
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Margin = new Thickness(5, 0, 5, 8)
            };

            TitleLbl = new Label
            {
                TextColor = Styles.BlackTextColor,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = Styles.DefaultFontFamily,
            };

            // BindingContext is set to the cell explicitly, so the context the list later gives
            // the cell does not flow down over it, and the binding keeps reading BadgeText.
            var labelBadge = new Label
            {
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                BindingContext = this,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Styles.DefaultFontFamily,
            };

            // A corner radius of 12 with 10 horizontal and 2 vertical padding draws a rounded red
            // frame around the count, and End keeps it at the right of the title row.
            var frame = new Frame()
            {
                BackgroundColor = Color.FromRgb(254, 55, 48),
                Content = labelBadge,
                CornerRadius = 12,
                Padding = new Thickness(10, 2),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BindingContext = this,
                HasShadow = false
            };

            // Both bindings resolve against the cell, so setting BadgeText or BadgeVisibility on
            // the cell updates the badge directly.
            labelBadge.SetBinding(Label.TextProperty, nameof(BadgeText));
            frame.SetBinding(VisualElement.IsVisibleProperty, nameof(BadgeVisibility));

            if (Device.RuntimePlatform == "iOS")
            {
                Icon.VerticalOptions = LayoutOptions.CenterAndExpand;
                TitleLbl.VerticalOptions = LayoutOptions.CenterAndExpand;
            }

            // TitleLbl's FillAndExpand takes the spare width, which pushes the badge frame to the
            // end of the row.
            var labelStackLayout = new StackLayout
            {
                Children = {
                    TitleLbl,
                    frame
                },
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            Separator = new BoxView() { Style = Styles.GrayHorizontalSeparator };

            // The separator lies under the title row only, not under the icon, because it sits in
            // this column.
            var stackLayoutValue = new StackLayout
            {
                Children = {
                    labelStackLayout,
                    Separator,
                },
                Spacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The helper receives 25 and an iOS entry of 15, and its int result widens to double
            // for Spacing.
            double iconSpace = RuntimePlatform.On<int>(25, RuntimePlatform.iOS<int>(15));

            // The padding has no bottom value, so the separator lies at the cell's lower edge.
            var stackLayoutIcon = new StackLayout
            {
                Children = {
                    Icon,
                    stackLayoutValue
                },
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 10, 10, 0),
                Spacing = iconSpace
            };

            View = stackLayoutIcon;
            if (Device.RuntimePlatform == "iOS")
            {
                View.VerticalOptions = LayoutOptions.CenterAndExpand;
            }
        }
    }
}
