/*
 * Builds a page where the user enters space-separated email addresses for a calendar subscription,
 * with the action bar save icon bound to the view model's SaveCommand. The Entry is two-way bound
 * to the view model's EmailAddresses, and addresses chosen in the platform contact picker are
 * appended to the same text. Tapping the plus image checks contacts read permission first and
 * opens the picker only when it is granted. The picker's choices come back through the
 * OnEmailSelected event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

using Xamarin.Forms;

using FFImageLoading.Forms;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Forms.DependencyServices;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;

namespace Dash.Forms.Views
{
    public class AddCalendarSubscriptionPage : BaseBackNavBarContentPage
    {
        private readonly AddCalendarSubscriptionViewModel _viewModel;

        public AddCalendarSubscriptionPage(string pageTitle, int selectedIndex) : base(pageTitle, selectedIndex)
        {
            // The view model gets the page's Navigation and is also the binding context, so the
            // string paths bound in CreateUI resolve against it.
            _viewModel = new AddCalendarSubscriptionViewModel(Navigation);
            BindingContext = _viewModel;

            CreateUI();
        }

        private void CreateUI()
        {
            ConfigureActionBarIcon("ic_topbar_save.png", LocalizedStrings.Send, _viewModel.SaveCommand);

            var user = DataCache.Instance.User;
            // A missing user or first name falls back to the localized Unknown text, and Trim
            // removes the trailing space left when LastName is null, so a null user gives "Dash -
            // " followed by the Unknown text with no space after it.
            var fullName = ($"Dash - {user?.FirstName ?? LocalizedStrings.Unknown} {user?.LastName}").Trim();

            var instructionsParagraph1Label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = string.Format(LocalizedStrings.CalendarSubscription_Add_Instructions_Paragraph1, fullName),
                Style = Styles.NormalGrayLabelStyle
            };


            var instructionsParagraph2Label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = LocalizedStrings.CalendarSubscription_Add_Instructions_Paragraph2,
                Style = Styles.NormalGrayLabelStyle
            };

            var label = new Label
            {
                Text = LocalizedStrings.EmailAddresses,
                Style = Styles.InputLabelStyle
            };

            var emailAddressTxt = new Entry
            {
                Placeholder = LocalizedStrings.EmailAddresses,
                PlaceholderColor = Styles.Gray3,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Email,
				FontFamily = Styles.DefaultFontFamily
            };


            var plusImage = new CachedImage
            {
                Source = "ic_add.png",
                WidthRequest = 20,
                HeightRequest = 20,
                Margin = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.End
            };

            var emailAddressStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    emailAddressTxt,
                    plusImage
                }
            };

            var stackLayout = new StackLayout
            {
                Spacing = 5,
                Padding = 0,
                Children =
                {
                    instructionsParagraph1Label,
                    instructionsParagraph2Label,
                    label,
                    emailAddressStack
                }
            };

            var content = new StackLayout
            {
                Spacing = 5,
                Padding = 10,
                BackgroundColor = Styles.PearlColor,
                Children =
                {
                    stackLayout
                }
            };

            MainView.Content = new ScrollView
            {
                Content = content
            };
            
            #region Dependency
            var contactManager = DependencyService.Get<IContactManager>();
            
            contactManager.OnEmailSelected += email =>
            {
                if (string.IsNullOrWhiteSpace(emailAddressTxt.Text))
                {
                    emailAddressTxt.Text = email;
                }
                else if (!emailAddressTxt.Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(email, StringComparer.OrdinalIgnoreCase))
                {
                    emailAddressTxt.Text += " " + email;
                }
                // The view model is given the combined text directly, as well as through the
                // Entry's two-way binding.
                _viewModel.EmailAddresses = emailAddressTxt.Text;
            };
            #endregion
            
            plusImage.GestureRecognizers.Clear();
            plusImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async (obj) =>
                {
                    await DisplayContactViewAsync(contactManager);
                })
            });
            
            // The binding is two-way, so both typing in the box and choices from the contact
            // picker reach EmailAddresses.
            emailAddressTxt.SetBinding(Entry.TextProperty, "EmailAddresses", BindingMode.TwoWay);
        }


        private static async Task DisplayContactViewAsync(IContactManager contactManager)
        {
            // Granted opens the contact picker, or shows an unavailable toast when no contact
            // manager was resolved. Unknown does nothing, and any other status shows an access
            // denied toast.
            var status = await PermissionsAdapter.ObtainPermissionStatusAsync<Permissions.ContactsRead>();
            switch (status)
            {
                case PermissionStatus.Granted:
                    if (contactManager != null)
                    {
                        contactManager.DisplayController();
                    }
                    else
                    {
                        AlertAdapter.DisplayToast(string.Format(LocalizedStrings.UnavailableFormat, LocalizedStrings.Contacts));
                    }
                    break;
                case PermissionStatus.Unknown:
                    break;
                default:
                    AlertAdapter.DisplayToast(string.Format(LocalizedStrings.AccessDeniedFormat, LocalizedStrings.Contacts));
                    break;
            }
        }
    }
}
