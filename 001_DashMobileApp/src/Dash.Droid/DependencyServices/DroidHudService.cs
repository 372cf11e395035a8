/*
 * Shows and hides a progress HUD with a black mask over the current activity, tracking visibility
 * in _isHudVisible. Both calls post their work to the main thread, so the flag changes only when
 * that posted work runs.
 */
using System;
using AndroidHUD;
using Dash.Forms.DependencyServices;
using Xamarin.Forms;
using Plugin.CurrentActivity;

namespace Dash.Droid.DependencyServices
{
    public class DroidHudService : IHudService
    {
        private bool _isHudVisible;

        public void ShowHud(string progressText)
        {
            // Skips a new show while one is visible. Because the flag is set inside the posted
            // action, two calls made before it runs can both get past this check.
            if (_isHudVisible)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    AndHUD.Shared.Show(
                        CrossCurrentActivity.Current.Activity, 
                        progressText, 
                        maskType: MaskType.Black);

                    _isHudVisible = true;
                }
                catch (Exception)
                {
                    // A failed show leaves the flag false so that a later call can try again.
                    _isHudVisible = false;
                }
            });
        }

        public void HideHud()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    AndHUD.Shared.Dismiss(CrossCurrentActivity.Current.Activity);
                    _isHudVisible = false;
                }
                catch (Exception)
                {
                    // A failed dismiss keeps the HUD counted as visible, so ShowHud keeps skipping
                    // until a hide succeeds.
                    _isHudVisible = true;
                }
            });
        }
    }
}
