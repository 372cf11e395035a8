// Stand-in for Xamarin.Essentials.MainThread: runs on the phone's main thread (Phone.MainQueue).
using System;
using Phone;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => MainQueue.IsMainThread;

        // Like Essentials: inline when already on the main thread, queued otherwise.
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                MainQueue.Post(action);
        }
    }
}
