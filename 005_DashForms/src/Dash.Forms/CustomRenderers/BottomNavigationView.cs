/*
 * Declares a Xamarin.Forms view with no layout or drawing of its own that only carries bindable
 * state for a bottom tab bar: two badge counts, the selected tab index, two commands and a
 * main-page flag. Each property is a thin wrapper over GetValue/SetValue on its BindableProperty.
 * Every one defaults to two-way binding, so a value written to the property, for example by a
 * renderer, flows back to the bound source.
 */
using Xamarin.Forms;

namespace Dash.Forms.CustomRenderers
{
	public class BottomNavigationView : View
	{
		public static readonly BindableProperty AlertsBadgeNumberProperty =
			BindableProperty.Create(nameof(AlertsBadgeNumber), typeof(int), typeof(BottomNavigationView), 0, BindingMode.TwoWay);

		public static readonly BindableProperty MoreBadgeNumberProperty =
			BindableProperty.Create(nameof(MoreBadgeNumber), typeof(int), typeof(BottomNavigationView), 0, BindingMode.TwoWay);

		/// <summary>
		/// Defaults to 0. TabControlView sets it at construction and compares tapped indices
		/// against it, so it can skip re-selecting the current tab.
		/// </summary>
		public static readonly BindableProperty SelectedIndexProperty =
			BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(BottomNavigationView), 0, BindingMode.TwoWay);

		public static readonly BindableProperty TapClickedProperty =
			BindableProperty.Create(nameof(TapClicked), typeof(Command), typeof(BottomNavigationView), null, BindingMode.TwoWay);

		/// <summary>
		/// TabControlView supplies a Command&lt;int&gt; here, and its argument is the tab index to
		/// switch to.
		/// </summary>
		public static readonly BindableProperty OnItemsUpdatedProperty =
			BindableProperty.Create(nameof(OnItemsUpdated), typeof(Command), typeof(BottomNavigationView), null, BindingMode.TwoWay);

		public static readonly BindableProperty IsMainPageProperty =
			BindableProperty.Create(nameof(IsMainPage), typeof(bool), typeof(BottomNavigationView), false, BindingMode.TwoWay);

		public int AlertsBadgeNumber
		{
			get => (int)GetValue(AlertsBadgeNumberProperty);
			set => SetValue(AlertsBadgeNumberProperty, value);
		}

		public int MoreBadgeNumber
		{
			get => (int)GetValue(MoreBadgeNumberProperty);
			set => SetValue(MoreBadgeNumberProperty, value);
		}

		public int SelectedIndex
		{
			get => (int)GetValue(SelectedIndexProperty);
			set => SetValue(SelectedIndexProperty, value);
		}

		public Command TapClicked
		{
			get => (Command)GetValue(TapClickedProperty);
			set => SetValue(TapClickedProperty, value);
		}

		public Command OnItemsUpdated
		{
			get => (Command)GetValue(OnItemsUpdatedProperty);
			set => SetValue(OnItemsUpdatedProperty, value);
		}

		public bool IsMainPage
		{
			get => (bool)GetValue(IsMainPageProperty);
			set => SetValue(IsMainPageProperty, value);
		}
	}
}
