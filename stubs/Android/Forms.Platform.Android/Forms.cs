// Stand-in for Xamarin.Forms.Forms (Android) and Xamarin.FormsMaps (not served here): starting Forms on Android
// registers what the loaded assemblies export (renderers, effects, dependencies), as Forms.Init does.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Registrar.RegisterAll(AppDomain.CurrentDomain.GetAssemblies());
            IsInitialized = true;
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}
