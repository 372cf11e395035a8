/*
 * Creates DroidFabControl buttons that switch between open and closed on each tap and then pass
 * the tap on to the caller's handler. Icon names in Forms image form are turned into drawable ids
 * by resource name. Init must store a context before any button is built, and that static context
 * is shared by every button built afterwards.
 */
using System;
using System.IO;
using Android.Content;
using Dash.Forms.DependencyServices;
using Dash.Forms.Views.Controls;
using Xamarin.Forms;

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// Builds the Material floating action buttons the pages place over their layouts.
    /// </summary>
    public class DroidFabControlFactory : IFabControlFactory
    {
        private const string DefaultOpenIcon = "ic_fab_open.png";
        private const string DefaultCloseIcon = "ic_fab_close.png";

        /// <summary>
        /// Static and set by Init; every button built later uses this same context.
        /// </summary>
        private static Context _context;

        public static void Init(Context context)
        {
            _context = context;
        }

        public IFabControl BuildFloatingActionButton(
            Layout<View> mainLayout,
            FloatingButtonScreen contextActionsView,
            EventHandler clickHandler,
            float x,
            float y,
            float? width,
            float? height,
            string openIcon,
            string closeIcon,
            AbsoluteLayoutFlags flags)
        {
            if (_context == null)
            {
                // Fails loudly instead of building a button without a context.
                throw new InvalidOperationException($"{nameof(DroidFabControlFactory)}.{nameof(Init)} must be called before building a button.");
            }

            var fab = new DroidFabControl(
                _context,
                mainLayout,
                contextActionsView,
                x,
                y,
                width,
                height,
                GetDrawableId(openIcon ?? DefaultOpenIcon),
                GetDrawableId(closeIcon ?? DefaultCloseIcon),
                flags);

            // Closed at first: the open icon shows and the context actions are hidden.
            fab.Close();

            fab.Click += (sender, e) =>
            {
                // The state flips before clickHandler runs, so the handler sees the new state.
                if (fab.State == DroidFabControl.FabState.Closed)
                {
                    fab.Open();
                }
                else
                {
                    fab.Close();
                }

                clickHandler?.Invoke(sender, e);
            };

            if (contextActionsView != null)
            {
                // Closing the context actions view also closes the button, keeping the two in the
                // same state.
                contextActionsView.Close += fab.OnCloseContextActionView;
            }

            return fab;
        }

        /// <summary>
        /// The drawable of an icon named like a Forms image ("ic_fab_open.png").
        /// </summary>
        private static int GetDrawableId(string iconName)
        {
            if (string.IsNullOrEmpty(iconName))
            {
                // 0 stands for no drawable, which is also what GetIdentifier returns for an
                // unknown name.
                return 0;
            }

            // "ic_fab_open.png" becomes "ic_fab_open" and is looked up among this package's
            // drawables.
            return _context.Resources.GetIdentifier(Path.GetFileNameWithoutExtension(iconName), "drawable", _context.PackageName);
        }
    }
}
