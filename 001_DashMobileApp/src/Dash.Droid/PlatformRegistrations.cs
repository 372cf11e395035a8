using Dash.Droid.CustomRenderers;
using Dash.Droid.DependencyServices;
using Dash.Droid.Effects;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Views.Controls;
using Xamarin.Forms;

// The Android implementations DependencyService.Get<T>() hands to Forms…
[assembly: Dependency(typeof(DeviceAndroid))]
[assembly: Dependency(typeof(CalendarEventsAndroid))]
[assembly: Dependency(typeof(DroidExceptionReporter))]
[assembly: Dependency(typeof(DroidHudService))]
[assembly: Dependency(typeof(DroidFileStorage))]
[assembly: Dependency(typeof(DroidScreen))]
[assembly: Dependency(typeof(DroidFabControlFactory))]
[assembly: Dependency(typeof(DroidEmailComposer))]

// …the renderers of the app's controls that don't export themselves…
[assembly: ExportRenderer(typeof(HtmlLabel), typeof(HtmlLabelRenderer))]
[assembly: ExportRenderer(typeof(ChatEditor), typeof(ChatEditorDroidRenderer))]
[assembly: ExportRenderer(typeof(ChatInputBarView), typeof(ChatInputBarViewDroidRenderer))]
[assembly: ExportRenderer(typeof(SegmentedButton), typeof(DroidSegmentedButtonRenderer))]
[assembly: ExportRenderer(typeof(CustomWebView), typeof(WebViewCustomRenderer))]
[assembly: ExportRenderer(typeof(HideBottomLineEditor), typeof(HideBottomLineEditorRenderer))]

// …and the effects, which Forms resolves as "Dash.Effects.<name>".
[assembly: ResolutionGroupName("Dash.Effects")]
[assembly: ExportEffect(typeof(TextViewAutoshrinkEffect), "LabelAutoshrinkEffect")]
[assembly: ExportEffect(typeof(TextViewClickableLinkEffect), "LinkedLabelEffect")]
