/*
 * Adds a one-way bindable ReturnType to Editor with the default ReturnType.Send; reading it is
 * left to whatever displays the editor.
 */
using Xamarin.Forms;

namespace Dash.Forms.CustomRenderers
{
  public class ChatEditor : Editor
  {
    public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(
      propertyName: nameof(ReturnType),
      returnType: typeof(ReturnType),
      declaringType: typeof(ChatEditor),
      defaultValue: Xamarin.Forms.ReturnType.Send,
      defaultBindingMode: BindingMode.OneWay);

    public ReturnType ReturnType
    {
      get => (ReturnType)GetValue(ReturnTypeProperty);
      set => SetValue(ReturnTypeProperty, value);
    }
  }
}
