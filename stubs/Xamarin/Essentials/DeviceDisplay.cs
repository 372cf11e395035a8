// Stand-in for Xamarin.Essentials.DeviceDisplay: the phone's screen does not rotate, so the change event never fires.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
    }
}
