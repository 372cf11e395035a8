/*
 * Builds a page that lists trip segments grouped by date, each with a switch the user toggles to
 * choose which events to add. It also has a calendar chooser and an action bar button bound to the
 * view model's CreateCalendarEventsCommand. The segments, the calendar list and the selected
 * calendar all live on the view model and reach the controls through bindings. The calendar row
 * shows the selection as text and opens a hidden Picker when tapped. While the page is visible it
 * listens for a NoCalendars message from the view model, and answers it with an alert before
 * leaving the page.
 */
using Xamarin.Forms;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Dash.Forms.ValueConverters;
using Dash.Forms.Views.Controls;
using Dash.Util;
using FFImageLoading.Forms;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;

namespace Dash.Forms.Views
{
    public class AddToCalendarPage: BaseBackNavBarContentPage
    {
        private readonly AddToCalendarPageViewModel _calendarVm;

        public AddToCalendarPage(string pageTitle, int selectedIndex, ISegment[] segments): base(pageTitle, selectedIndex)
        {
            // The segments go to the view model, which exposes them as Segments for the grouped
            // list below.
            _calendarVm = new AddToCalendarPageViewModel(Navigation, segments);
            BindingContext = _calendarVm;

            ConfigureActionBarIcon("ic_topbar_add.png", LocalizedStrings.Save, _calendarVm.CreateCalendarEventsCommand);

            var instructionLabel = new Label
            {
                TextColor = Styles.LightBlackTextColor,
                Text = LocalizedStrings.SelectEventsToShare,
                FontSize = Device.RuntimePlatform == "iOS" 
                    ? 15 
                    : Device.GetNamedSize(NamedSize.Default, typeof(Label)),
				FontFamily = Styles.DefaultFontFamily
            };

            var instructionsStack = new StackLayout
            {
                Padding = 12,
                BackgroundColor = Styles.PearlColor,
                Children =
                {
                    instructionLabel
                }
            };

            var calendarLabel = new Label
            {
                TextColor = Styles.LightBlackTextColor,
                Text = LocalizedStrings.Calendar,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
				FontFamily = Styles.DefaultFontFamily
            };


            var calendarChoiceLabel = new Label
            {
                TextColor = Styles.BlackTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
				FontFamily = Styles.DefaultFontFamily
            };

            var dropdownImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromFile("ic_dropdown.png")
            };

            // The picker stays invisible. The label and dropdown image stand in for it, and the
            // row's tap handler focuses the picker to bring up its chooser.
            var calendarPicker = new Picker
            {
                IsVisible = false,
				FontFamily = Styles.DefaultFontFamily
            };


            var calendarSelection = new StackLayout
            {
                Spacing = 5,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children =
                {
                    calendarChoiceLabel,
                    dropdownImage,
                    calendarPicker
                }
            };

            var calendarChoice = new StackLayout
            {
                Padding = 12,
                Spacing = 5,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    calendarLabel,
                    calendarSelection
                }
            };

            var tripsListView = new ListView(Helpers.RuntimePlatform.GetGroupedListViewCachingStrategy())
            {
				ItemTemplate = new DataTemplate(CreateTripCell),
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowHeight = 60,
				SeparatorVisibility = SeparatorVisibility.None,
				IsGroupingEnabled = true,
				GroupHeaderTemplate = new DataTemplate(CreateHeaderCell)
			};

            var content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    instructionsStack,
                    calendarChoice,
                    tripsListView
                }
            };

            MainView.Content = content;
            
            calendarSelection.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((o) =>
                {
                    // Focus is queued on the main thread, where the picker's chooser can open.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        calendarPicker.Focus();
                    });
                })
            });

            tripsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(_calendarVm.Segments));
            // Clearing the selection on each tap keeps rows from staying highlighted. Events are
            // chosen through each cell's switch instead.
            tripsListView.ItemTapped += (sender, e) => {
                tripsListView.SelectedItem = null;
            };
            calendarPicker.SetBinding(Picker.ItemsSourceProperty, nameof(_calendarVm.Calendars), BindingMode.OneWay);
            // The binding is two-way, so a choice in the picker sets SelectedCalendar, which the
            // label below then shows through ToStringConverter.
            calendarPicker.SetBinding(Picker.SelectedItemProperty, nameof(_calendarVm.SelectedCalendar),
                BindingMode.TwoWay);
            calendarChoiceLabel.SetBinding(Label.TextProperty, nameof(_calendarVm.SelectedCalendar), BindingMode.OneWay,
                new ToStringConverter());
        }

        private Cell CreateHeaderCell()
        {
            // The list view sets each header's binding context to its group, so Key is the group's
            // key. The format renders it as the weekday name, a period, the month name, a
            // two-digit day and a four-digit year.
            var header = new DateSeparatorHeader
            {
                BindingContext = _calendarVm.Segments
            };

            header.Text.SetBinding(Label.TextProperty, new Binding
            {
                Path = "Key",
                StringFormat = "{0:dddd. MMMM dd, yyyy}"
            });

            return header;
        }

        private Cell CreateTripCell()
        {
            var cell = new ImageWithSwitchCell
            {
                BindingContext = _calendarVm.Segments
            };

            cell.TitleLbl.SetBinding(Label.TextProperty, "Title");
            cell.DateLbl.SetBinding(Label.TextProperty, "FormattedDate");
            cell.Icon.SetBinding(CachedImage.SourceProperty, "Icon");
            // The binding is two-way, so flipping the switch writes IsSelected back to the item
            // the cell shows. This is how the user picks the events to share.
            cell.Switch.SetBinding(Switch.IsToggledProperty, "IsSelected", BindingMode.TwoWay);

            return cell;
        }

        /// <summary>
        /// Handle "NoCalendars" message sent from the View Model
        /// </summary>
        private async void OnNoCalendarsAvailable(AddToCalendarPageViewModel viewModel)
        {
            // The alert is awaited before popping, so the page closes only after the user
            // dismisses it.
            await AlertAdapter.DisplayAlertAsync(LocalizedStrings.NoCalendars);
            await Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Add to Calendar");

            // This is paired with the Unsubscribe in OnDisappearing, so the handler runs only
            // while the page is on screen. Each appearance adds one subscription instead of piling
            // them up.
            MessagingCenter.Subscribe<AddToCalendarPageViewModel>(this, "NoCalendars", OnNoCalendarsAvailable);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Resets the busy flag on FloatingButtonScreen whenever the page leaves the screen.
            FloatingButtonScreen.IsBusyLock = false;
            MessagingCenter.Unsubscribe<AddToCalendarPageViewModel>(this, "NoCalendars");
        }
    }
}
