/*
 * Builds a page for one train segment: departure and arrival times, dates and stations, an alert
 * strip shown only when the segment has an alert, and a pull-to-refresh list of detail rows, with
 * floating buttons laid over it. The constructor wraps the segment in a view model and builds
 * every view in code. Labels and the list are bound to that view model, so their content comes
 * from bindings, not from direct assignment. Tapping a row opens a link or app, or copies a value.
 * Leaving the page resets a shared flag and closes the button menu, and Dispose releases both
 * floating buttons.
 */
using System;
using System.Threading.Tasks;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Util;
using Dash.Forms.DependencyServices;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Templates;
using Dash.Common.Localization.Resources;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    /// <summary>
    /// Implements IDisposable only to release the two floating-button controls that the constructor
    /// creates.
    /// </summary>
    public class TrainDetailPage : BaseBackNavBarContentPage, IDisposable
    {
        /// <summary>
        /// The expandable button with its sub-menu. It is closed in OnDisappearing and disposed in
        /// Dispose.
        /// </summary>
        private readonly IFabControl _floatingActionBtn;
        /// <summary>
        /// Built in every case, but added to the layout only when advisor chat is available.
        /// </summary>
        private readonly IFabControl _chatActionBtn;

        public TrainDetailPage(string pageTitle, int selectedIndex, ISegment trainDetail)
            : base(pageTitle, selectedIndex)
        {
            // The segment is dereferenced below for Tools and, at tap time, for Parent and Title,
            // so a null fails here with a named argument instead of failing later.
            if (trainDetail == null)
            {
                throw new ArgumentNullException(nameof(trainDetail));
            }

            // This single instance is the page BindingContext, the list BindingContext and the
            // header title BindingContext, and it also supplies RefreshCommand and
            // DisplayAlertCommand.
            var viewModel = new TrainDetailPageViewModel(trainDetail);
            BindingContext = viewModel;

            var departLabel = new Label
            {
                Text = LocalizedStrings.Depart,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.BlackBoldLabelStyle,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            };

            // Text starts empty and is filled by the DepartureTime binding set near the end of the
            // constructor, through the BindingContext inherited from the page.
            var departTimelabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.BlackLightLabelStyle,
                FontSize = Styles.CustomFontSize.Xl,
            };

            var departDateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.BlackSmallLabelStyle
            };

            // With a fixed width of 140 and word wrap, a long station name takes more lines
            // instead of widening its column. The arrival station label uses the same settings, so
            // the two columns match.
            var departStationName = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.BlackBoldLabelStyle,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                WidthRequest = 140,
                Margin = new Thickness(10, 0),
                LineBreakMode = LineBreakMode.WordWrap,
            };


            var departStack = new StackLayout
            {
                Children =
            {
                departLabel,
                departTimelabel,
                departDateLabel,
                departStationName
            },
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var arriveLabel = new Label
            {
                Text = LocalizedStrings.Arrive,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.BlackBoldLabelStyle,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            };

            var arriveTimelabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.BlackLightLabelStyle,
                FontSize = Styles.CustomFontSize.Xl,
            };

            var arriveDateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.BlackSmallLabelStyle
            };

            var arriveStationName = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Styles.BlackBoldLabelStyle,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                WidthRequest = 140,
                Margin = new Thickness(10, 0),
                LineBreakMode = LineBreakMode.WordWrap
            };


            var arriveStack = new StackLayout
            {
                Children =
            {
                arriveLabel,
                arriveTimelabel,
                arriveDateLabel,
                arriveStationName
            },
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };


            // TranslationY moves the row up 40 units over the banner. Translation is visual only,
            // so the layout still reserves the row's original space.
            var detailsStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                TranslationY = -40,
                Children =
                {
                    departStack,
                    arriveStack
                },
            };

            // When Alert is null, the ?. operator leaves both Source and Text null, and the whole
            // strip is hidden further down.
            var alertIcon = new CachedImage
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Source = trainDetail.Alert?.Icon
            };

            var alertLabel = new Label
            {
                Text = trainDetail.Alert?.Summary,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 13,
                TextColor = Styles.BlackTextColor,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Styles.DefaultFontFamily
            };

            var alertStack = new StackLayout()
            {
                BackgroundColor = Styles.PearlColor,
                Padding = new Thickness(28, 10),
                Spacing = 28,
                Orientation = StackOrientation.Horizontal,
                TranslationY = -15,
                Children =
                {
                    alertIcon,
                    alertLabel
                }
            };

            var headerLayout = new StackLayout
            {
                Spacing = 0
            };

            // The badge image is fixed to the train asset; the title and background image are
            // bound later.
            var header = new ImageBanner(false, true);
            header.BadgeImg.Source = "im_badges_train.png";

            // The order here sets the top-to-bottom order inside the list header: banner, times,
            // alert strip, separator.
            headerLayout.Children.Add(header);
            headerLayout.Children.Add(detailsStack);
            headerLayout.Children.Add(alertStack);
            headerLayout.Children.Add(new Separator());


            //need extra space below list view to be able to click on the FAB
            var footer = new BoxView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = Math.Max(ScreenHelper.Instance.Height * 0.04, 75),
                BackgroundColor = Color.White
            };

            // RecycleElement reuses cells as rows scroll. The header and footer scroll with the
            // rows. The footer height is 4% of the screen height with a floor of 75, so a height
            // of 1000 gives 40 and 75 is used; 4% only wins above a height of 1875.
            var trainInfoListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Header = headerLayout,
                Footer = footer,
                BindingContext = viewModel,
                ItemTemplate = new FooterTemplateSelector(),
                IsPullToRefreshEnabled = true,
                RefreshCommand = viewModel.RefreshCommand
            };

            trainInfoListView.ItemTapped += async (sender, e) =>
            {
                // Clearing the selection removes the row highlight after each tap. The tap is then
                // handled by the item's own data.
                trainInfoListView.SelectedItem = null;
                await FooterItemTappedAsync(e);
            };

            // An AbsoluteLayout lets the floating buttons sit on top of the full-size list.
            var mainLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            //This contains the buttons that appear when the FAB button is tapped
            var floatingButtonStack = new FloatingButtonScreen(Navigation, trainDetail.Tools, trainDetail, selectedIndex)
            {
                IsVisible = false
            };

            //this is the FAB itself hat gets tapped
            _floatingActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(mainLayout, floatingButtonStack,
                anchorX: 1, anchorY: 1, translationX: -1, translationY: -1,
                unpressedImage: "ic_fab_open.png", pressedImage: "ic_fab_close.png");

            // This button has no sub-menu. Tapping it opens chat with a subject made of the parent
            // trip id, the word Rail and the segment title, so a null Parent only fails when the
            // button is tapped.
            _chatActionBtn = FabControlFactory.Instance.BuildFloatingActionButton(mainLayout, null, new EventHandler(async (s, e) => await Navigator.NavigateToChat(Navigation, $"{trainDetail.Parent.TripId} - Rail - {trainDetail.Title}")),
                1f, FabControlFactory.CalculateYProportionalPosition(RuntimePlatform.On(90f, RuntimePlatform.Android(100f))), -1f, -1f,
                "btn_contextual_agent_chat.png", "btn_contextual_agent_chat.png");
            // Availability is checked twice, once for visibility and once for layout membership,
            // so the two can differ if the service's answer changes between calls.
            _chatActionBtn.IsVisible = ContactTravelAdvisorService.IsTravelAdvisorChatAvailable();


            // The proportional flags with bounds 0,0,1,1 stretch the list over the whole layout.
            AbsoluteLayout.SetLayoutFlags(trainInfoListView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(trainInfoListView, new Rectangle(0, 0, 1, 1));
            mainLayout.Children.Add(trainInfoListView);
            // Added after the list, so it is drawn above the list.
            _floatingActionBtn.AddSelfToLayout();

            if (ContactTravelAdvisorService.IsTravelAdvisorChatAvailable())
            {
                _chatActionBtn.AddSelfToLayout();
            }

            MainView.Content = mainLayout;

            trainInfoListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(viewModel.InfoList));
            // TwoWay lets the pull gesture set IsBusy to true, and the spinner stops when the view
            // model sets IsBusy back to false.
            trainInfoListView.SetBinding(ListView.IsRefreshingProperty, nameof(viewModel.IsBusy), BindingMode.TwoWay);


            header.Title.BindingContext = viewModel;
            header.Title.SetBinding(Label.TextProperty, nameof(viewModel.BannerTitle));
            header.BackgroundImg.SetBinding(CachedImage.SourceProperty, nameof(viewModel.BannerUrl));
            departTimelabel.SetBinding(Label.TextProperty, nameof(viewModel.DepartureTime));
            departDateLabel.SetBinding(Label.TextProperty, nameof(viewModel.StartFormattedDate));
            departStationName.SetBinding(Label.TextProperty, nameof(viewModel.DepartureStation));

            arriveStationName.SetBinding(Label.TextProperty, nameof(viewModel.ArrivalStation));
            arriveTimelabel.SetBinding(Label.TextProperty, nameof(viewModel.ArrivalTime));
            arriveDateLabel.SetBinding(Label.TextProperty, nameof(viewModel.EndFormattedDate));

            // Hidden when there is no alert, which matches the null icon and text set above.
            alertStack.IsVisible = trainDetail.Alert != null;

            // Clearing first leaves exactly one recognizer. It passes the alert itself to
            // DisplayAlertCommand.
            alertStack.GestureRecognizers.Clear();
            alertStack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = viewModel.DisplayAlertCommand,
                CommandParameter = trainDetail.Alert
            });
        }

        /// <summary>
        /// Ignores null args and any item that is not a BaseFooter.
        /// </summary>
        private async Task FooterItemTappedAsync(ItemTappedEventArgs e)
        {
            if (e?.Item is BaseFooter item)
            {
                //Resolves to URL/Maps or Titled Native View
                if (!string.IsNullOrEmpty(item.Url) || (!string.IsNullOrEmpty(item.AppId) && !string.IsNullOrEmpty(item.AppUrl)))
                {
                    // Runs when Url is set, or when both AppId and AppUrl are set. An AppId
                    // without an AppUrl falls through to the key check below.
                    await AppLauncher.LaunchAsync(Navigation, item, true);
                }
                //Specific copy case. 
                else if (item.Key == "loyaltyNum" || item.Key == "confNum")
                {
                    // Only these two keys copy their Value. Any other row with no link does
                    // nothing on tap.
                    await ShareHelper.CopyToClipboardAsync(item.Value);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including a return from a page pushed on top of this one.
            AnalyticsTracker.Instance.TrackScreenView("Train Details");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // A static flag shared by all TripDetailViewModel users, reset each time this page
            // goes away.
            TripDetailViewModel.NavigatedToSegmentDetailPage = false;
            // Closes the open button menu, so it is shut when the page is shown again.
            _floatingActionBtn?.Close();
        }

        private bool _disposed;

        /// <summary>
        /// The _disposed guard makes repeated calls no-ops. Only Dispose() calls this, and always
        /// with true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _floatingActionBtn?.Dispose();
                _chatActionBtn?.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
