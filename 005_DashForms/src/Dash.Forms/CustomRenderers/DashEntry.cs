/*
 * Extends Entry with bindable styling values (return-key text, an image, line colours, text
 * colour) and three bindable command slots. It also declares its own Completed event, which
 * callers raise through InvokeCompleted. Defaults come from Styles or plain constants. Nothing in
 * this class reads these values; they are stored for whatever displays the entry.
 */
using System;
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.CustomRenderers
{
    public sealed class DashEntry : Entry
    {
        /// <summary>
        /// Hides Entry's inherited event of the same name, and the base Entry never raises this
        /// one, only InvokeCompleted does. The empty initial handler keeps it from being null.
        /// </summary>
        public event EventHandler<EventArgs> Completed = (a,b) => {};

        /// <summary>
        /// Passes this entry as the sender when none is given, while e is passed on as given, so
        /// handlers may receive null event args.
        /// </summary>
        public void InvokeCompleted(object sender = null, EventArgs e = null)
        {
            Completed?.Invoke(sender ?? this, e);
        }

        /// <summary>
        /// ReturnText defaults to an empty string rather than null, so readers can test its length
        /// without a null check.
        /// </summary>
        public static readonly BindableProperty ReturnTextProperty = BindableProperty.Create(
            propertyName: "ReturnText",
            returnType: typeof(string),
            declaringType: typeof(DashEntry),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.OneWay);

        public string ReturnText
        {
            get => (string)GetValue(ReturnTextProperty);
            set => SetValue(ReturnTextProperty, value);
        }

        /// <summary>
        /// Image and the three command properties further down all default to null until they are
        /// set.
        /// </summary>
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
            propertyName: "Image",
            returnType: typeof(ImageSource),
            declaringType: typeof(DashEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        public ImageSource Image
        {
            get => (ImageSource) GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public static readonly BindableProperty LineColorProperty = BindableProperty.Create(
            propertyName: "LineColor",
            returnType: typeof(Color),
            declaringType: typeof(DashEntry),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.OneWay);

        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        /// <summary>
        /// Default colours come from the shared Styles helper and are read once, when the property
        /// is registered.
        /// </summary>
        public static readonly BindableProperty ActiveLineColorProperty = BindableProperty.Create(
            propertyName: "ActiveLineColor",
            returnType: typeof(Color),
            declaringType: typeof(DashEntry),
            defaultValue: Styles.PriledorBlue,
            defaultBindingMode: BindingMode.OneWay);

        public Color ActiveLineColor
        {
            get => (Color)GetValue(ActiveLineColorProperty);
            set => SetValue(ActiveLineColorProperty, value);
        }

        public static readonly BindableProperty CustomTextColorProperty = BindableProperty.Create(
            propertyName: "CustomTextColor",
            returnType: typeof(Color),
            declaringType: typeof(DashEntry),
            defaultValue: Styles.BlackTextColor,
            defaultBindingMode: BindingMode.OneWay);

        public Color CustomTextColor
        {
            get => (Color)GetValue(CustomTextColorProperty);
            set => SetValue(CustomTextColorProperty, value);
        }

        /// <summary>
        /// ImageClick, HideKeyboard and ShowKeyboard are command slots that this class never
        /// executes; anyone calling Execute on them must check for null first.
        /// </summary>
        public static readonly BindableProperty ImageClickProperty = BindableProperty.Create(
            propertyName: "ImageClick",
            returnType: typeof(Command),
            declaringType: typeof(DashEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        public Command ImageClick
        {
            get => (Command)GetValue(ImageClickProperty);
            set => SetValue(ImageClickProperty, value);
        }

        public static readonly BindableProperty HideKeyboardProperty = BindableProperty.Create(
            propertyName: "HideKeyboard",
            returnType: typeof(Command),
            declaringType: typeof(DashEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        public Command HideKeyboard
        {
            get => (Command)GetValue(HideKeyboardProperty);
            set => SetValue(HideKeyboardProperty, value);
        }

        public static readonly BindableProperty ShowKeyboardProperty = BindableProperty.Create(
            propertyName: "ShowKeyboard",
            returnType: typeof(Command),
            declaringType: typeof(DashEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        public Command ShowKeyboard
        {
            get => (Command)GetValue(ShowKeyboardProperty);
            set => SetValue(ShowKeyboardProperty, value);
        }
    }
}
