/*
 * Shows and hides a platform heads-up overlay through an IHudService from the dependency service,
 * always posting the call to the main thread. Show requests are dropped while the loading page is
 * displayed or onboarding is busy. Hide is not gated that way, so a hide still reaches the service
 * whenever one is registered.
 */
using Xamarin.Forms;
using Dash.Forms.DependencyServices;
using Dash.Forms.Views;
using Dash.Common.Localization.Resources;

namespace Dash.Forms.Helpers
{
    public class HeadsUpDisplay
    {
        private static HeadsUpDisplay _instance;
        private readonly IHudService _hudService;

        public static HeadsUpDisplay Instance
        {
            get
            {
                return _instance ?? (_instance = new HeadsUpDisplay(DependencyService.Get<IHudService>()));
            }
        }

        private HeadsUpDisplay(IHudService hudService)
        {
            _hudService = hudService;
        }

        public void ShowLoadingMessage()
        {
            ShowMessage(LocalizedStrings.Loading);
        }

        public void ShowMessage(string message)
        {
            if (ShouldDisplay())
            {
                Device.BeginInvokeOnMainThread(delegate { _hudService.ShowHud(message); });
            }
        }

        public void Hide()
        {
            if (_hudService != null)
            {
                Device.BeginInvokeOnMainThread(delegate { _hudService.HideHud(); });
            }
        }

        private bool ShouldDisplay()
        {
            // Also guards against a missing platform service, so ShowMessage never dereferences a
            // null _hudService.
            return (_hudService != null && !LoadingPage.IsDisplayed && !TourPage.OnBoardingPageIsBusy);
        }
    }
}
