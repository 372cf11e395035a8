using System;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Util.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Dash.Forms.Views
{
    /// <summary>
    /// Base page that keeps its content inside the iOS safe area, applies the app margin and background,
    /// and switches to the dark status bar style while it is shown.
    /// </summary>
    public abstract class FullscreenContentPage : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor. If no IScreen is registered, this stays null, and the
        /// status bar calls throw into the catch blocks below.
        /// </summary>
        private readonly IScreen _screen;

        /// <summary>Initializes a new instance with the safe area, app margin and background applied.</summary>
        protected FullscreenContentPage()
        {
            _screen = DependencyService.Get<IScreen>();

            On<iOS>().SetUseSafeArea(true);
            Padding = Styles.AppMargin;
            BackgroundColor = Styles.PearlColor;
        }

        /// <inheritdoc cref="Xamarin.Forms.Page"/>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A failure to set the status bar is reported in the background so it cannot stop the
            // page from appearing.
            try
            {
                _screen.SetDarkStatusBarStyle();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        /// <inheritdoc cref="Xamarin.Forms.Page"/>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                // Restores the light style on leaving, so the dark style applies only while this
                // page is shown.
                _screen.SetLightStatusBarStyle();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }
    }
}
