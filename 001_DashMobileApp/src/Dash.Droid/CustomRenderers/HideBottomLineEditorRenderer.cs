/*
 * An Android renderer for the Xamarin.Forms Editor that sets the native control's background to
 * transparent on every element change, which removes the background's bottom line.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;

namespace Dash.Droid.CustomRenderers
{
    using Editor = Xamarin.Forms.Editor;


    public class HideBottomLineEditorRenderer : EditorRenderer
    {
        public HideBottomLineEditorRenderer(Context context) :
            base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            Control?.SetBackgroundColor(Color.Transparent);
        }
    }
}
