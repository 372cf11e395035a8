/*
 * Holds screen metrics read from the platform IScreen service and keeps them current. The lazily
 * created singleton copies density, size, scale, status bar height and the navigation bar flag on
 * construction and again whenever the main display info changes. On iOS each copy is posted to the
 * main thread, so the properties keep their defaults (zero, null or false) until that callback
 * runs.
 */
using Dash.Util.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dash.Forms.Helpers
{
    public sealed class ScreenHelper
    {
        #region Static Members

        private static ScreenHelper _instance;

        /// <summary>
        /// The instance is created on first access, with the IScreen implementation resolved
        /// through DependencyService.
        /// </summary>
        public static ScreenHelper Instance =>
            _instance ?? (_instance = new ScreenHelper(DependencyService.Get<IScreen>()));

        #endregion

        private readonly IScreen _screen;

        public string Scale { get; private set; }
        public double Density { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public double StatusBarHeight { get; private set; }
        public double SafeLayoutBottom { get; private set; }
        public bool IsEdgeToEdge { get; private set; }

        private ScreenHelper(IScreen screen)
        {
            _screen = screen;
            UpdateScreenInfo(screen);
            // Subscribes for the lifetime of the object, so rotation or a display change refreshes
            // every property from the same IScreen.
            DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
        }

        ~ScreenHelper()
        {
            DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
        }

        private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            UpdateScreenInfo(_screen);
        }

        private void UpdateScreenInfo(IScreen screen)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Window information is not available while the app is launching, so just let it load
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    SetScreenInfo(screen);
                });
            }
            else
            {
                SetScreenInfo(screen);
            }
        }

        private void SetScreenInfo(IScreen screen)
        {
            Density = screen.Density;
            Height = screen.Height;
            Width = screen.Width;
            Scale = screen.Scale;
            StatusBarHeight = screen.StatusBarHeight;
            IsEdgeToEdge = screen.HasNavigationBar;
            // Equals the status bar height only on iOS with the navigation bar flag set. For
            // example, a status bar height of 44 gives 44 there and 0 on Android.
            SafeLayoutBottom = IsEdgeToEdge && Device.RuntimePlatform == Device.iOS
                ? screen.StatusBarHeight
                : 0;
        }
    }
}
