// Stand-in for Xamarin.Forms.Platform.Android's own exports (not served here): the default renderers Forms
// registers for the controls this stand-in renders.
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(LabelRenderer))]
[assembly: ExportRenderer(typeof(Editor), typeof(EditorRenderer))]
[assembly: ExportRenderer(typeof(WebView), typeof(WebViewRenderer))]
[assembly: ExportRenderer(typeof(Xamarin.Forms.Maps.Map), typeof(Xamarin.Forms.Maps.Android.MapRenderer))]
