/*
 * Android renderer for the chat input bar that puts the host activity's window into AdjustResize
 * while the bar is attached, so the window resizes above the soft keyboard. When the bar detaches,
 * it restores the mode captured at construction.
 */
using AView = Android.Views.View;
using AActivity = Android.App.Activity;
using ASoftInput = Android.Views.SoftInput;
using Xamarin.Forms.Platform.Android;
using AContext = Android.Content.Context;
using Forms = Xamarin.Forms;
using DViews = Dash.Forms.Views.Controls;
using Plugin.CurrentActivity;

namespace Dash.Droid.CustomRenderers
{
    public sealed class ChatInputBarViewDroidRenderer : ViewRenderer<DViews.ChatInputBarView, AView>
    {
        private readonly AActivity _activity;

        private readonly ASoftInput _originalSoftInputMode;

        public ChatInputBarViewDroidRenderer(AContext context) : base(context)
        {
            // Falls back to the current activity when the renderer's context is not itself an
            // Activity.
            _activity = context as AActivity ?? CrossCurrentActivity.Current.Activity;
            _originalSoftInputMode = _activity.Window.Attributes.SoftInputMode;
        }

        protected override void OnAttachedToWindow()
        {
            _activity.Window.SetSoftInputMode(ASoftInput.AdjustResize);
        }

        protected override void OnDetachedFromWindow()
        {
            _activity.Window.SetSoftInputMode(_originalSoftInputMode);
        }
    }
}
