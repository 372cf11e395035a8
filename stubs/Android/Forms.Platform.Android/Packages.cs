// Stand-in for the Android parts of Lottie.Forms and FFImageLoading.Forms (not served here). Their Init only makes
// sure the platform assembly is loaded, so that its renderers are registered when Forms starts.
namespace Lottie.Forms.Droid
{
    public static class AnimationViewRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init() => IsInitialized = true;
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static bool? FastRendererEnabled { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            FastRendererEnabled = enableFastRenderer;
            IsInitialized = true;
        }
    }
}
