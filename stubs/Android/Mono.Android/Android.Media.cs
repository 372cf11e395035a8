// Stand-in for Android.Media of Mono.Android (not served here). 001 imports the namespace (DroidFabControl) but
// calls nothing in it yet; the type below only makes the namespace exist.
namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
    }
}
