// Stand-in for Xamarin.Forms.Device: the app runs as on Android; work for the main thread goes to Phone.MainQueue.
using System;
using Phone;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// Fixed to Android in this stub, unlike Xamarin.Forms, which reports the platform the app
        /// actually runs on.
        /// </summary>
        public static string RuntimePlatform => Android;

        public static TargetIdiom Idiom { get; internal set; } = TargetIdiom.Phone;

        public static void BeginInvokeOnMainThread(Action action) =>
            MainQueue.Post(action ?? throw new ArgumentNullException(nameof(action)));

        // Android's text sizes (in device-independent units).
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                default:
                    return targetElementType != null && (typeof(Label).IsAssignableFrom(targetElementType) || typeof(Button).IsAssignableFrom(targetElementType))
                        ? 14
                        : 18;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
    }
}
