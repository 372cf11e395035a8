using System;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Controls;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Dash.Forms.DependencyServices
{
    /// <summary>
    /// Single entry point for floating action buttons. Every overload ends in the platform
    /// IFabControlFactory that Instance resolves.
    /// </summary>
    public class FabControlFactory
    {
        private static FabControlFactory _instance;
        private readonly IFabControlFactory _fabControlFactoryForPlatform;

        /// <summary>
        /// Resolved on first use and kept for the life of the app, so whatever DependencyService
        /// returns on that first call is what every later call uses.
        /// </summary>
        public static FabControlFactory Instance => _instance ?? (_instance = new FabControlFactory(DependencyService.Get<IFabControlFactory>()));

        private FabControlFactory(IFabControlFactory fabControlFactoryForPlatform)
        {
            _fabControlFactoryForPlatform = fabControlFactoryForPlatform;
        }

        /// <summary>
        /// The defaults put the button at the bottom-right corner (x = 1, y = 1 with
        /// PositionProportional) in its own size (-1).
        /// </summary>
        internal IFabControl BuildFloatingActionButton(Layout<View> mainLayout, FloatingButtonScreen contextActionsView = null, EventHandler clickHandler = null,
          float x = 1, float y = 1, float height = -1, float width = -1, string openIcon = null, string closeIcon = null, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.PositionProportional)
        {
            // A missing close icon falls back to the open icon, so the button keeps the same image
            // in both states.
            return _fabControlFactoryForPlatform.BuildFloatingActionButton(mainLayout, contextActionsView, clickHandler, x, y, height, width, openIcon, closeIcon ?? openIcon, flags);
        }

        // The pages name the arguments above in their own ways; the overloads below hand them on. This one supplies its own
        // values: the button stands at the right edge (x = 1) in its own size (-1: AbsoluteLayout.AutoSize).
        internal IFabControl BuildFloatingActionButton(Layout<View> mainLayout, FloatingButtonScreen contextActionsView, EventHandler openButtonHandler, float absY,
          string iconOpenFileName = null, string iconCloseFileName = null)
        {
            return BuildFloatingActionButton(mainLayout, contextActionsView, openButtonHandler, 1, absY, -1, -1, iconOpenFileName, iconCloseFileName);
        }

        // With the layout flags; a null height or width is -1 (the button's own size).
        internal IFabControl BuildFloatingActionButton(Layout<View> mainLayout, FloatingButtonScreen contextActionsView, EventHandler contextualChatClickHandler,
          float xProportional, float yProportional, float? xConstant, float? yConstant, string defaultIcon, string pressedIcon, AbsoluteLayoutFlags flags)
        {
            return BuildFloatingActionButton(mainLayout, contextActionsView, contextualChatClickHandler, xProportional, yProportional, xConstant ?? -1, yConstant ?? -1, defaultIcon, pressedIcon, flags);
        }

        // As the one above, with the default flags.
        internal IFabControl BuildFloatingActionButton(Layout<View> hostLayout, FloatingButtonScreen contextActionsView, EventHandler onFloatingButtonTappedEvent,
          float xConstraint, float yConstraint, float? xProportionalPosition, float? yProportionalPosition, string openedButtonIconPath, string closedButtonIconPath)
        {
            return BuildFloatingActionButton(hostLayout, contextActionsView, onFloatingButtonTappedEvent, xConstraint, yConstraint, xProportionalPosition ?? -1, yProportionalPosition ?? -1, openedButtonIconPath, closedButtonIconPath);
        }

        // A button without context actions (the chat button), in its own size.
        internal IFabControl BuildFloatingActionButton(Layout<View> mainLayout, EventHandler floatingButtonEvent, float heightFactor, float proportionalY,
          string normalButtonImage, string openButtonImage)
        {
            return BuildFloatingActionButton(mainLayout, null, floatingButtonEvent, heightFactor, proportionalY, -1, -1, normalButtonImage, openButtonImage);
        }

        // A button without a click handler: it only opens and closes its context actions.
        internal IFabControl BuildFloatingActionButton(Layout<View> mainLayout, FloatingButtonScreen contextActionsView, float anchorX, float anchorY,
          float translationX, float translationY, string unpressedImage, string pressedImage)
        {
            return BuildFloatingActionButton(mainLayout, contextActionsView, null, anchorX, anchorY, translationX, translationY, unpressedImage, pressedImage);
        }

        /// <summary>
        /// Turns a height in layout units into a proportional Y measured from the top. For example,
        /// 100 on an 800-unit screen gives 1 - 100/800 = 0.875.
        /// </summary>
        internal static float CalculateYProportionalPosition(float proportionalHeight)
        {
            double deviceHeight = ScreenHelper.Instance.Height;
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the screen height is divided by Density so that it is in the same
                // units as proportionalHeight. For example, 1920 at density 3 gives 640, and 100
                // then gives 0.84375.
                deviceHeight /= ScreenHelper.Instance.Density; // need to convert to "logical" pixels, see https://developer.xamarin.com/guides/cross-platform/application_fundamentals/layout/size_units/?tabs=android
            }
            return 1 - (proportionalHeight / (float)deviceHeight);
        }
    }
}
