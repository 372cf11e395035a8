/*
 * Shows a full-screen onboarding carousel of tour slides from TourModelsList, with dot indicators
 * and a skip button placed by RelativeLayout constraints. The carousel and the indicators both
 * bind two-way to the view model's Position, so a swipe and an indicator change move each other
 * through that one value. The skip button fades out on the last slide, where that slide's own Get
 * Started button is shown instead. Appearing and disappearing set a static busy flag and log the
 * tutorial's begin and end events.
 */
using System;
using Dash.Common.Localization.Resources;
using Dash.Forms.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Dash.Forms.ViewModels;
using DashUtil = Dash.Util;

namespace Dash.Forms.Views
{
    public class TourPage : FullscreenContentPage
    {
        private readonly TourPageViewModel _tourPageViewModel;
        /// <summary>
        /// Static and public; it is true only between OnAppearing and OnDisappearing.
        /// </summary>
        public static bool OnBoardingPageIsBusy;

        public TourPage()
        {
            _tourPageViewModel = new TourPageViewModel();
            BindingContext = _tourPageViewModel;
            
            var carousel = new CarouselView
            {
                ItemsSource = _tourPageViewModel.TourModelsList,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(CreateViewTemplate)
            };
            var indicators = new CarouselIndicators
            {
                Margin = new Thickness(0, 0, 0, 60),
                IndicatorHeight = 8,
                IndicatorWidth = 8,
                UnselectedIndicator = "unselected_circle.png",
                SelectedIndicator = "selected_circle.png",
                VerticalOptions = LayoutOptions.EndAndExpand,
                ItemsSource = _tourPageViewModel.TourModelsList
            };
            // On iOS the skip button gets a 15-point margin on each side; elsewhere it gets none.
            var padding = 0.0;
            if(Device.RuntimePlatform == Device.iOS)
            {
                padding = 15.0;
            }
         
            var skipButton = new Button
            {
                Text = LocalizedStrings.Skip,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                TextColor = Styles.PriledorBlue,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                CornerRadius = 0,
                FontSize = 16,
                BorderWidth = 0,
                Margin = new Thickness(padding, 0, padding, 0)
            };

            var mainContainer = new RelativeLayout();
            // Pins the button to the bottom-left corner, with its y set to the parent height minus
            // the button's own requested height.
            mainContainer.Children.Add(skipButton,
               Constraint.RelativeToParent((p) => 0),
               Constraint.RelativeToParent((p) =>
               {
                   return p.Height - skipButton.Measure(mainContainer.Width, mainContainer.Height).Request.Height;
               })
            );
            // Fills the full width and stops above the skip button, using the button's laid-out
            // Height rather than a fresh measure.
            mainContainer.Children.Add(carousel,
                Constraint.RelativeToParent((p) =>
                {
                    return 0;
                }),
                Constraint.RelativeToParent((p) =>
                {
                    return 0;
                }),
                Constraint.RelativeToParent((p) =>
                {
                    return p.Width;
                }),
                Constraint.RelativeToParent((p) =>
                {
                    return p.Height - skipButton.Height;
                })
            );
            mainContainer.Children.Add(indicators,
                Constraint.RelativeToParent((p) =>
                {
                    // Centers the dots horizontally: a 400-wide parent and 60-wide indicators give
                    // x = 170.
                    return (p.Width - indicators.Measure(mainContainer.Width, mainContainer.Height).Request.Width) * 0.5;
                }),
                Constraint.RelativeToParent((p) =>
                {
                    // Only the button height is scaled, since multiplication comes first: with a
                    // 50-high button, y is p.Height - 32.5, before the 60-point bottom margin is
                    // applied.
                    return p.Height - skipButton.Measure(mainContainer.Width, mainContainer.Height).Request.Height * 0.65;

                })
            );
            
            // Only iOS gets the 20-point top padding.
            double top = Device.RuntimePlatform == Device.iOS ? 20 : 0;

            mainContainer.Padding = new Thickness(0, top, 0, 0);

            Content = mainContainer;
            
            // The view model's Position is the single value the carousel and the indicators share.
            carousel.SetBinding(CarouselView.PositionProperty, "Position", BindingMode.TwoWay);
            indicators.SetBinding(CarouselIndicators.PositionProperty, "Position", BindingMode.TwoWay);

            carousel.PositionChanged += async (sender, e) =>
            {
                var x = sender as CarouselView;
                if (x != null)
                {
                    // A null ItemsSource counts as 0 slides.
                    var count = x.ItemsSource != null ? DashUtil.EnumerableExtensions.Count(x.ItemsSource) : 0;
                    // With 4 slides, positions 0 to 2 show the button and position 3 hides it;
                    // with 0 slides, count - 1 is -1, so it hides.
                    if (x.Position < count - 1)
                    {
                        skipButton.IsVisible = true;
                        await skipButton.FadeTo(1, 350, Easing.CubicIn);
                    }
                    else
                    {
                        // The fade runs before the button is hidden, so the fade-out can be seen.
                        await skipButton.FadeTo(0, 300, Easing.CubicOut);
                        skipButton.IsVisible = false;
                    }

                }
            };
            skipButton.Command = new Command(ExecuteSkipAsync);
        }

        private async void ExecuteSkipAsync()
        {
            // Closes the tour by popping the modal page from this page's Navigation.
            await Navigator.PopModalPageAsync(Navigation);
        }

        View CreateViewTemplate()
        {
            // The carousel replaces this list BindingContext with each slide's model, which the
            // paths below are read from.
            var templateView = new TourPageTemplateView
            {
                BindingContext = _tourPageViewModel.TourModelsList
            };
            templateView.TitleProperty.SetBinding(Label.TextProperty, "Title");
            templateView.ImageProperty.SetBinding(CachedImage.SourceProperty, "Image");
            templateView.DetailProperty.SetBinding(Label.TextProperty, "Detail");
            // The Get Started button appears only on a slide whose IsLastItem is true.
            templateView.GetStartedBtn.SetBinding(VisualElement.IsVisibleProperty,"IsLastItem");
            return templateView;
        }

        #region Overrides

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Calls a static method on TourPageViewModel, not on this page's instance.
            TourPageViewModel.OnDisappearing();
            OnBoardingPageIsBusy = false;
            // Logged each time the page disappears, not only after Skip.
            DashUtil.AnalyticsTracker.Instance.TrackEvent("tutorial_end", "Dash Mobile Tour", null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set before the screen view and the tutorial_begin event are logged.
            OnBoardingPageIsBusy = true;
            DashUtil.AnalyticsTracker.Instance.TrackScreenView("Dash Mobile Tour");
            DashUtil.AnalyticsTracker.Instance.TrackEvent("tutorial_begin", "Dash Mobile Tour", null);
        }

        #endregion
    }
}
