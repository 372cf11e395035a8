/*
 * Builds the trips screen as an absolute layout. A stack fills the whole area and holds a "viewing
 * as" bar showing the view model's Username, a no-trips label and a pull-to-refresh trip list. Two
 * floating buttons sit on top of that stack. AllTripsPageViewModel supplies the rows, busy state,
 * visibility flags and commands. Tapping a trip runs NavigateToDetailCommand, and the footer
 * button runs NavigateToPreviousTripsCommand while HasPreviousTrips is true. The first floating
 * button opens a context actions view whose tools are loaded the first time it is tapped. The
 * second button opens chat, and it is added to or removed from the layout as ChatVisibility
 * changes. Dispose releases the view model and both buttons.
 */
using System;
using System.ComponentModel;
using Dash.Data;
using Dash.Data.Models.Interfaces;
using Dash.Forms.DependencyServices;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Navigation;
using Dash.Util;
using Xamarin.Forms;
using FFImageLoading.Forms;
using static Dash.Forms.Helpers.RuntimePlatform;

namespace Dash.Forms.Views
{
    public sealed class AllTripsPage : AbsoluteLayout, IFragmentPage, IDisposable
    {
        public bool IsPageVisible { get; private set; }
        private readonly AllTripsPageViewModel _allTripsViewModel;
        /// <summary>
        /// Starts hidden and with no tools; ShowOrHideContextActionsView fills it on the first tap
        /// of the main floating button.
        /// </summary>
        private readonly FloatingButtonScreen _contextActionsView;
        /// <summary>
        /// Opens and closes the context actions view; it is closed whenever the page disappears.
        /// </summary>
        private readonly IFabControl _floatingActionBtn;
        /// <summary>
        /// Not tied to any context actions view; tapping it only navigates to chat.
        /// </summary>
        private readonly IFabControl _chatActionBtn;
        private bool _disposedValue;

        /// <summary>
        /// Shared by the search bar and the list footer: 10 left and right, 5 top and bottom.
        /// </summary>
        private readonly Thickness _mainPagePadding = new Thickness(10, 5);

        public AllTripsPage()
        {
            // Created first because the controls built below take their commands and bindings from
            // it.
            _allTripsViewModel = new AllTripsPageViewModel(Navigation);
            BindingContext = _allTripsViewModel;

            var searchLabel = new Label()
            {
                Style = Styles.WhiteSmallBoldLabelStyle,
                Text = Common.Localization.Resources.LocalizedStrings.ViewingAs,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };

            var searchedLabel = new Label()
            {
                Style = Styles.WhiteSmallBoldLabelStyle,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };

            var searchModeStackLayout = new StackLayout
            {
                Padding = _mainPagePadding,
                BackgroundColor = Styles.PriledorGreen,
                HeightRequest = 35,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    searchLabel,
                    searchedLabel
                }
            };

            var backToPreviousTripsButton = new Button
            {
                Style = Styles.ActionButtonStyle,
                Text = Common.Localization.Resources.LocalizedStrings.PreviousTrips,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Footer filler whose height is 4.5% of the screen height, for example 36 on an
            // 800-high screen. Its colours come from the On helper, with PearlColor given as the
            // iOS value.
            var emptyListFrame = new Frame
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = ScreenHelper.Instance.Height * 0.045,
                BackgroundColor = On(Color.Transparent, iOS(Styles.PearlColor)),
                BorderColor = On(Color.Transparent, iOS(Styles.PearlColor)),
                HasShadow = false
            };

            var noTripsLabel = new Label
            {
                Style = Styles.BlackSmallLabelStyle,
                Margin = 10,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Common.Localization.Resources.LocalizedStrings.NoTrips
            };

            // Each row is built by CreateCell, which wires the Trip property bindings.
            var navigateToPreviousCell = new DataTemplate(CreateCell);

            var footerLayout = new StackLayout
            {
                Padding = _mainPagePadding,
                Children =
                {
                    backToPreviousTripsButton,
                    emptyListFrame
                },
                Spacing = 0
            };

            var tripsListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                IsPullToRefreshEnabled = true,
                RefreshCommand = _allTripsViewModel.RefreshDataCommand,
                ItemTemplate = navigateToPreviousCell,
                BackgroundColor = Styles.PearlColor,
                BindingContext = _allTripsViewModel,
                Footer = footerLayout
            };

            // The list expands vertically only on Android, and the footer fills the width only on
            // iOS.
            if (Device.RuntimePlatform == Device.Android)
            {
                tripsListView.VerticalOptions = LayoutOptions.FillAndExpand;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                footerLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            }

            // Clears the selection after a tap. TripCellTapped is attached later to the same
            // event, so both handlers run on each tap.
            tripsListView.ItemTapped += (sender, e) => tripsListView.SelectedItem = null;

            // Built hidden with null arguments; its action buttons are supplied later by
            // ShowOrHideContextActionsView.
            _contextActionsView = new FloatingButtonScreen(Navigation, null, null)
            {
                IsVisible = false
            };
            // Both constraints are 1, and the -1 positions are marked as relative to the layout.
            _floatingActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(
                hostLayout: this,
                contextActionsView: _contextActionsView,
                onFloatingButtonTappedEvent: ShowOrHideContextActionsView,
                xConstraint: 1,
                yConstraint: 1,
                xProportionalPosition: -1,  // Relative to layout
                yProportionalPosition: -1,  // Relative to layout
                openedButtonIconPath: "ic_fab_open.png",
                closedButtonIconPath: "ic_fab_close.png");

            // The vertical constraint comes from FabControlFactory.CalculateYProportionalPosition,
            // using 90, or 100 on Android, instead of the 1 used by the first button. The same
            // icon is used for the open and closed states.
            _chatActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(
                hostLayout: this,
                contextActionsView: null,
                onFloatingButtonTappedEvent: async (s, e) =>
                    await Navigator.NavigateToChat(Navigation,
                        Common.Localization.Resources.LocalizedStrings.AllTrips),
                xConstraint: 1,
                yConstraint: FabControlFactory.CalculateYProportionalPosition(On(90f, Android(100f))),
                xProportionalPosition: -1,  // Relative to layout
                yProportionalPosition: -1,  // Relative to layout
                openedButtonIconPath: "btn_contextual_agent_chat.png",
                closedButtonIconPath: "btn_contextual_agent_chat.png");

            BackgroundColor = Styles.PearlColor;
            VerticalOptions = LayoutOptions.FillAndExpand;

            // The proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All makes the stack
            // cover the entire page. It is added before the floating buttons, so the buttons are
            // drawn above it.
            Children.Add(
                new StackLayout()
                {
                    BackgroundColor = Styles.PearlColor,
                    Spacing = 0,
                    Children =
                    {
                        searchModeStackLayout,
                        noTripsLabel,
                        tripsListView
                    },
                    VerticalOptions = LayoutOptions.FillAndExpand
                },
                new Rectangle(0,0,1,1),
                AbsoluteLayoutFlags.All);

            _floatingActionBtn.AddSelfToLayout();

            // The chat button is only attached if chat is available when the page is built. After
            // that, ViewModel_PropertyChanged adds or removes it as ChatVisibility changes.
            if(ContactTravelAdvisorService.IsTravelAdvisorChatAvailable())
                _chatActionBtn.AddSelfToLayout();

            // On Android the main page's content is rebuilt with this page between the navigation
            // bar and the bottom bar.
            if (Device.RuntimePlatform == Device.Android)
            {
                var shellBasePage = MainPage.Instance;
                shellBasePage.Content = new StackLayout()
                {
                    Spacing = 0,
                    Children =
                    {
                        MainPage.Instance.NavigationBar,
                        this,
                        MainPage.Instance.BottomNavigationBar
                    }
                };
            }

            tripsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(AllTripsPageViewModel.TripsList));
            tripsListView.SetBinding(ListView.IsRefreshingProperty, nameof(AllTripsPageViewModel.IsBusy),
                BindingMode.OneWay);
            tripsListView.ItemTapped += TripCellTapped;

            // These bindings use string property names, so a renamed view model property would
            // silently stop updating them.
            backToPreviousTripsButton.SetBinding(Button.CommandProperty, "NavigateToPreviousTripsCommand");
            backToPreviousTripsButton.BindingContext = _allTripsViewModel;
            backToPreviousTripsButton.SetBinding(IsVisibleProperty, "HasPreviousTrips");
            searchedLabel.BindingContext = _allTripsViewModel;
            searchedLabel.SetBinding(Label.TextProperty, "Username", BindingMode.OneWay);
            noTripsLabel.BindingContext = _allTripsViewModel;
            noTripsLabel.SetBinding(IsVisibleProperty, "NoTripsVisibility");
            // Clearing the recognizers first leaves this tap command, which opens the
            // viewable-users picker, as the label's only recognizer.
            searchedLabel.GestureRecognizers.Clear();
            searchedLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = _allTripsViewModel.OpenViewableUsersPickerPageCommand
            });
            // This subscription keeps the chat button in step with the view model's ChatVisibility
            // after construction.
            _allTripsViewModel.PropertyChanged += ViewModel_PropertyChanged;

        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored; only ChatVisibility affects the layout here.
            if (e.PropertyName == nameof(AllTripsPageViewModel.ChatVisibility))
            {
                _chatActionBtn.IsVisible = _allTripsViewModel.ChatVisibility;
                // The button is detached when hidden rather than only made invisible, and it is
                // reattached when it becomes visible again.
                if (!_chatActionBtn.IsVisible)
                {
                    _chatActionBtn.RemoveSelfFromLayout();
                }
                else
                {
                    _chatActionBtn.AddSelfToLayout();
                }
            }
        }

        private void ShowOrHideContextActionsView(object sender, EventArgs e)
        {
            // Tools are fetched only while the collection is null or empty. Once
            // RefreshActionButtons has filled it, later taps do no loading.
            if (_contextActionsView.ToolCollection == null || _contextActionsView.ToolCollection.Length <= 0)
            {
                // The fetch and the button refresh run as a queued main-thread action, so the tap
                // handler returns before the tools arrive.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var tools = await DataLayer.Instance.GetDefaultToolsAsync();
                    _contextActionsView.RefreshActionButtons(tools,
                                                                    null,
                                                                    Navigator.TabIndex.AllTrips);
                });
            }
        }

        private void TripCellTapped(object sender, ItemTappedEventArgs e)
        {
            _allTripsViewModel.NavigateToDetailCommand.Execute(e.Item);
        }


        /// <summary>
        /// Each cell starts with the whole TripsList as its binding context. The list view then
        /// assigns each row's Trip as context, and the Description, Title, FormattedDate and Icon
        /// bindings resolve against that Trip.
        /// </summary>
        private Cell CreateCell()
        {
            var cell = new SimpleTripCell
            {
                BindingContext = _allTripsViewModel.TripsList
            };
            cell.DetailLbl.SetBinding(Label.TextProperty, nameof(Data.Models.Dto.Trip.Description));
            cell.TitleLbl.SetBinding(Label.TextProperty, nameof(Data.Models.Dto.Trip.Title));
            cell.DateLbl.SetBinding(Label.TextProperty, nameof(Data.Models.Dto.Trip.FormattedDate));
            cell.Icon.SetBinding(CachedImage.SourceProperty, nameof(Data.Models.Dto.Trip.Icon));
            return cell;
        }

        public void OnAppearing()
        {
            IsPageVisible = true;
            _allTripsViewModel.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("All Trips");
        }

        /// <summary>
        /// The floating button is closed first, so the page does not reappear with the context
        /// actions open.
        /// </summary>
        public void OnDisappearing()
        {
            _floatingActionBtn?.Close();
            IsPageVisible = false;
            _allTripsViewModel?.OnDisappearing();
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true, which the public Dispose always
        /// passes. _disposedValue makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _allTripsViewModel?.Dispose();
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
    }
}
