// Stand-in for Xamarin.Forms.Platform.Android.PlatformEffect (not served here): an effect on Android decorates the
// native view of its element (Control) inside the element's renderer (Container). Renderers set both, then attach.
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// No OnElementPropertyChanged here, unlike Xamarin.Forms.
    /// </summary>
    public abstract class PlatformEffect<TContainer, TControl> : Effect
        where TContainer : class
        where TControl : class
    {
        public TContainer Container { get; internal set; }

        public TControl Control { get; internal set; }
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }
}
