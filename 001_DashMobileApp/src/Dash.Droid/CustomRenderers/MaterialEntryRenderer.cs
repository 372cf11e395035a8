/*
 * Renders a DashEntry as a Material TextInputLayout inflated from a layout resource, keeping the
 * Forms Entry and the inner EditText in sync. On first attachment OnElementChanged inflates the
 * view, applies keyboard, image, hint, colours and password mode, and gives the element commands
 * that hide or show the soft keyboard. The TextInputLayout is found lazily through NativeView,
 * whose first successful lookup also copies native text changes back to Element.Text, and later
 * property changes call the matching Set method. The return key raises the element's Completed
 * event, and ImageClickListener turns taps on the trailing image into the element's ImageClick
 * command.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Dash.Forms.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Google.Android.Material.TextField;
using Dash.Droid.Helpers;
using Plugin.CurrentActivity;
using ImeAction = Android.Views.InputMethods.ImeAction;
using View = Android.Views.View;
using Color = Xamarin.Forms.Color;

[assembly: ExportRenderer(typeof(DashEntry), typeof(Dash.Droid.CustomRenderers.MaterialEntryRenderer))]
namespace Dash.Droid.CustomRenderers
{
	/// <summary>
	/// Renders a material design entry
	/// </summary>
	public class MaterialEntryRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<Entry, View>
	{
		private TextInputLayout _nativeView;

		/// <summary>
		/// Cached after the first successful lookup; while the layout has no TextInputLayout with
		/// that id it stays null and is searched again on the next access.
		/// </summary>
		private TextInputLayout NativeView => _nativeView ?? (_nativeView = InitializeNativeView());

		private DashEntry _customElement;

		/// <summary>
		/// Inflates the layout without a parent; OnElementChanged passes the result to
		/// SetNativeControl, after which InitializeNativeView can find the layout's children.
		/// </summary>
		protected override View CreateNativeControl()
		{
			return LayoutInflater.From(Context)?
				.Inflate(Resource.Layout.material_entry_layout, null);
		}

		public MaterialEntryRenderer(Context context)
			: base(context)
		{

		}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement == null)
			{
				// SetNativeControl has to run before the Set calls below, because they reach the
				// inner EditText through NativeView, which searches the renderer's own children.
				var newView = CreateNativeControl();
				_customElement = Element as DashEntry;
				SetNativeControl(newView);

				SetKeyboard();
				SetImage();
				SetImageClick();
				SetHintText();
				SetBackgroundColor();
				SetTextColor();
				SetIsPassword();
				// Shared code runs these commands to hide or show the keyboard for this entry.
				_customElement.HideKeyboard = new Command((obj) => HideKeyboard());
				_customElement.ShowKeyboard = new Command((obj) => ShowKeyboard());
				

				// Assign custom dash Return event to the Entry's completed action
				if (_customElement != null)
				{
					if (NativeView?.EditText != null)
					{
						// The IME action is chosen first because SetImeActionLabel is passed the
						// ImeOptions just set.
						SetReturnType(_customElement);

						if (!string.IsNullOrEmpty(_customElement.ReturnText))
						{
							NativeView.EditText.SetImeActionLabel(
								_customElement.ReturnText,
								NativeView.EditText.ImeOptions);
						}

						// Every IME action on the field lands here: with ReturnType.Next focus is
						// left alone, any other type drops focus, and Completed is raised either
						// way.
						NativeView.EditText.EditorAction += (sender, args) =>
						{
							if (_customElement.ReturnType != ReturnType.Next)
							{
								_customElement.Unfocus();
							}

							_customElement.InvokeCompleted(null, null);
						};
					}
				}
			}
		}

		/// <summary>
		/// Maps the Forms return type to an Android IME action; Default maps to Unspecified, and
		/// any value not listed falls back to Done.
		/// </summary>
		private void SetReturnType(DashEntry entry)
		{
			ReturnType type = entry.ReturnType;
			EditText editText = NativeView.EditText;
			switch (type)
			{
				case ReturnType.Go:
					editText.ImeOptions = ImeAction.Go;
					break;
				case ReturnType.Next:
					editText.ImeOptions = ImeAction.Next;
					break;
				case ReturnType.Send:
					editText.ImeOptions = ImeAction.Send;
					break;
				case ReturnType.Search:
					editText.ImeOptions = ImeAction.Search;
					break;
				case ReturnType.Done:
					editText.ImeOptions = ImeAction.Done;
					break;
				case ReturnType.Default:
					editText.ImeOptions = ImeAction.Unspecified;
					break;
				default:
					editText.ImeOptions = ImeAction.Done;
					break;
			}
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// Only these properties are mapped after creation; ReturnType and ReturnText are
			// applied once in OnElementChanged.
			if (e.PropertyName == Entry.PlaceholderProperty.PropertyName)
			{
				SetHintText();
			}
			else if (e.PropertyName == Entry.TextColorProperty.PropertyName)
			{
				SetTextColor();
			}
			else if (e.PropertyName == Entry.BackgroundColorProperty.PropertyName)
			{
				SetBackgroundColor();
			}
			else if (e.PropertyName == Entry.IsPasswordProperty.PropertyName)
			{
				SetIsPassword();
			}
			else if (e.PropertyName == DashEntry.ImageProperty.PropertyName)
			{
				SetImage();
			}
			else if (e.PropertyName == InputView.KeyboardProperty.PropertyName)
			{
				SetKeyboard();
			}
		}

		/// <summary>
		/// Copies the native text back to the Entry when it changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="textChangedEventArgs"></param>
		private void EditTextOnTextChanged(object sender, Android.Text.TextChangedEventArgs textChangedEventArgs)
		{
			// A null Text becomes null; the write is skipped when Element.Text already holds the
			// value, so no extra property change is raised.
			var newText = textChangedEventArgs.Text?.ToString();

			if (!string.Equals(newText, Element.Text))
			{
				Element.Text = newText;
			}
		}

		/// <summary>
		/// Sets the keyboard depending on what property was specified on the Entry
		/// </summary>
		private void SetKeyboard()
		{
			if (NativeView == null)
				return;

				// Only Email and Numeric change the input type; other keyboards keep whatever
				// input type the EditText already has.
				if (_customElement.Keyboard == Keyboard.Email)
				{
					NativeView.EditText.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
				}

				if (_customElement.Keyboard == Keyboard.Numeric)
				{
					NativeView.EditText.InputType = InputTypes.Null;
				}

		}

		/// <summary>
		/// Hides the keyboard from the entry control
		/// </summary>
		private void HideKeyboard()
		{
			// The control's window token tells the input manager which window's soft keyboard to
			// hide; the manager wrapper is disposed after the call.
			using (var inputMethodManager = Control.Context?
				.GetSystemService(Context.InputMethodService) as InputMethodManager)
			{
				// Hide the soft input
				inputMethodManager?.HideSoftInputFromWindow(Control.WindowToken, HideSoftInputFlags.None);
			}
		}

		private void ShowKeyboard()
        {
			// ToggleSoftInput flips the keyboard's state, so if it is already visible this call
			// hides it.
			using (var inputMethodManager = Control.Context?
				.GetSystemService(Context.InputMethodService) as InputMethodManager)
			{
				// Show the soft input
				inputMethodManager?.ToggleSoftInput(ShowFlags.Implicit, HideSoftInputFlags.None);
			}
		}

		/// <summary>
		/// Sets the image displayed within the entry view
		/// </summary>
		private async void SetImage()
		{
			if (_customElement.Image == null)
			{
				return;
			}

			// Loads the bitmap through the Forms handler for the image source type; SetImage is
			// async void, so callers continue before the drawable is applied.
			var loadedImage = await _customElement.Image.GetHandler().LoadImageAsync(
				_customElement.Image, Context);

			try
			{
				var loadedDrawableResult = new BitmapDrawable(loadedImage);

				try
				{
					// Places the drawable in the right-hand slot, index 2 of the compound
					// drawables, which ImageClickListener reads back to measure its width.
					NativeView.EditText.SetCompoundDrawablesWithIntrinsicBounds(null, null, loadedDrawableResult, null);
				}
				finally
				{
					loadedDrawableResult?.Dispose();
				}
			}
			finally
			{
				loadedImage?.Dispose();
			}
		}

		/// <summary>
		/// Sets the ImageClick event to the TouchListener to determine if the end of the text field
		/// was clicked
		/// </summary>
		private void SetImageClick()
		{
			// The listener is attached only here, so ImageClick has to be set when the element is
			// first rendered.
			if (_customElement.ImageClick == null || NativeView == null)
				return;

			NativeView.EditText.SetOnTouchListener(new ImageClickListener(NativeView.EditText, _customElement));
		}

		private void SetIsPassword()
		{
			// Password mode sets a plain-text class with password variation, replacing an email
			// input type set earlier by SetKeyboard.
			if (Element.IsPassword)
			{
				NativeView.EditText.InputType = InputTypes.ClassText
												| InputTypes.TextVariationPassword;
				NativeView.EditText.TransformationMethod = new PasswordTransformationMethod();
			}
			else
			{
				NativeView.EditText.InputType = NativeView.EditText.InputType;
				NativeView.EditText.TransformationMethod = null;
			}
		}

		private void SetBackgroundColor()
		{
			// Colours the whole TextInputLayout rather than only the inner EditText.
			NativeView.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
		}

		private void SetHintText()
		{
			if (NativeView == null)
				return;

			NativeView.Hint = Element.Placeholder;
		}

		private void SetTextColor()
		{
			// Only works if the default color is used
			if (Element.TextColor == Color.Default)
			{
				// Reapplies the EditText's own current colour list.
				NativeView.EditText.SetTextColor(NativeView.EditText.TextColors);
			}
			else
			{
				NativeView.EditText.SetTextColor(Element.TextColor.ToAndroid());
			}
		}

		private TextInputLayout InitializeNativeView()
		{
			// Searches the renderer's view tree, so it succeeds only after SetNativeControl has
			// added the inflated layout.
			var nativeControl = FindViewById<TextInputLayout>(Resource.Id.TextInputLayout1);

			if (nativeControl == null)
				return null;

			// Subscribed once, since NativeView caches the result and does not call this method
			// again after a hit.
			nativeControl.EditText.TextChanged += EditTextOnTextChanged;
			return nativeControl;
		}
	}

	/// <summary>
	/// Determines if the end (image) of the material entry was clicked
	/// </summary>
	public class ImageClickListener : Java.Lang.Object, View.IOnTouchListener
	{
		private readonly EditText _editText;
		private readonly DashEntry _customElement;

		public ImageClickListener(EditText editText, DashEntry customElement)
		{
			_editText = editText;
			_customElement = customElement;
		}

		/// <summary>
		/// Always returns false, so the EditText still handles the touch (focus, cursor) after
		/// ImageClick runs.
		/// </summary>
		public bool OnTouch(View v, MotionEvent e)
		{
			// 2 = right drawable icon index
			var rightIndex = 2;
			if (e.Action == MotionEventActions.Down)
			{
				// Only the down event is checked; with no right-hand drawable the width is null
				// and the touch is passed on.
				var imageWidth = _editText.GetCompoundDrawables()?.ElementAtOrDefault(rightIndex)?.Bounds?.Width();

				if (!imageWidth.HasValue)
				{
					return false;
				}

				// A tap counts as on the image when its X, measured from the left edge, is at
				// least Width minus the image width; a 600 px field with a 48 px icon runs the
				// command for X of 552 or more.
				var imageStart = _editText.Width - imageWidth;

				// If the user tapped the entry where the material-entry has the image
				// execute its command
				if (e.GetX() >= imageStart)
				{
					_customElement.ImageClick.Execute(null);
				}
			}
			return false;
		}
	}
}
