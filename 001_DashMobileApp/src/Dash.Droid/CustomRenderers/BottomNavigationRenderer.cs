/*
 * Bridges a Forms BottomNavigationView to a native AHBottomNavigation bar on Android. When the
 * renderer first receives an element, OnElementChanged builds a five-tab bar with localized titles
 * and icons. It copies the element's alerts badge, selected index, main-page flag and item-updated
 * handler onto the bar, registers itself as the tab listener and installs the bar as the native
 * control. After that, OnElementPropertyChanged pushes badge and selection changes from the
 * element to the bar, and OnTabSelected sends taps back through the element's TapClicked command.
 */
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Dash.Droid.AHBottomNavigation;
using Dash.Forms;
using Dash.Forms.CustomRenderers;
using Dash.Common.Localization.Resources;
using BottomNavigationView = Dash.Forms.CustomRenderers.BottomNavigationView;
using System.ComponentModel;


[assembly: ExportRenderer(typeof(BottomNavigationView), typeof(Dash.Droid.CustomRenderers.BottomNavigationRenderer))]
namespace Dash.Droid.CustomRenderers
{
    /// <summary>
    /// Renders the bottom navigation by extending the AHBottomNavigation so it can
    /// be used and displayed within xamarin forms.
    /// </summary>
    public class BottomNavigationRenderer : ViewRenderer<Xamarin.Forms.View, Android.Views.View>, AHBottomNavigation.AHBottomNavigation.IOnTabSelectedListener
    {
        /// <summary>
        /// Native bar built in OnElementChanged and reused by the property-change and tab-selected
        /// handlers.
        /// </summary>
        private AHBottomNavigation.AHBottomNavigation _bottomNavigation;
        /// <summary>
        /// The element cast to the custom view type; null when the element is some other View, in
        /// which case no badges, selection or listener are wired.
        /// </summary>
        private Dash.Forms.CustomRenderers.BottomNavigationView _customElement;

        public BottomNavigationRenderer(Android.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            // Only the first attachment builds the bar; a renderer handed a replacement element
            // keeps the bar and cached element from the first one.
            if (e.OldElement == null)
            {
                _bottomNavigation = new AHBottomNavigation.AHBottomNavigation(Context);
                _customElement = Element as Dash.Forms.CustomRenderers.BottomNavigationView;

                // Create the default items
                var item1Title = LocalizedStrings.MyTrip;
                var item2Title = LocalizedStrings.AllTrips;
                var item3Title = LocalizedStrings.Alerts;
                var item4Title = LocalizedStrings.News;
                var item5Title = LocalizedStrings.More;

                // Each item pairs a localized title with a drawable icon; the order they are added
                // below fixes the tab positions used by SelectedIndex, badges and OnTabSelected.
                var item1 = new AHBottomNavigationItem(item1Title, Resource.Drawable.ic_mytrip);
                var item2 = new AHBottomNavigationItem(item2Title, Resource.Drawable.ic_alltrips);
                var item3 = new AHBottomNavigationItem(item3Title, Resource.Drawable.ic_notification);
                var item4 = new AHBottomNavigationItem(item4Title, Resource.Drawable.ic_news);
                var item5 = new AHBottomNavigationItem(item5Title, Resource.Drawable.ic_more);
                
                // Add item tabs
                _bottomNavigation.AddItem(item1);   // Position 0
                _bottomNavigation.AddItem(item2);   // Position 1
                _bottomNavigation.AddItem(item3);   // Position 2
                _bottomNavigation.AddItem(item4);   // Position 3
                _bottomNavigation.AddItem(item5);   // Position 4

                // Set properties on the nav component
                _bottomNavigation
                    .SetBehaviorTranslationEnabled(false);
                _bottomNavigation
                    .SetForceTint(true);
                _bottomNavigation
                    .SetForceTitlesDisplay(true);
                _bottomNavigation
                    .SetColored(true);

                // When the cast failed this whole block is skipped, leaving a static bar with no
                // listener, so taps are not reported anywhere.
                if (_customElement != null)
                {
                    // Set the item properties set on the custom element
                    _bottomNavigation
                        .SetNotification(_customElement.AlertsBadgeNumber, Navigator.TabIndex.Alerts);

                    // The starting tab is selected before this renderer is registered as listener,
                    // so this initial selection does not reach OnTabSelected.
                    _bottomNavigation
                        .SetCurrentItem(_customElement.SelectedIndex, true);

                    // Set the options
                    _bottomNavigation
                        .SetOnTabSelectedListener(this);

                    _bottomNavigation
                        .SetIsMainPage(_customElement.IsMainPage);

                    _bottomNavigation
                        .SetUpdatedItemHandler(_customElement.OnItemsUpdated);
                }

                // Hands the configured bar to Xamarin.Forms as this renderer's Control.
                SetNativeControl(_bottomNavigation);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Each bound property maps to one bar update; the checks are separate ifs, but one
            // event carries one name, so at most one matches.
            if (e.PropertyName == BottomNavigationView.AlertsBadgeNumberProperty.PropertyName)
            {
                if (_customElement == null) return;

                _bottomNavigation.SetNotification(_customElement.AlertsBadgeNumber, Navigator.TabIndex.Alerts);
            }
            if (e.PropertyName == BottomNavigationView.MoreBadgeNumberProperty.PropertyName)
            {
                if (_customElement == null) return;

                // The More badge is applied only on change; unlike the alerts badge it is not
                // copied when the bar is first built.
                _bottomNavigation.SetNotification(_customElement.MoreBadgeNumber, Navigator.TabIndex.More);
            }
            if (e.PropertyName == BottomNavigationView.SelectedIndexProperty.PropertyName)
            {
                if (_customElement == null) return;

                _bottomNavigation.SetCurrentItem(_customElement.SelectedIndex, true);
            } 
        }


        /// <summary>
        /// Listener callback for taps, where position is the tapped tab's index in the order items
        /// were added; returns false only when no bar exists.
        /// </summary>
        public bool OnTabSelected(int position, bool wasSelected)
        {
            if (_bottomNavigation == null) return false;

            // Forwards the index to the element's command so shared Forms code decides what the
            // tap does; wasSelected is ignored, so re-tapping the current tab also runs the
            // command.
            _customElement.TapClicked.Execute(position);

            // Reset the alerts count since the user has selected that tab
            if (position == Navigator.TabIndex.Alerts)
            {
                // An empty string clears the badge on the bar only; the element's
                // AlertsBadgeNumber is not reset here.
                _bottomNavigation.SetNotification(string.Empty, position);
            }
            
            return true;
        }
    }
}
