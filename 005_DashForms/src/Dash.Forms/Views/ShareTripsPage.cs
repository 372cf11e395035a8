/*
 * Builds a screen for sharing a trip, or one segment of it, where the user switches on the events
 * to include and picks a share format. The segments come grouped by date from the view model's
 * SegmentsGrouped, each row with a switch bound two-way to the item's IsSelected. A hidden picker
 * holds the format, and its chosen text is copied into the view model's ShareOption. The action
 * bar icon runs ShareCommand, which therefore acts on whatever the switches and picker have
 * already written into the view model.
 */
using System;
using Dash.Data.Models.Interfaces;
using Dash.Common.Localization.Resources;
using Dash.Forms.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Forms.Views.Controls;
using DashUtil = Dash.Util;

namespace Dash.Forms.Views
{
    public class ShareTripsPage : BaseBackNavBarContentPage
    {
        /// <summary>
        /// Created once in the constructor and used as the page's BindingContext; the cell
        /// templates also read it.
        /// </summary>
        private readonly ShareTripsPageViewModel _shareTripVm;

        public ShareTripsPage(string pageTitle, int selectedIndex, ITrip trip, ISegment segment = null) : base(pageTitle, selectedIndex)
        {
            _shareTripVm = new ShareTripsPageViewModel(trip, segment);
            BindingContext = _shareTripVm;
            // The icon's label is the localized Save text, while the command it runs is the view
            // model's ShareCommand.
            ConfigureActionBarIcon($"ic_topbar_share.png", LocalizedStrings.Save, _shareTripVm.ShareCommand);
            
            var mainLabel = new Label
            {
                TextColor = Styles.LightBlackTextColor,
                Text = LocalizedStrings.SelectEventsToShare,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily
            };

            var mainLabelStack = new StackLayout
            {
                Padding = 12,
                BackgroundColor = Styles.PearlColor,
                Children = { mainLabel }
            };

            var viewingAsLbl = new Label
            {
                TextColor = Styles.LightBlackTextColor,
                Text = LocalizedStrings.ViewingAs,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily
            };

            var viewingAsPickerLbl = new Label
            {
                TextColor = Styles.BlackTextColor,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily
            };
            
            // Together with viewingAsPickerLbl, this dropdown icon is what the user sees and taps;
            // the real picker stays invisible.
            var pickerIcon = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                Source = "ic_dropdown.png"
            };

            // Never shown; the pickerStack tap handler opens it by giving it focus.
            var userPicker = new Picker
            {
                IsVisible = false,
                FontFamily = Styles.DefaultFontFamily
            };

            var pickerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 5,
                Children =
                {
                    viewingAsPickerLbl,
                    pickerIcon,
                    userPicker
                }
            };

            var topStack = new StackLayout
            {
                Padding = 12,
                Spacing = 5,
                Orientation = StackOrientation.Horizontal,
                Children = { viewingAsLbl, pickerStack }
            };

            // Grouping is on, so each group's Key is drawn by CreateHeaderCell and each item
            // inside it by CreateTripCell.
            var tripsListView = new ListView(RuntimePlatform.GetGroupedListViewCachingStrategy())
            {
                ItemTemplate = new DataTemplate(CreateTripCell),
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 60,
                SeparatorVisibility = SeparatorVisibility.None,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(CreateHeaderCell)
            };

            var headerStack = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    mainLabelStack,
                    topStack,
                    tripsListView
                }
            };

            MainView.Content = headerStack;
            // The items must be added before SelectedIndex is set, or Items[SelectedIndex] below
            // would be out of range; index 0 is calendar events and index 1 is text.
            userPicker.Items.Add(LocalizedStrings.CalendarEvents);
            userPicker.Items.Add(LocalizedStrings.Text);
            userPicker.SelectedIndex = 0;
            // The change handler is attached only after index 0 is set, so the starting option is
            // pushed to the label and the view model here by hand.
            var selectedOption = userPicker.Items[userPicker.SelectedIndex];
            _shareTripVm.ShareOption = selectedOption;
            viewingAsPickerLbl.Text = selectedOption;
            // ShareOption receives the localized display string itself, so picking index 1 stores
            // LocalizedStrings.Text.
            userPicker.SelectedIndexChanged += (sender, e) =>
            {
                selectedOption = userPicker.Items[userPicker.SelectedIndex];
                viewingAsPickerLbl.Text = selectedOption;
                _shareTripVm.ShareOption = selectedOption;
            };
            
            pickerStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async o =>
                {
                    // Unfocus comes first and Focus follows a 600 ms wait, so a picker still
                    // holding focus from an earlier tap is released before it is focused again.
                    userPicker.Unfocus();
                    await System.Threading.Tasks.Task.Delay(600);
                    userPicker.Focus();
                })
            });

            // The path is resolved against the page's BindingContext, the view model.
            tripsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "SegmentsGrouped");
            tripsListView.ItemTapped += (sender, e) =>
            {
                // Clears the highlight because taps select nothing; inclusion is changed only
                // through each row's switch.
                tripsListView.SelectedItem = null;
            };
        }

        private Cell CreateHeaderCell()
        {
            // The ListView replaces this BindingContext with the group object, so "Key" is read
            // from the group.
            var header = new DateSeparatorHeader
            {
                BindingContext = _shareTripVm.SegmentsList
            };
            // The format prints the weekday, a period, the full month name, a two-digit day, a
            // comma and a four-digit year.
            header.Text.SetBinding(Label.TextProperty, new Binding("Key", stringFormat: "{0:dddd. MMMM dd, yyyy}"));
            return header;
        }

        private Cell CreateTripCell()
        {
            var cell = new ImageWithSwitchCell
            {
                BindingContext = _shareTripVm.SegmentsList
            };
            cell.TitleLbl.SetBinding(Label.TextProperty, "Title");
            cell.DateLbl.SetBinding(Label.TextProperty, "FormattedDate");
            cell.Icon.SetBinding(CachedImage.SourceProperty, "Icon");
            // Two-way, so each toggle writes straight back to the segment item that ShareCommand
            // later reads.
            cell.Switch.SetBinding(Switch.IsToggledProperty, "IsSelected", BindingMode.TwoWay);
            return cell;
        }

        #region Overrides

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Releases the shared static busy lock whenever this page leaves the screen.
            FloatingButtonScreen.IsBusyLock = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DashUtil.AnalyticsTracker.Instance.TrackScreenView("Share My Trips (Static)");
        }

        #endregion
    }
}
