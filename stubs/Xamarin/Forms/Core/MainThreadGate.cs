// Stand-in helper for Xamarin.Forms: work that touches elements runs on the phone's main thread when there is one
// (the host has set Phone.MainQueue.MainThreadId); without a host it runs where it is.
using System;
using Phone;

namespace Xamarin.Forms
{
    internal static class MainThreadGate
    {
        public static bool InvokeRequired => MainQueue.MainThreadId != -1 && !MainQueue.IsMainThread;

        public static void Run(Action action)
        {
            if (InvokeRequired)
                MainQueue.Post(action);
            else
                action();
        }
    }
}
