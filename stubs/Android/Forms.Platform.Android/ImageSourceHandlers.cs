// Stand-in for the image source handlers of Xamarin.Forms.Platform.Android (not served here): each turns one kind
// of ImageSource into a Bitmap. Files are the app's drawables; URIs are downloaded; streams are read. A source that
// gives no image yields null, as in Forms.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;

namespace Xamarin.Forms.Platform.Android
{
    public interface IImageSourceHandler
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken));
    }

    // "name.png" is the drawable "name".
    public sealed class FileImageSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            var file = (imagesource as FileImageSource)?.File;
            if (string.IsNullOrEmpty(file))
                return Task.FromResult<Bitmap>(null);
            if (File.Exists(file))
            {
                using (var stream = File.OpenRead(file))
                    return Task.FromResult(BitmapFactory.DecodeStream(stream));
            }
            var id = context.Resources.GetIdentifier(Path.GetFileNameWithoutExtension(file), "drawable", context.PackageName);
            return Task.FromResult(id == 0 ? null : BitmapFactory.DecodeResource(context.Resources, id));
        }
    }

    public sealed class ImageLoaderSourceHandler : IImageSourceHandler
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            var uri = (imagesource as UriImageSource)?.Uri;
            if (uri == null)
                return null;
            try
            {
                // Downloads the image on every call through its own HttpClient with a 15-second
                // timeout, ignoring the source's caching settings, unlike Forms, which goes
                // through UriImageSource and its download cache.
                using (var stream = await http.GetStreamAsync(uri, cancelationToken).ConfigureAwait(false))
                    return await BitmapFactory.DecodeStreamAsync(stream).ConfigureAwait(false);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                Console.WriteLine($"Image Loading: Error getting stream for {uri}: {e.Message}");
                return null;
            }
        }
    }

    public sealed class StreamImagesourceHandler : IImageSourceHandler
    {
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            var open = (imagesource as StreamImageSource)?.Stream;
            if (open == null)
                return null;
            using (var stream = await open(cancelationToken).ConfigureAwait(false))
                return stream == null ? null : await BitmapFactory.DecodeStreamAsync(stream).ConfigureAwait(false);
        }
    }
}
