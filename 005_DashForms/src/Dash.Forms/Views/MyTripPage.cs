/*
 * Builds the trip screen in code and binds its parts to one MyTripViewModel created over this
 * view's Navigation. A Grid stacks three layers in a single cell: a default background image, a
 * no-trips panel with buttons, and a pull-to-refresh trip list. TripsVisibility shows the list
 * layer, and through an inverted converter it hides the other two. Two floating buttons sit on an
 * AbsoluteLayout: one toggles a context-actions screen whose tools load on first use, and the
 * other opens chat and is added or removed as ChatVisibility changes. A host page drives
 * OnAppearing and OnDisappearing, and Dispose releases the view model and both buttons.
 */
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using FFImageLoading.Forms;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using BooleanConverter = Dash.Forms.ValueConverters.BooleanConverter;

namespace Dash.Forms.Views
{
    /// <summary>
    /// A StackLayout rather than a page, so it gets no lifecycle callbacks of its own and relies on
    /// the IFragmentPage calls from whatever page hosts it.
    /// </summary>
    public sealed class MyTripPage : StackLayout, Data.Models.Interfaces.IFragmentPage, IDisposable
    {
        private readonly MyTripViewModel _myTripViewModel;
        /// <summary>
        /// Starts hidden and gets its action buttons only when the floating button first needs
        /// them, in ShowOrHideContextActionsView.
        /// </summary>
        private readonly FloatingButtonScreen _contextActionsView;
        private bool _disposedValue;
        private readonly Controls.IFabControl _floatingActionBtn;
        /// <summary>
        /// Built in the constructor but not placed in the layout there; ViewModel_PropertyChanged
        /// adds or removes it when ChatVisibility changes.
        /// </summary>
        private readonly Controls.IFabControl _chatActionBtn;
        public bool IsPageVisible { get; private set; }

        /// <summary>
        /// Used to show the background image and the no-trips panel exactly when TripsVisibility is
        /// false, the opposite of the list layer.
        /// </summary>
        private readonly IValueConverter _inverseConverter = new InverseConverter(new BooleanConverter());

        public MyTripPage()
        {
            // Created first because the list's template selector, its refresh command and the
            // button commands below all read this view model.
            _myTripViewModel = new MyTripViewModel(Navigation);
            BindingContext = _myTripViewModel;

            #region Banner
            ImageBannerWithHeroIcon imageBanner = new ImageBannerWithHeroIcon(false, true);
            Label welcomeText = new Label
            {
                Style = Helpers.Styles.NormalGrayLabelStyle,
                Margin = 10
            };

            TripAlertView alertView = new TripAlertView();

            //Welcome Msg
            StackLayout welcomeMsgStack = new StackLayout { Children = { imageBanner, welcomeText, alertView } };

            CachedImage noTripsImage = new CachedImage
            {
                Margin = 10,
                Source = "im_worlmate.png"
            };
            var listFillerView = new BoxView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = Helpers.ScreenHelper.Instance.Height * 0.05,
                BackgroundColor = Helpers.Styles.PearlColor
            };
            StackLayout listFooterStack = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Children =
                {
                    noTripsImage,
                    listFillerView
                }
            };
            // RecycleElement reuses cell views while scrolling, so templates must rebind cleanly.
            // The header and footer are plain views that scroll with the rows.
            ListView itemList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new Templates.TripConnectionTemplateSelector(Navigation),
                BackgroundColor = Helpers.Styles.PearlColor,
                BindingContext = _myTripViewModel,
                Header = welcomeMsgStack,
                Footer = listFooterStack,
                IsPullToRefreshEnabled = true,
                RefreshCommand = _myTripViewModel.RefreshCommand,
            };

            // Clears the selection so no row stays highlighted and the same row can be tapped
            // again; TripCellTapped is attached later and also runs on each tap.
            itemList.ItemTapped += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            Image defaultTrip = new Image()
            {
                Source = "Default_Portrait.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };

            Label noUpcomingTripsText = new Label
            {
                Margin = 10,
                Style = Helpers.Styles.BlackLightLabelStyle,
                FontSize = Helpers.Styles.CustomFontSize.Xxl,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            };

            Label callLabel = new Label
            {
                Style = Helpers.Styles.BlackSmallLabelStyle,
                Margin = 10,
                FontSize = 20.0,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            };

            Button PlanTripButton = new Button()
            {
                Style = Helpers.Styles.ActionButtonStyle,
                BackgroundColor = Helpers.Styles.PriledorGreen,
                Text = Common.Localization.Resources.LocalizedStrings.BookATrip,
                Margin = new Thickness(10, 18, 10, 5),
                Command = _myTripViewModel.BookATripCommand
            };

            Button covidPrepButton = new Button()
            {
                Style = Helpers.Styles.ActionButtonStyle,
                BackgroundColor = Helpers.Styles.PriledorGreen,
                Text = "COVID-19 Journey Prep",
                Margin = new Thickness(10, 5, 10, 5),
                Command = _myTripViewModel.NavigateToTripPrepCommand,
                IsVisible = false
            };

            StackLayout noUpcomingTripsLayout = new StackLayout { Spacing = 0, BackgroundColor = Helpers.Styles.PearlColor, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

            AbsoluteLayout mainLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            _contextActionsView = new FloatingButtonScreen(Navigation) { IsVisible = false };
            // Anchored at proportional position (1, 1), and it toggles _contextActionsView through
            // ShowOrHideContextActionsView.
            _floatingActionBtn = DependencyServices.FabControlFactory.Instance.BuildFloatingActionButton(mainLayout, _contextActionsView, ShowOrHideContextActionsView, 1.0f, 1.0f, -1, -1, "ic_fab_open.png", "ic_fab_close.png", AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
            // Has no attached view. Its vertical proportional position comes from
            // CalculateYProportionalPosition using a value that differs by platform.
            _chatActionBtn = DependencyServices.FabControlFactory.Instance.BuildFloatingActionButton(mainLayout, null, async (s, e) =>
            {
                await Navigator.NavigateToChat(Navigation, Common.Localization.Resources.LocalizedStrings.MyTrip);
            }, 1.0f, DependencyServices.FabControlFactory.CalculateYProportionalPosition(Helpers.RuntimePlatform.On(90f, Helpers.RuntimePlatform.Android(100f))), -1, -1, "btn_contextual_agent_chat.png", "btn_contextual_agent_chat.png", AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

            Spacing = 0;
            BackgroundColor = Helpers.Styles.PearlColor;
            VerticalOptions = LayoutOptions.FillAndExpand;
            StackLayout bottomLayout = new StackLayout { Spacing = 0, BackgroundColor = Color.Transparent };

            bottomLayout.Children.Add(noUpcomingTripsText);
            bottomLayout.Children.Add(callLabel);
            bottomLayout.Children.Add(PlanTripButton);
            bottomLayout.Children.Add(covidPrepButton);

            Grid mainTripPageLayout = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };

            noUpcomingTripsLayout.Children.Add(itemList);
            mainTripPageLayout.Children.Add(defaultTrip, 0, 0);
            mainTripPageLayout.Children.Add(bottomLayout, 0, 0);
            // All three views share cell (0, 0), and later children draw on top, so the list layer
            // covers the image and the buttons whenever it is visible.
            mainTripPageLayout.Children.Add(noUpcomingTripsLayout, 0, 0);

            AbsoluteLayout.SetLayoutFlags(mainTripPageLayout, AbsoluteLayoutFlags.All);
            // The All flags make the bounds (0, 0, 1, 1) proportional, so the grid fills the whole
            // AbsoluteLayout.
            AbsoluteLayout.SetLayoutBounds(mainTripPageLayout, new Rectangle(0, 0, 1, 1));

            mainLayout.Children.Add(mainTripPageLayout);
            // Added after the grid so it draws above it.
            _floatingActionBtn.AddSelfToLayout();

            Children.Add(mainLayout);

            // On Android this view is placed between the shared MainPage navigation bar and bottom
            // bar, and that stack replaces MainPage's content each time a MyTripPage is
            // constructed.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                var baseView = Views.Navigation.MainPage.Instance;
                StackLayout verticalStackLayout = new StackLayout { Spacing = 0 };
                verticalStackLayout.Children.Add(Views.Navigation.MainPage.Instance.NavigationBar);
                verticalStackLayout.Children.Add(this);
                verticalStackLayout.Children.Add(Views.Navigation.MainPage.Instance.BottomNavigationBar);

                baseView.Content = verticalStackLayout;
            }

            itemList.ItemTapped += TripCellTapped;

            //Trip List Binding
            itemList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(MyTripViewModel.DisplaySegments));
            // One-way from IsBusy, so the refresh spinner follows the view model and stops when
            // IsBusy turns false.
            itemList.SetBinding(ListView.IsRefreshingProperty, nameof(MyTripViewModel.IsBusy), mode: BindingMode.OneWay);

            //No Content stack binding
            mainTripPageLayout.BindingContext = _myTripViewModel;
            welcomeText.SetBinding(Label.TextProperty, nameof(MyTripViewModel.Greeting));
            welcomeMsgStack.SetBinding(VisualElement.IsVisibleProperty, nameof(MyTripViewModel.TripsVisibility));
            defaultTrip.SetBinding(VisualElement.IsVisibleProperty, nameof(MyTripViewModel.TripsVisibility), converter: _inverseConverter);
            bottomLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(MyTripViewModel.TripsVisibility), converter: _inverseConverter);
            noUpcomingTripsLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(MyTripViewModel.TripsVisibility));

            // The same Greeting serves as the header text when trips exist and as the large
            // headline on the no-trips panel.
            noUpcomingTripsText.SetBinding(Label.TextProperty, nameof(MyTripViewModel.Greeting));
            callLabel.SetBinding(Label.TextProperty, nameof(MyTripViewModel.NoUpcomingTripsText));

            alertView.BindingContext = _myTripViewModel;
            alertView.SetBinding(VisualElement.IsVisibleProperty, nameof(MyTripViewModel.TripAlertVisibility));
            alertView.AlertIcon.SetBinding(CachedImage.SourceProperty, nameof(MyTripViewModel.AlertIcon));
            alertView.DelayInfo.SetBinding(Label.TextProperty, nameof(MyTripViewModel.AlertSummary));
            // Removes any recognizers TripAlertView installed, so the tap below is the only
            // gesture on the alert.
            alertView.GestureRecognizers.Clear();
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
            {
                Command = new Command<object>(async obj =>
                {
                    // The command parameter is bound to AlertText; a null, non-string or blank
                    // value shows nothing.
                    if (obj is string text && !string.IsNullOrWhiteSpace(text))
                        await AlertAdapter.DisplayAlertAsync(text);
                })
            };
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(MyTripViewModel.AlertText), BindingMode.OneWay);
            alertView.GestureRecognizers.Add(tapGestureRecognizer);

            //Top BG image binding
            imageBanner.BindingContext = _myTripViewModel;
            imageBanner.BackgroundImg.SetBinding(CachedImage.SourceProperty, nameof(MyTripViewModel.BannerImage));
            imageBanner.FirstTitle.SetBinding(Label.TextProperty, nameof(MyTripViewModel.BannerFirstTitle));
            imageBanner.SecondTitle.SetBinding(Label.TextProperty, nameof(MyTripViewModel.BannerSecondTitle));
            imageBanner.Detail.SetBinding(Label.TextProperty, nameof(MyTripViewModel.BannerDescription));
            imageBanner.HeroIcon.SetBinding(CachedImage.SourceProperty, nameof(MyTripViewModel.HeroIcon));

            //Worldmate button
            covidPrepButton.SetBinding(VisualElement.IsVisibleProperty, nameof(MyTripViewModel.TripPrepVisibility));
            noTripsImage.BindingContext = _myTripViewModel;
            // The image appears only for personal trips, and tapping it opens the site in the
            // in-app web view.
            noTripsImage.SetBinding(VisualElement.IsVisibleProperty, nameof(MyTripViewModel.IsPersonalTrip));
            noTripsImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await Navigator.OpenNativeWebViewUrl(Navigation, "https://www.worldmate.com", null, "WorldMate", null, true);
                }) ,
            });
            #endregion
            // Subscribed last, after both floating buttons exist.
            _myTripViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Reacts only to ChatVisibility: it copies the flag to the chat button and detaches it
        /// from the layout when hidden or attaches it when shown.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MyTripViewModel.ChatVisibility) && _chatActionBtn != null)
            {
                _chatActionBtn.IsVisible = _myTripViewModel.ChatVisibility;
                if (!_chatActionBtn.IsVisible) _chatActionBtn.RemoveSelfFromLayout();
                else _chatActionBtn.AddSelfToLayout();
            }
        }

        /// <summary>
        /// Loads tools only while the context view has none; once filled, later toggles leave the
        /// buttons as they are.
        /// </summary>
        private void ShowOrHideContextActionsView(object sender, EventArgs e)
        {
            if (_contextActionsView.ToolCollection == null || _contextActionsView.ToolCollection.Length == 0)
            {
                // Posted to the main thread because the awaited fetch is followed by a UI update
                // of the action buttons.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A missing trip or a trip with null Tools becomes an empty array, so an empty
                    // list from either source falls through to the default tools.
                    var fabTools = _myTripViewModel?.CurrentTrip?.Tools ?? new Data.Models.Dto.BaseTool[0];
                    if (fabTools is null || fabTools.Length == 0)
                        fabTools = await Data.DataLayer.Instance.GetDefaultToolsAsync();
                    _contextActionsView.RefreshActionButtons(fabTools.ToArray(), _myTripViewModel?.CurrentTrip);
                });
            }
        }

        private void TripCellTapped(object sender, ItemTappedEventArgs e)
        {
            // Hands the tapped item to the view model without awaiting, so the event handler
            // returns at once.
            _ = _myTripViewModel.NavigateToDetailPageAsync(e.Item);
        }

        /// <summary>
        /// Called by the hosting page each time it appears; it marks the view visible, notifies the
        /// view model and logs a screen view.
        /// </summary>
        public void OnAppearing()
        {
            IsPageVisible = true;
            _myTripViewModel?.OnAppearing();
            Util.AnalyticsTracker.Instance.TrackScreenView("My Trip");
        }

        public void OnDisappearing()
        {
            IsPageVisible = false;
            _myTripViewModel?.OnDisappearing();
            // Closes the floating menu so it is not still open when the view comes back.
            _floatingActionBtn?.Close();
        }

        #region IDisposable Support
        /// <summary>
        /// The flag makes repeated calls do nothing. With no finalizer, only Dispose() reaches
        /// here, always with disposing set to true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _myTripViewModel?.Dispose();
                    _floatingActionBtn?.Dispose();
                    _chatActionBtn?.Dispose();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
