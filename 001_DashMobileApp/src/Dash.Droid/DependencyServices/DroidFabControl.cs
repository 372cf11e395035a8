/*
 * Wraps an Android floating action button as a Xamarin.Forms view that places itself into an
 * absolute layout and switches between an open and a closed state. The constructor only records
 * the target layout, position, size, icons and an optional context-actions view. Nothing appears
 * until AddSelfToLayout wraps the native button, puts it in a padded StackLayout and adds that to
 * the main layout. Open and Close swap the icon and show or hide the context-actions view, and
 * RemoveSelfFromLayout undoes the insertion so the control can be added again. A lock-guarded
 * disposed flag keeps the visibility, add, open and close paths away from the native button after
 * disposal.
 */
using Android.Content;
using Android.Content.Res;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Controls;
using Dash.Util;
using System;
using Android.Media;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Dash.Droid.DependencyServices
{
    public sealed class DroidFabControl : CheckableFab, IFabControl
    {
        /// <summary>
        /// Optional overlay that AddSelfToLayout stretches over the whole main layout; Open shows
        /// it and Close hides it; may be null.
        /// </summary>
        private readonly View _contextActionsView;
        private readonly Layout<View> _mainLayout;
        /// <summary>
        /// Padded, horizontally centred container holding the button's Forms wrapper; this
        /// container, not the button, is what gets positioned in the main layout.
        /// </summary>
        private readonly Layout<View> _fabLayout;
        /// <summary>
        /// Shown while the control is closed, because Close sets it; _closeIcon is shown while
        /// open, because Open sets it.
        /// </summary>
        private readonly int _openIcon;
        private readonly int _closeIcon;
        /// <summary>
        /// Decides whether _x, _y, _width and _height are read as proportions of the main layout or
        /// as absolute units.
        /// </summary>
        private readonly AbsoluteLayoutFlags _flags;
        private readonly double _x;
        private readonly double _y;
        private readonly double _width;
        private readonly double _height;
        /// <summary>
        /// Guards _disposed, which Dispose sets and the public members check before touching the
        /// native button.
        /// </summary>
        private readonly object _disposedLock = new object();

        /// <summary>
        /// Set by AddSelfToLayout and cleared by RemoveSelfFromLayout; while it is non-null a
        /// second add is refused.
        /// </summary>
        private View _formsView;
        private bool _disposed = false;

        public bool IsVisible
        {
            // Only Visible reads as true; Invisible and Gone both read as false.
            get { return Visibility == Android.Views.ViewStates.Visible; }
            set
            {
                lock (_disposedLock)
                {
                    if (_disposed)
                    {
                        return;
                    }
                }

                // Gone rather than Invisible, so a hidden button also gives up its space in the
                // layout.
                Visibility = value ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            }
        }

        public FabState State { get; private set; }

        /// <summary>
        /// This class represents a Material Design FAB, but it is not shown on the screen until
        ///  <see cref="AddSelfToLayout"/> is called.
        /// </summary>
        /// <param name="context">The <see cref="Context"/> parameter for the base constructor.</param>
        public DroidFabControl(Context context, Layout<View> mainContainer, View contextActionsView, double x, double y, double? width, double? height, int openIcon, int closeIcon, AbsoluteLayoutFlags flags) : base(context)
        {
            UseCompatPadding = true;
            State = FabState.Closed;

            _mainLayout = mainContainer;

            _openIcon = openIcon;
            _closeIcon = closeIcon;

            _flags = flags;
            _x = x;
            _y = y;
            // A null width or height becomes AbsoluteLayout.AutoSize, so the container is sized to
            // its content in that direction.
            _width = width ?? AbsoluteLayout.AutoSize;
            _height = height ?? AbsoluteLayout.AutoSize;

            _fabLayout = new StackLayout() { Padding = 8, HorizontalOptions = LayoutOptions.Center };
            _contextActionsView = contextActionsView;

            BackgroundTintList = ColorStateList.ValueOf(Styles.FabColor.ToAndroid());
        }

        /// <summary>
        /// Adds the control to the main layout.
        /// </summary>
        public bool AddSelfToLayout()
        {
            lock (_disposedLock)
            {
                if (_disposed)
                {
                    return false;
                }
            }

            // Refuses when either layout is missing or the button is already added, so a second
            // call never inserts it twice.
            if (_mainLayout == null || _fabLayout == null || _formsView != null)
            {
                return false;
            }

            try
            {
                if (_contextActionsView != null)
                {
                    // Flags All with bounds (0, 0, 1, 1) make the overlay proportional and cover
                    // the whole main layout.
                    AbsoluteLayout.SetLayoutFlags(_contextActionsView, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(_contextActionsView, new Rectangle(0, 0, 1, 1));

                    if (_mainLayout.Parent == null)
                    {
                        _mainLayout.Children.Add(_contextActionsView);
                    }
                }

                // ToView wraps this native view as a Forms view so it can sit inside Forms
                // layouts.
                _formsView = this.ToView();
                _fabLayout.Children.Add(_formsView);
                AbsoluteLayout.SetLayoutFlags(_fabLayout, _flags);
                // For example, with PositionProportional flags and x = 1, y = 1, the container
                // sits at the bottom-right corner of the main layout and is sized by _width and
                // _height.
                AbsoluteLayout.SetLayoutBounds(_fabLayout, new Rectangle(_x, _y, _width, _height));
                _mainLayout.Children.Add(_fabLayout);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is reported in the background, and the method then returns false.
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return false;
        }

        /// <summary>
        /// Removes the current <see cref="DroidFabControl"/> instance from the main layout.
        /// </summary>
        public bool RemoveSelfFromLayout()
        {
            // Only the layouts are checked, so this also runs when the control was never added;
            // removing a child that is not present finds nothing to remove.
            if (_mainLayout == null || _fabLayout == null)
            {
                return false;
            }

            try
            {
                if (_contextActionsView != null)
                {
                    _mainLayout.Children.Remove(_contextActionsView);
                }

                if (_formsView != null)
                {
                    _fabLayout.Children.Remove(_formsView);
                }

                _mainLayout.Children.Remove(_fabLayout);
                // Clearing the wrapper lets a later AddSelfToLayout succeed again.
                _formsView = null;
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return false;
        }

        /// <summary>
        /// Has the event-handler signature so it can be subscribed directly to an event that closes
        /// the context actions.
        /// </summary>
        public void OnCloseContextActionView(object sender, EventArgs e)
        {
            Close();
        }

        public void Open()
        {
            // State changes before the disposal check, so it reads Open even when the icon could
            // not be changed.
            State = FabState.Open;

            lock (_disposedLock)
            {
                if (!_disposed)
                {
                    SetImageResource(_closeIcon);
                }
            }

            if (_contextActionsView != null)
            {
                _contextActionsView.IsVisible = true;
            }
        }

        public void Close()
        {
            lock (_disposedLock)
            {
                if (_disposed)
                {
                    return;
                }
            }

            State = FabState.Closed;
            SetImageResource(_openIcon);

            if (_contextActionsView != null)
            {
                _contextActionsView.IsVisible = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (_disposedLock)
            {
                // Only an explicit dispose (disposing true) marks the control disposed. Base
                // disposal runs under the same lock that the other members use for their checks.
                if (disposing)
                {
                    _disposed = true;
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// A new control starts Closed, as set in the constructor.
        /// </summary>
        public enum FabState
        {
            Closed,
            Open
        }
    }
}
