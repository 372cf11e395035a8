using System;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Controls;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Dash.Forms.DependencyServices
{
    public class FabControlFactory
    {
        private static FabControlFactory _instance;
        private readonly IFabControlFactory _fabControlFactoryForPlatform;

        public static FabControlFactory Instance => _instance ?? (_instance = new FabControlFactory(DependencyService.Get<IFabControlFactory>()));

        private FabControlFactory(IFabControlFactory fabControlFactoryForPlatform)
        {
            _fabControlFactoryForPlatform = fabControlFactoryForPlatform;
        }

        internal IFabControl BuildFloatingActionButton(Layout<View> mainLayout, FloatingButtonScreen contextActionsView = null, EventHandler clickHandler = null,
          float x = 1, float y = 1, float height = -1, float width = -1, string openIcon = null, string closeIcon = null, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.PositionProportional)
        {
            return _fabControlFactoryForPlatform.BuildFloatingActionButton(mainLayout, contextActionsView, clickHandler, x, y, height, width, openIcon, closeIcon ?? openIcon, flags);
        }

        // The pages name the arguments above in their own ways; these hand them on unchanged.
        internal IFabControl BuildFloatingActionButton(Layout<View> mainLayout, FloatingButtonScreen contextActionsView, EventHandler openButtonHandler, float absY, string iconOpenFileName = null, string iconCloseFileName = null) => BuildFloatingActionButton(mainLayout, contextActionsView, openButtonHandler, 1, absY, -1, -1, iconOpenFileName, iconCloseFileName);
        internal IFabControl BuildFloatingActionButton(Layout<View> mainLayout, FloatingButtonScreen contextActionsView, EventHandler contextualChatClickHandler, float xProportional, float yProportional, float? xConstant, float? yConstant, string defaultIcon, string pressedIcon, AbsoluteLayoutFlags flags) => BuildFloatingActionButton(mainLayout, contextActionsView, contextualChatClickHandler, xProportional, yProportional, xConstant ?? -1, yConstant ?? -1, defaultIcon, pressedIcon, flags);
        internal IFabControl BuildFloatingActionButton(Layout<View> hostLayout, FloatingButtonScreen contextActionsView, EventHandler onFloatingButtonTappedEvent, float xConstraint, float yConstraint, float? xProportionalPosition, float? yProportionalPosition, string openedButtonIconPath, string closedButtonIconPath) => BuildFloatingActionButton(hostLayout, contextActionsView, onFloatingButtonTappedEvent, xConstraint, yConstraint, xProportionalPosition ?? -1, yProportionalPosition ?? -1, openedButtonIconPath, closedButtonIconPath);
        internal IFabControl BuildFloatingActionButton(Layout<View> mainLayout, EventHandler floatingButtonEvent, float heightFactor, float proportionalY, string normalButtonImage, string openButtonImage) => BuildFloatingActionButton(mainLayout, null, floatingButtonEvent, heightFactor, proportionalY, -1, -1, normalButtonImage, openButtonImage);
        internal IFabControl BuildFloatingActionButton(Layout<View> mainLayout, FloatingButtonScreen contextActionsView, float anchorX, float anchorY, float translationX, float translationY, string unpressedImage, string pressedImage) => BuildFloatingActionButton(mainLayout, contextActionsView, null, anchorX, anchorY, translationX, translationY, unpressedImage, pressedImage);

        internal static float CalculateYProportionalPosition(float proportionalHeight)
        {
            double deviceHeight = ScreenHelper.Instance.Height;
            if (Device.RuntimePlatform == Device.Android)
            {
                deviceHeight /= ScreenHelper.Instance.Density; // need to convert to "logical" pixels, see https://developer.xamarin.com/guides/cross-platform/application_fundamentals/layout/size_units/?tabs=android
            }
            return 1 - (proportionalHeight / (float)deviceHeight);
        }
    }
}
