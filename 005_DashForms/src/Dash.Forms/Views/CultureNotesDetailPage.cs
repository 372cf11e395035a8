/*
 * Shows one culture note's HTML content in a WebView, under a tappable header row of an icon and
 * two fixed labels. Tapping the header opens a web address in the native web view, with the device
 * platform added as a query value. The note's name becomes part of the analytics screen name. When
 * the page disappears it clears CultureNotesPage's static busy flag. CultureNotesPage sets that
 * flag on a row tap and does not clear it itself.
 */
using System;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Cells;
using Dash.Util;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public class CultureNotesDetailPage : BaseBackNavBarContentPage
    {
        private readonly CultureNote _cultureNote;

        public CultureNotesDetailPage(string pageTitle, int selectedIndex, CultureNote cultureNote) : base(pageTitle, selectedIndex)
        {
            _cultureNote = cultureNote;
            NavigationBar.IconContainer.IsVisible = false;
            // A null note gives a null Html string, and the WebView is still built.
            var htmlSource = _cultureNote?.Content;
            var source = new HtmlWebViewSource { Html = htmlSource };

             var iconIv = new CachedImage
            {
                WidthRequest = 20,
                HeightRequest = 25,
                Source = "im_velvenor.png"
            };

            var moreCulturNotesLbl = new Label { Text = "View More Culture Notes", Style = Styles.BlackSmallLabelStyle, };
            var essentialguideLbl = new Label
            {
                Text = "Essential guide in 12 Languages",
                Style = Styles.BlackSmallLabelStyle,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            };

            var labelContainer = new StackLayout
            {
                Padding = 0,
                Spacing = 1,
                Children = { moreCulturNotesLbl, essentialguideLbl }
            };

            var topContainer = new StackLayout
            {
                Padding = new Thickness(15, 10, 10, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 20,
                Children = { iconIv, labelContainer }
            };

            var separatorView = new BoxView { Style = Styles.GrayHorizontalSeparator };

            var wvHtmlCultureNotes = new WebView
            {
                Source = source,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            var contentView = new StackLayout
            {
                Spacing = 5,
                BackgroundColor = Color.White,
                Children = { topContainer, separatorView, wvHtmlCultureNotes }
            };
            MainView.Content = contentView;

            // Clearing first leaves one tap recognizer on the whole header row, so every part of
            // it, icon or labels, opens the same page.
            topContainer.GestureRecognizers.Clear();
            topContainer.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async (obj) =>
                {
                    // Device.RuntimePlatform, for example "Android" or "iOS", is put in the query
                    // string, so the opened page learns which platform asked for it.
                    await Navigator.OpenNativeWebViewUrl(Navigation, $"http://app.velvenor.com/tandt?device={Device.RuntimePlatform}");
                })
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // TrimEnd drops the trailing space when the name is null or empty. For example, a null
            // note gives "Culture Notes Detail:".
            var analyticsPageName = $"Culture Notes Detail: {_cultureNote?.Name}".TrimEnd();
            AnalyticsTracker.Instance.TrackScreenView(analyticsPageName);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This is where the list page's tap guard is reset, so taps on the list work again
            // after this page leaves.
            CultureNotesPage.CultureNotesPageIsBusy = false;
        }
    }
}
