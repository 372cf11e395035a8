// Stand-in for Xamarin.Forms' platform-specifics: On<iOS>() and the iOS safe-area flag (kept, not used on Android).
namespace Xamarin.Forms
{
    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TElement : Element
    {
        TElement Element { get; }
    }

    internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TElement : Element
    {
        public PlatformElementConfiguration(TElement element) => Element = element;

        public TElement Element { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS
    {
        iOS()
        {
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Xamarin.Forms.Page;

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);

        public static IPlatformElementConfiguration<iOS, FormsElement> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement> config, bool value)
        {
            config.Element.SetValue(UseSafeAreaProperty, value);
            return config;
        }
    }
}

namespace Xamarin.Forms.Xaml
{
    // Only the namespace is used by the app (its "using" stays valid).
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.Forms.Shapes
{
    // Only the namespace is used by the app; it must stay empty of public types (a Shapes.Rectangle would clash).
    internal static class NamespaceMarker
    {
    }
}
