/*
 * Android renderer for the chat editor that limits the native text field to five lines, clears its
 * background, and maps a ChatEditor's ReturnType onto the soft keyboard's IME action. The action
 * is set when the element is attached and again whenever ReturnTypeProperty changes, both times
 * through GetImeOptions.
 */
using Android.Content;
using Android.Views.InputMethods;
using Dash.Forms.CustomRenderers;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AEditor = Xamarin.Forms.Platform.Android.EditorRenderer;
using AColor = Android.Graphics.Color;

namespace Dash.Droid.CustomRenderers
{
    public class ChatEditorDroidRenderer : AEditor
    {
        public ChatEditorDroidRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // SetMaxLines caps the field's height at five lines of text as the message grows.
                Control.SetMaxLines(5);
                Control.SetBackgroundColor(AColor.Transparent);

                // Only ChatEditor exposes ReturnType; a plain Editor keeps the native default IME
                // action.
                if (e.NewElement is ChatEditor editor)
                {
                    Control.ImeOptions = GetImeOptions(editor.ReturnType);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Changes from a sender that is not a ChatEditor, or raised before the native control
            // exists, are ignored.
            if (!(sender is ChatEditor editor) || Control == null)
            {
                return;
            }

            if (e.PropertyName == ChatEditor.ReturnTypeProperty.PropertyName)
            {
                Control.ImeOptions = GetImeOptions(editor.ReturnType);
            }
        }

        static ImeAction GetImeOptions(ReturnType returnType)
        {
            switch (returnType)
            {
                case ReturnType.Go:
                    return ImeAction.Go;
                case ReturnType.Next:
                    return ImeAction.Next;
                case ReturnType.Send:
                    return ImeAction.Send;
                case ReturnType.Search:
                    return ImeAction.Search;
                case ReturnType.Done:
                    return ImeAction.Done;
                // Default and any value not listed above fall back to Unspecified, which leaves
                // the keyboard to choose its own action key.
                case ReturnType.Default:
                default:
                    return ImeAction.Unspecified;
            }
        }
    }
}
