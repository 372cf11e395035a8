using System;
using Android.Util;
using Android.Views;
using Dash.Util.Interfaces;
using Plugin.CurrentActivity;

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// The phone's screen: its size in pixels, its density and the status and navigation bars.
    /// </summary>
    public class DroidScreen : IScreen
    {
        private static DisplayMetrics Metrics => Android.App.Application.Context.Resources.DisplayMetrics;

        /// <summary>
        /// The density as an image scale ("@1x", "@2x" or "@3x"), the form the server expects.
        /// </summary>
        public string Scale => $"@{Math.Max(1, Math.Min(3, (int)Math.Round(Density)))}x";

        /// <summary>
        /// The status bar's height in device-independent units.
        /// </summary>
        public double StatusBarHeight
        {
            get
            {
                var resources = Android.App.Application.Context.Resources;
                // An Android system dimension. When it is not found, the id is 0 and the height
                // reported is 0.
                var resourceId = resources.GetIdentifier("status_bar_height", "dimen", "android");
                // Pixels divided by density: 63 px at density 2.625 is 24 units.
                return resourceId > 0 ? resources.GetDimensionPixelSize(resourceId) / Density : 0;
            }
        }

        /// <summary>
        /// Height and Width are in pixels, unlike StatusBarHeight.
        /// </summary>
        public double Height => Metrics.HeightPixels;

        public double Width => Metrics.WidthPixels;

        public bool HasNavigationBar
        {
            get
            {
                var resources = Android.App.Application.Context.Resources;
                // An Android system flag. When the resource is missing, the phone is treated as
                // having no navigation bar.
                var resourceId = resources.GetIdentifier("config_showNavigationBar", "bool", "android");
                return resourceId > 0 && resources.GetBoolean(resourceId);
            }
        }

        public double Density => Metrics.Density;

        /// <summary>
        /// Light status bar content (for dark backgrounds).
        /// </summary>
        public void SetLightStatusBarStyle()
        {
            SetLightStatusBarBackground(false);
        }

        /// <summary>
        /// Dark status bar content (for light backgrounds).
        /// </summary>
        public void SetDarkStatusBarStyle()
        {
            SetLightStatusBarBackground(true);
        }

        /// <summary>
        /// Device-independent units times density: 100 at density 2.0 is 200 px.
        /// </summary>
        public static double ConvertFdpToPixels(double fdp)
        {
            return fdp * Metrics.Density;
        }

        private static void SetLightStatusBarBackground(bool lightBackground)
        {
            var decorView = CrossCurrentActivity.Current.Activity?.Window?.DecorView;
            if (decorView == null)
            {
                return;
            }

            // Only the LightStatusBar bit changes, and the other flags are kept. A set bit means
            // dark icons on a light bar.
            var flags = (SystemUiFlags)decorView.SystemUiVisibility;
            flags = lightBackground ? flags | SystemUiFlags.LightStatusBar : flags & ~SystemUiFlags.LightStatusBar;
            decorView.SystemUiVisibility = (StatusBarVisibility)flags;
        }
    }
}
