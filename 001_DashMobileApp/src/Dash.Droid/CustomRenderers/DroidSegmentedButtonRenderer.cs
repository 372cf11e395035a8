/*
 * Renders a SegmentedButton as a Material TabLayout with one tab per string in Items, and keeps
 * SelectedIndex and the selected tab in step in both directions. The TabLayout is created on the
 * first read of NativeView, and that read also registers it as the native control and hooks
 * TabSelected. OnElementChanged builds the tabs and selects the current index. Later Items,
 * ItemsSource and SelectedIndex changes go back through SetTabs or SetActiveTab. _tabs mirrors the
 * TabLayout's tabs so that an index can be turned into a tab.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Dash.Forms.Views.Controls;
using Google.Android.Material.Tabs;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Dash.Droid.CustomRenderers
{
    public class DroidSegmentedButtonRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<SegmentedButton, AView>
    {
        private SegmentedButton _segmentedButton;
        private TabLayout _nativeView;
        private readonly Context _context;
        private bool _disposed;

        private TabLayout NativeView
        {
            // Whichever method reads this first creates the control, so SetNativeControl runs on
            // first use rather than in the constructor.
            get { return _nativeView ?? (_nativeView = InitializeNativeView()); }
        }

        private readonly List<TabLayout.Tab> _tabs = new List<TabLayout.Tab>();

        public DroidSegmentedButtonRenderer(Context context) : base(context) => _context = context;

        private TabLayout InitializeNativeView()
        {
            var control = new TabLayout(_context);

            SetNativeControl(control);

            control.TabSelected += View_TabSelected;

            return control;
        }

        private void View_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            // The inequality check breaks a feedback loop: setting SelectedIndex raises a property
            // change, and SetActiveTab then finds the positions equal and selects nothing.
            if (_segmentedButton != null && _segmentedButton.SelectedIndex != NativeView.SelectedTabPosition)
            {
                _segmentedButton.SelectedIndex = NativeView.SelectedTabPosition;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SegmentedButton> e)
        {
            base.OnElementChanged(e);

            // Tabs and selection are built here only when there is no previous element.
            if (e.OldElement != null)
            {
                return;
            }

            _segmentedButton = Element;

            if (_segmentedButton == null)
            {
                return;
            }

            SetTabs();

            SetActiveTab();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(SegmentedButton.Items) || e.PropertyName == nameof(SegmentedButton.ItemsSource))
            {
                SetTabs();
            }

            if (e.PropertyName == nameof(SegmentedButton.SelectedIndex))
            {
                SetActiveTab();
            }
        }

        private void SetTabs()
        {
            if (_segmentedButton?.Items == null)
            {
                return;
            }

            // Both collections are cleared together so that an index in _tabs matches a TabLayout
            // position. A null Items leaves the existing tabs untouched.
            _tabs.Clear();
            NativeView.RemoveAllTabs();
            
            foreach (var item in _segmentedButton.Items)
            {
                var tab = NativeView.NewTab().SetText(item);

                NativeView.AddTab(tab);

                _tabs.Add(tab);
            }
        }

        private void SetActiveTab()
        {
            if (_segmentedButton == null)
            {
                return;
            }

            if(_segmentedButton.SelectedIndex != NativeView.SelectedTabPosition)
            {
                // ElementAtOrDefault yields null for an index outside the tabs, for example -1, or
                // 3 when there are three tabs, so nothing is selected and no exception is thrown.
                var tab = _tabs.ElementAtOrDefault(_segmentedButton.SelectedIndex);
                tab?.Select();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // _disposed keeps a repeated Dispose call from disposing the TabLayout again.
            if (disposing && !_disposed)
            {
                _nativeView?.Dispose();
                _nativeView = null;

                _disposed = true;
            }
        }
    }
}
