// Stand-in for Xamarin.Forms.ImageSource and its file, URI and stream kinds. A string converts as in Forms:
// an absolute non-file URI becomes a UriImageSource, anything else a FileImageSource.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public abstract class ImageSource : Element
    {
        internal ImageSource()
        {
        }

        public virtual bool IsEmpty => false;

        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static ImageSource FromUri(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            if (!uri.IsAbsoluteUri)
                throw new ArgumentException("uri is relative", nameof(uri));
            return new UriImageSource { Uri = uri };
        }

        public static implicit operator ImageSource(string source) =>
            Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);

        public static implicit operator ImageSource(Uri uri)
        {
            if (uri == null)
                return null;
            if (!uri.IsAbsoluteUri)
                throw new ArgumentException("uri is relative", nameof(uri));
            return FromUri(uri);
        }
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);

        public string File
        {
            get => (string)GetValue(FileProperty);
            set => SetValue(FileProperty, value);
        }

        public override bool IsEmpty => string.IsNullOrEmpty(File);

        public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);

        public static implicit operator string(FileImageSource file) => file?.File;

        public override string ToString() => File;
    }

    public sealed class UriImageSource : ImageSource
    {
        /// <summary>
        /// Forms' UriProperty accepts only null or an absolute Uri and throws ArgumentException
        /// otherwise; this stub has no such check, so a relative Uri assigned directly is stored,
        /// and only FromUri and the conversions reject one.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);

        public Uri Uri
        {
            get => (Uri)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public override bool IsEmpty => Uri == null;

        public override string ToString() => Uri?.ToString();
    }

    public sealed class StreamImageSource : ImageSource
    {
        public static readonly BindableProperty StreamProperty = BindableProperty.Create(nameof(Stream), typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource), null);

        public Func<CancellationToken, Task<Stream>> Stream
        {
            get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty);
            set => SetValue(StreamProperty, value);
        }

        public override bool IsEmpty => Stream == null;

        public override string ToString() => "(stream)";
    }
}
