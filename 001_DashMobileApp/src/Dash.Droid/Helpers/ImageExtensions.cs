/*
 * Picks the Xamarin.Forms Android image handler that matches an ImageSource's concrete type: URI,
 * file or stream. Any other type, or a null source, yields null, so callers must check the result.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Dash.Droid.Helpers
{
    public static class ImageExtensions
    {
        internal static IImageSourceHandler GetHandler(this ImageSource source)
        {
            IImageSourceHandler returnValue = null;

            // Checks are by type, so subclasses of these sources get the same handler.
            if (source is UriImageSource)
            {
                returnValue = new ImageLoaderSourceHandler();
            }
            else if (source is FileImageSource)
            {
                returnValue = new FileImageSourceHandler();
            }
            else if (source is StreamImageSource)
            {
                returnValue = new StreamImagesourceHandler();
            }

            return returnValue;
        }
    }
}
