// Stand-in for Xamarin.Essentials' FeatureNotSupportedException and FeatureNotEnabledException.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }

        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException() { }

        public FeatureNotEnabledException(string message) : base(message) { }
    }
}
