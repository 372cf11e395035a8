/*
 * Extends TabbedPage with two one-way bindable command slots, UpdateAlertsBadge and
 * UpdateMoreBadge. Each is null until set, and the page itself never executes either of them.
 */
using Xamarin.Forms;

namespace Dash.Forms.CustomRenderers
{
  public class BaseTabbedPage : TabbedPage
  {
    public static readonly BindableProperty UpdateAlertsBadgeProperty = BindableProperty.Create(
            propertyName: "UpdateAlertsBadge",
            returnType: typeof(Command),
            declaringType: typeof(BaseTabbedPage),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);
    
    public static readonly BindableProperty UpdateMoreBadgeProperty = BindableProperty.Create(
      propertyName: "UpdateMoreBadge",
      returnType: typeof(Command),
      declaringType: typeof(BaseTabbedPage),
      defaultValue: null,
      defaultBindingMode: BindingMode.OneWay);
    
    public Command UpdateAlertsBadge
    {
      get => (Command)GetValue(UpdateAlertsBadgeProperty);
      set => SetValue(UpdateAlertsBadgeProperty, value);
    }
    
    /// <summary>
    /// The property is registered with type Command, but this getter casts to
    /// Command&lt;string&gt;, so any value set here must be a Command&lt;string&gt;.
    /// </summary>
    public Command<string> UpdateMoreBadge
    {
      get => (Command<string>)GetValue(UpdateMoreBadgeProperty);
      set => SetValue(UpdateMoreBadgeProperty, value);
    }

    public BaseTabbedPage()
    { }
  }
}
