/*
 * A back-navigable page that shows a web view for a given URL, with an optional script and request
 * headers. It replaces the navigation bar icon with one that calls the travel advisor. Each time
 * it appears without an internet connection, it swaps the web content for an inline offline
 * message. When the page is hosted as a fragment, the explicit interface methods run the same
 * appearing logic and track visibility in IsPageVisible.
 */
using System;
using System.Collections.Generic;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Interfaces;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.Views.Controls
{
    public class WebViewPage : BaseBackContentPage, IFragmentPage
    {
        private readonly CustomWebView _webPage;

        public WebViewPage(string title, string url, string javascript = null, IDictionary<string, string> requestHeaders = null)
            : base(title)
        {
            this.NavigationBar.Icon.Source = ImageSource.FromFile("ic_callagent.png");
            // Existing taps on the icon container are cleared first, so only the call-advisor
            // command fires.
            this.NavigationBar.IconContainer.GestureRecognizers.Clear();
            this.NavigationBar.IconContainer.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async (obj) => await ContactTravelAdvisorService.Instance.CallAdvisorAsync())
            });

            // Null headers become an empty dictionary, so the web view never receives null.
            this._webPage = new CustomWebView()
            {
                Url = url,
                Javascript = javascript,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RequestHeaders = requestHeaders ?? new Dictionary<string, string>()
            };

            var contentStack = new StackLayout()
            {
                Spacing = 0,
                Children =
                {
                    this._webPage
                }
            };

            this.MainView.Content = contentStack;
        }

        public bool IsPageVisible { get; private set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // With a connection nothing changes here, so the URL set at construction stays in
            // place. Without one, the source is replaced by localized offline text, and on Android
            // a toast is shown as well.
            if (!WebApi.CheckActiveInternetConnection())
            {
                this._webPage.Source = new HtmlWebViewSource
                {
                    Html = @"<html>
								<body>
							    <p>" + LocalizedStrings.WebPageNotAvailable + @" " + LocalizedStrings.ConnectionError + @"</p>
							    </body>
								</html>",
                };

                if (Device.RuntimePlatform == Device.Android)
                {
                    AlertAdapter.DisplayToast(LocalizedStrings.NoInternetAlert);
                }
            }
        }

        #region IFragmentPage

        /// <summary>
        /// IsPageVisible is updated only through these interface methods, not by the page's own
        /// lifecycle. Disappearing only clears the flag.
        /// </summary>
        void IFragmentPage.OnAppearing()
        {
            this.OnAppearing();
            this.IsPageVisible = true;
        }

        void IFragmentPage.OnDisappearing()
        {
            this.IsPageVisible = false;
        }
        #endregion
    }
}
