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
