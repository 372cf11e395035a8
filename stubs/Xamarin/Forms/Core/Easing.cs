// Stand-in for Xamarin.Forms.Easing and ViewExtensions: animations end at once (nothing is drawn), with the final values set.
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Easing
    {
        public Easing(Func<double, double> easingFunc)
        {
        }

        public static readonly Easing CubicIn = new Easing(x => x * x * x);

        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1, 3) + 1);
    }

    public static class ViewExtensions
    {
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            view.Opacity = opacity;
            return Task.FromResult(false);
        }
    }
}
