/*
 * Shows a full-screen modal splash with a logo, a looping animation, a welcome message and the app
 * version. The static Show and HideAsync methods control it and push at most one page at a time.
 * Show starts a minimum-display timer and queues a push of a new page on the main thread.
 * HideAsync waits for that timer and then queues a pop. The static _isBusy and IsDisplayed flags
 * are shared by every call and are also set by the page's own appearing and disappearing events.
 * The logo source is bound to the view model, and a source change or a view-model request makes
 * the cached image reload.
 */
using System;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Util;
using Dash.Util.Interfaces;
using FFImageLoading.Forms;
using Lottie.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Dash.Forms.Views
{
    public class LoadingPage : ContentPage
    {
        /// <summary>
        /// True from the moment the page appears until it disappears or HideAsync pops it.
        /// </summary>
        public static bool IsDisplayed { get; private set; }

        /// <summary>
        /// Show sets this and HideAsync awaits it, so Show must have run before HideAsync is
        /// called.
        /// </summary>
        private static Task PageDelay { get; set; }
        /// <summary>
        /// Blocks a second Show while a page is being pushed or is on screen. It is set before the
        /// push, so a call that arrives before OnAppearing is still turned away.
        /// </summary>
        private static bool _isBusy;

        private AnimationView _loadingAnimation;
        private readonly CachedImage _logoImage;
        private readonly LoadingPageViewModel _viewModel;

        /// <summary>
        /// The constructor is private, so only Show creates pages.
        /// </summary>
        private LoadingPage()
        {
            _viewModel = new LoadingPageViewModel();

            BackgroundColor = Styles.PriledorNavy;
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Padding = Styles.AppMargin;

            BindingContext = _viewModel;

            // The same bundled image serves as the source and as both placeholders. RetryCount 0
            // means a failed load is not retried. The binding below replaces Source with the view
            // model's LogoUrl.
            _logoImage = new CachedImage
            {
                Source = "img_logo_priledor_white.png",
                LoadingPlaceholder = "img_logo_priledor_white.png",
                ErrorPlaceholder = "img_logo_priledor_white.png",
                RetryCount = 0,
                CacheDuration = TimeSpan.FromDays(30),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Frame logoFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                Padding = new Thickness(40, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = _logoImage
            };

            _loadingAnimation = new AnimationView
            {
                IsVisible = true,
                Loop = true,
                IsPlaying = true,
                IsEnabled = true,
                Animation = "anim_loading_page.json",
                Duration = TimeSpan.FromSeconds(1),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Frame animationFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = _loadingAnimation
            };

            Label welcomeLabel = new Label
            {
                Margin = 10,
                FontSize = Styles.CustomFontSize.Xl,
                Style = Styles.BlackLightLabelStyle,
                Text = LocalizedStrings.Welcome,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontFamily = Styles.DefaultFontFamily
            };

            IDevice device = DependencyService.Get<IDevice>();
            string appVersion = device.AppVersionName;
            
            Label appVersionLabel = new Label
            {
                Text = $"{LocalizedStrings.DashMobile} v{appVersion}",
                FontSize = 11,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.End,
                FontFamily = Styles.DefaultFontFamily
            };

            // The two star rows split the free height evenly between the logo and the animation.
            // The two Auto rows size to the welcome and version labels at the bottom.
            Grid layoutGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition{ Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition{ Height = new GridLength(1,GridUnitType.Auto)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star)}
                },
                Children =
                {
                    {logoFrame, 0, 0},
                    {animationFrame, 0, 1},
                    {welcomeLabel, 0, 2},
                    {appVersionLabel, 0, 3}
                }
            };

            Content = new ContentView
            {
                Padding = new Thickness(0, 20),
                Content = layoutGrid
            };

            _logoImage.SetBinding(CachedImage.SourceProperty, nameof(LoadingPageViewModel.LogoUrl));
            // A change to the bound Source makes the image reload, so the new logo appears.
            _logoImage.PropertyChanged += LogoImage_PropertyChanged;
            // The view model can also ask for a reload without changing the source.
            _viewModel.RequestReloadLogo += OnRequestReloadLogo;

            welcomeLabel.SetBinding(Label.TextProperty, nameof(LoadingPageViewModel.WelcomeMessage));
        }

        private void OnRequestReloadLogo(object sender, EventArgs e)
        {
            _logoImage?.ReloadImage();
        }

        private static void LogoImage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is CachedImage cImage && e.PropertyName == nameof(CachedImage.Source))
            {
                cImage.ReloadImage();
            }
        }

        public static async Task Show(INavigation navigation, TimeSpan minimumDisplayTime, TimeSpan? maximumDisplayTime = null)
        {
            if (_isBusy || IsDisplayed)
            {
                return;
            }

            _isBusy = true;
            // The delay starts counting now. With a 2 second minimum, a HideAsync call made 0.5
            // seconds later still waits about 1.5 seconds before popping.
            PageDelay = Task.Delay(minimumDisplayTime);

            // The push is queued on the main thread and not awaited, so Show goes on to the
            // maximum timer, or returns, before the page is on screen.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigator.PushModalPageAsync(navigation, new LoadingPage());
            });

            // When a maximum is given, Show hides the page itself. For example, with a 1 second
            // minimum and a 5 second maximum, the page is hidden after about 5 seconds, because
            // the minimum delay has long since finished.
            if (maximumDisplayTime != null)
            {
                await Task.Delay(maximumDisplayTime.Value);
                await HideAsync(navigation);
            }
        }

        public static async Task HideAsync(INavigation navigation)
        {
            await PageDelay;

            if (IsDisplayed)
            {
                // Task.Run only queues the pop on the main thread, so this await does not wait for
                // the pop to finish. The flags are cleared right after the pop is queued.
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigator.PopModalPageAsync(navigation);
                    });
                });
                _isBusy = false;
                IsDisplayed = false;
            }
            else
            {
                // If the page never appeared, only the busy flag is released, so a later Show can
                // run.
                _isBusy = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model's appearing work is started here but not awaited.
            _viewModel.OnAppearingAsync();
            // Both flags are set once the page is really on screen, so Show turns calls away until
            // the page disappears.
            _isBusy = true;
            IsDisplayed = true;
            if (_loadingAnimation != null)
            {
                _loadingAnimation.IsPlaying = true;
                _loadingAnimation.Play();
            }
            AnalyticsTracker.Instance.TrackScreenView("Loading");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _isBusy = false;
            IsDisplayed = false;
            if (_loadingAnimation != null)
            {
                _loadingAnimation.IsPlaying = false;
                _loadingAnimation.Pause();
                // The animation reference is dropped after pausing, so OnAppearing skips the
                // animation if this same page instance appears again.
                _loadingAnimation = null;
            }
        }
    }
}
