using System.Windows.Input;
using Dash.Common.Localization.Resources;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
	/// <summary>
	/// The settings page class
	/// </summary>
	public class SettingsPage : BaseBackNavBarContentPage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsPage"/> class.
		/// </summary>
		/// <param name="title">The title.</param>
		/// <param name="selectedIndex">Index of the selected.</param>
		public SettingsPage(string title, int selectedIndex) : base(title, selectedIndex)
		{
			// The view model receives this page's Navigation, so the commands bound to the cells
			// below navigate from this page.
			var vm = new SettingsViewModel(Navigation);
			BindingContext = vm;

			var securityTableView = new TableView
			{
				Intent = TableIntent.Menu,
				Root = new TableRoot
				{
					new TableSection(LocalizedStrings.LanguageAndCulture)
					{
						// The cell text is read once here. A later change to CurrentLocalization
						// does not update this label until the page is built again.
						CreateSettingCell(vm.CurrentLocalization.DisplayName, "ic_tools_language.png", vm.OpenLanguageSelectionPageCommand)
					},
					new TableSection(LocalizedStrings.CommunicationPreferences)
					{
						CreateSettingCell(LocalizedStrings.EmailNotifications,
							"ic_settings__email.png", vm.OpenEmailNotificationsCommand),
						CreateSettingCell(LocalizedStrings.PushNotifications,
							"ic_settings__notifications.png", vm.OpenPushNotificationsCommand),
						CreateSettingCell(LocalizedStrings.SharedCalendars,
							"ic_settings__calendar.png", vm.OpenCalendarSubscriptionsCommand)
					}
				}
			};

			MainView.Content = new StackLayout {Spacing = 5, BackgroundColor = Styles.PearlColor, Children = {securityTableView}};

			// Hide save button
			NavigationBar.IconContainer.IsVisible = false;
		}

		/// <summary>
		/// Creates the setting cell with icon.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="icon">The icon.</param>
		/// <param name="command">The command.</param>
		/// <returns></returns>
		private static SettingCell CreateSettingCell(string text, string icon, ICommand command)
		{
			// The icon overload builds on the plain overload and only adds the icon source, so
			// both kinds of cell share the same styling and tap handling.
			var cell = CreateSettingCell(text, command);
			cell.Icon.IsVisible = true;
			cell.Icon.Source = icon;
			return cell;
		}

		/// <summary>
		/// Creates the setting cell.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="command">The command.</param>
		/// <returns></returns>
		private static SettingCell CreateSettingCell(string text, ICommand command)
		{
			var cell = new SettingCell {TitleLbl = {Text = text}};
			cell.Icon.IsVisible = true;
			cell.Separator.IsVisible = false;
			cell.View.BackgroundColor = Color.White;

			// Clearing first leaves the given command as the only tap handler on the cell's view.
			cell.View.GestureRecognizers.Clear();
			cell.View.GestureRecognizers.Add(new TapGestureRecognizer {Command = command});
			return cell;
		}
	}
}
