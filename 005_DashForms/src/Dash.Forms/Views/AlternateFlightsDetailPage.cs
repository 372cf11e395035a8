/*
 * Builds the alternate-flight detail screen entirely in code around one
 * AlternateFlightsDetailPageViewModel created from the passed FlightCollection. A ListView carries
 * everything. Its header is an image banner plus depart and arrive columns bound to the view
 * model's start and end properties, its rows come from InfoList through CreateCell, and its footer
 * holds a button that calls a travel advisor. The banner titles are read straight from the
 * collection rather than through the view model. Leaving the page resets the static
 * AlternateFlightIsBusy flag on AlternateFlightsPage.
 */
using System;
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public class AlternateFlightsDetailPage : BaseBackNavBarContentPage
    {
        /// <summary>
        /// Shared by the constructor's bindings and by CreateCell, which runs later each time the
        /// ListView needs a new row.
        /// </summary>
        private readonly AlternateFlightsDetailPageViewModel _alternateFlightsDetailViewModel;

        /// <summary>
        /// pageTitle and selectedIndex go to the base page, while bannerImage and middleIcon become
        /// the banner's background and hero icon sources.
        /// </summary>
        public AlternateFlightsDetailPage(string pageTitle, int selectedIndex, FlightCollection flightCollection, string bannerImage, string middleIcon) : base(pageTitle, selectedIndex)
        {
            _alternateFlightsDetailViewModel = new AlternateFlightsDetailPageViewModel(flightCollection);
            BindingContext = _alternateFlightsDetailViewModel;

            var locationInfoDepartLabel = new Label { Text = LocalizedStrings.Depart, HorizontalTextAlignment = TextAlignment.Center, Style = Styles.BlackBoldLabelStyle, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, Style = Styles.BlackLightLabelStyle, FontSize = Styles.CustomFontSize.Xl };
            var locationInfoDateLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, Style = Styles.BlackSmallLabelStyle, FontAttributes = FontAttributes.Bold };
            var portInfoLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(10, 0), LineBreakMode = LineBreakMode.WordWrap, Style = Styles.BlackSmallLabelStyle, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), WidthRequest = 140 };
            var locationDepartInfoLayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Children = { locationInfoDepartLabel, timeLabel, locationInfoDateLabel, portInfoLabel } };

            var locationInfoArriveLabel = new Label { Text = LocalizedStrings.Arrive, HorizontalTextAlignment = TextAlignment.Center, Style = Styles.BlackBoldLabelStyle, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            var timeLabel2 = new Label { HorizontalTextAlignment = TextAlignment.Center, Style = Styles.BlackLightLabelStyle, FontSize = Styles.CustomFontSize.Xl };
            var locationInfoDateLabel2 = new Label { HorizontalTextAlignment = TextAlignment.Center, Style = Styles.BlackSmallLabelStyle, FontAttributes = FontAttributes.Bold };
            var portInfoLabel2 = new Label { HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(10, 0), LineBreakMode = LineBreakMode.WordWrap, Style = Styles.BlackSmallLabelStyle, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), WidthRequest = 140 };
            var locationArriveInfoLayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Children = { locationInfoArriveLabel, timeLabel2, locationInfoDateLabel2, portInfoLabel2 } };

            // A TranslationY of -40 draws the depart/arrive row 40 units higher so it overlaps the
            // banner image. Translation does not change the space that layout reserves for the
            // row.
            var bannerLayout = new StackLayout { Orientation = StackOrientation.Horizontal, TranslationY = -40, Children = { locationDepartInfoLayout, locationArriveInfoLayout } };
            var bannerContainerLayout = new StackLayout { Spacing = 0 };

            var tempImgBanner = new ImageBannerWithHeroIcon(true, true) { BadgeImg = { Source = "im_badges_flightchange.png" }, };
            var separatorView = new BoxView { Margin = new Thickness(0, 0, 0, 5), Style = Styles.LightGrayHorizontalSeparator };
            bannerContainerLayout.Children.Add(tempImgBanner);
            bannerContainerLayout.Children.Add(bannerLayout);
            bannerContainerLayout.Children.Add(separatorView);

            var buttonAction = new Button { Style = Styles.ActionButtonStyle, Text = LocalizedStrings.CallAdvisor };

            // RecycleElement reuses cells and swaps their BindingContext for each item, so
            // CreateCell only needs to set binding paths. HasUnevenRows lets each cell size
            // itself.
            var alternateFlightInfoListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Header = bannerContainerLayout,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(CreateCell),
                HasUnevenRows = true,
                Footer = new StackLayout
                {
                    Padding = RuntimePlatform.On<Thickness>(new Thickness(0, 10), RuntimePlatform.iOS(new Thickness(10))),
                    Children = { buttonAction }
                },
                BindingContext = _alternateFlightsDetailViewModel
            };
            MainView.Content = alternateFlightInfoListView;

            // The handler awaits the advisor call and is attached once, so each click starts one
            // call.
            buttonAction.Clicked += async (sender, e) => await ContactTravelAdvisorService.Instance.CallAdvisorAsync();

            // The null-conditional chain leaves a title null when the collection, its flights, or
            // the airport or vendor is null. First and Last match the view model's
            // first-departure, last-arrival split.
            tempImgBanner.FirstTitle.Text = flightCollection?.Flights?.First()?.StartAirport?.Code;
            tempImgBanner.SecondTitle.Text = flightCollection?.Flights?.Last()?.EndAirport?.Code;
            tempImgBanner.Detail.Text = flightCollection?.Flights?.First()?.OperatingVendor?.Description;

            tempImgBanner.BackgroundImg.Source = bannerImage;
            tempImgBanner.HeroIcon.Source = middleIcon;

            //Binders
            timeLabel.BindingContext = _alternateFlightsDetailViewModel;
            locationInfoDateLabel.BindingContext = _alternateFlightsDetailViewModel;
            portInfoLabel.BindingContext = _alternateFlightsDetailViewModel;
            timeLabel2.BindingContext = _alternateFlightsDetailViewModel;
            locationInfoDateLabel2.BindingContext = _alternateFlightsDetailViewModel;
            portInfoLabel2.BindingContext = _alternateFlightsDetailViewModel;

            // Path strings must match the view model's property names, because Xamarin.Forms does
            // not throw on an unknown path and the label just stays empty. Values are read once,
            // since the view model never signals changes.
            timeLabel.SetBinding(Label.TextProperty, "StartTime");
            locationInfoDateLabel.SetBinding(Label.TextProperty, "StartDate");
            portInfoLabel.SetBinding(Label.TextProperty, "StartAirport");
            timeLabel2.SetBinding(Label.TextProperty, "EndTime");
            locationInfoDateLabel2.SetBinding(Label.TextProperty, "EndDate");
            portInfoLabel2.SetBinding(Label.TextProperty, "EndAirport");

            // InfoList is a plain List filled in the view model's constructor, so the rows are
            // fixed when this binding is made and later additions would not appear.
            alternateFlightInfoListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "InfoList");

            alternateFlightInfoListView.ItemTapped += (sender, e) =>
            {
                // Clearing the selection removes the highlight and lets the same row be tapped
                // again.
                alternateFlightInfoListView.SelectedItem = null;
            };
        }

        /// <summary>
        /// Each cell is created with InfoList as its context, but the ListView replaces that with
        /// the row's AlternateFlightDetailInfo, which the paths below resolve against.
        /// </summary>
        Cell CreateCell()
        {
            var cell = new FlightConnectionDetailCell
            {
                BindingContext = _alternateFlightsDetailViewModel.InfoList
            };

            cell.TravelTimeInfoLbl.SetBinding(Label.TextProperty, "TravelTime");
            cell.FlightLbl.SetBinding(Label.TextProperty, "FlightTitle");
            cell.FlightDetailLbl.SetBinding(Label.TextProperty, "FlightTitleDetail");
            cell.SeatsInfoLbl.SetBinding(Label.TextProperty, "Seats");
            cell.DepartInfoLbl.SetBinding(Label.TextProperty, "StartTimeFormatted");
            cell.ArriveInfoLbl.SetBinding(Label.TextProperty, "EndTimeFormatted");

            return cell;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing runs every time the page comes into view, so each return to it logs
            // another screen view.
            AnalyticsTracker.Instance.TrackScreenView("Alternate Flight Details");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Resets the static flag on AlternateFlightsPage whenever this page leaves view,
            // including when another page is pushed over it.
            AlternateFlightsPage.AlternateFlightIsBusy = false;
        }
    }
}
