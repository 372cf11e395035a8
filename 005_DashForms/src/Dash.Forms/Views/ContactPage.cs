/*
 * Builds a contact page: a feedback form with a Send action and a store-rating link sits in the
 * header of a list of phone numbers. A ContactPageViewModel is the binding context throughout. The
 * editor's text is two-way bound to its Message, the busy indicator follows IsBusy, and the rows
 * come from PhoneList. The Send icon runs SendCommentCommand. Tapping a row awaits
 * ContactPageViewModel.MakePhoneCall, and a page-level flag blocks further taps until that call
 * returns or the page disappears. Dispose releases the view model once.
 */
using System;
using Dash.Data.Models.Dto;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Xamarin.Forms;
using Dash.Forms.DependencyServices;

namespace Dash.Forms.Views
{
    public sealed class ContactPage : BaseBackNavBarContentPage, IDisposable
    {
        private readonly ContactPageViewModel _contactVm;
        private bool _disposedValue;
        /// <summary>
        /// Wraps ContactTravelAdvisorService.Instance.FormatPhoneNumber as a string-to-string
        /// binding converter. One instance is shared by every phone label that CreateContactCell
        /// binds.
        /// </summary>
        private readonly IValueConverter _formattedPhoneNumberConverter = new FuncConverter<string, string>(ContactTravelAdvisorService.Instance.FormatPhoneNumber);
        /// <summary>
        /// True while a phone call started from a row tap is being awaited, so taps in that window
        /// are ignored.
        /// </summary>
        private bool _contactPageIsBusy;

        public ContactPage(string pageTitle, int selectedIndex) : base(pageTitle, selectedIndex)
        {
            _contactVm = new ContactPageViewModel();
            BindingContext = _contactVm;

            ConfigureActionBarIcon("ic_topbar_save.png", Dash.Common.Localization.Resources.LocalizedStrings.Send, _contactVm.SendCommentCommand);
            BackgroundColor = Styles.PearlColor;

            var headerLbl = new Label { Style = Styles.BlackBoldLabelStyle, FontAttributes = FontAttributes.Bold,
                                            Text = Dash.Common.Localization.Resources.LocalizedStrings.ThankYouForUsingApp,
                                          HorizontalTextAlignment = TextAlignment.Center, Margin = 5};
            var infoLbl = new Label {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Dash.Common.Localization.Resources.LocalizedStrings.FeedbackRequest,
                Style = Styles.NormalGrayLabelStyle
            };
            var commentLbl = new Label
            {
                Text = Dash.Common.Localization.Resources.LocalizedStrings.Comments,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Margin = new Thickness(0, 10, 0, 0),
                TextColor = Styles.PrimaryColor,
                FontFamily = Styles.DefaultFontFamily
            };
            var commentEntry = new HideBottomLineEditor
            {
                HeightRequest = 120,
                TextColor = Styles.BlackTextColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontFamily = Styles.DefaultFontFamily
            };

            var frame = new Frame
            {
                Content = commentEntry,
                BackgroundColor = Color.White,
                Padding = 0
            };

            var vwSeparator = new Separator() { Margin = 0 };

            var helpLbl = new Label
            {
                Text = Dash.Common.Localization.Resources.LocalizedStrings.NeedHelp,
                Style = Styles.BlackSmallLabelStyle,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };

            var loadingIndicator = new ActivityIndicator
            {
                Margin = 5
            };

// On Android the editor is shown inside the white, zero-padding Frame. On other platforms the bare
// editor is added to the layout and the Frame is never shown.
View commentView = commentEntry;
if (Device.RuntimePlatform == Device.Android)
{
    commentView = frame;
}

var ratingLbl = new Label
{
    Text = Dash.Common.Localization.Resources.LocalizedStrings.RatingsRateDashMobile,
    Style = Styles.LinkLabelStyle,
    HorizontalOptions = LayoutOptions.FillAndExpand,
    HorizontalTextAlignment = TextAlignment.Center
};
// Clearing first leaves exactly one tap recognizer on the label, so one tap opens the review page
// once.
ratingLbl.GestureRecognizers.Clear();
ratingLbl.GestureRecognizers.Add(new TapGestureRecognizer
{
    Command = new Command(() =>
    {
        AppRater.Instance.OpenReviewPage();
    })
});

var topView = new StackLayout
{
    BackgroundColor = Styles.PearlColor,
    Padding = 10,
    Spacing = 5,
    Children = { headerLbl, infoLbl, commentLbl, commentView, ratingLbl }
};

var bottomView = new StackLayout
{
    Spacing = 0,
    Children = { helpLbl, loadingIndicator }
};

// The whole form is used as the list's header, so it scrolls together with the phone rows instead
// of taking fixed space above them.
var listHeaderView = new StackLayout
{
    Spacing = 0,
    Children = { topView, vwSeparator, bottomView }
};

// With RecycleElement, cells are reused as rows scroll. The ListView sets each row's item as its
// cell's binding context, so the paths bound in CreateContactCell are read from that item.
var phonesListView = new ListView(ListViewCachingStrategy.RecycleElement)
{
    ItemTemplate = new DataTemplate(CreateContactCell),
    VerticalOptions = LayoutOptions.FillAndExpand,
    HasUnevenRows = true,
    Header = listHeaderView,
    BackgroundColor = Color.White
};

var contentView = new StackLayout
{
    VerticalOptions = LayoutOptions.FillAndExpand,
    Spacing = 0,
    Padding = 0,
    BackgroundColor = Styles.PearlColor,
    Children = { phonesListView },
};
MainView.Content = contentView;

            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            // Two-way binding writes each edit into the view model's Message. SendCommentCommand
            // can then use the typed text without reading the editor.
            commentEntry.SetBinding(Editor.TextProperty, "Message", BindingMode.TwoWay);
            phonesListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "PhoneList");

            phonesListView.ItemTapped += async (sender, e) =>
            {
                var cm = e.Item as PhoneNumber;
                // Manually deselect item
                phonesListView.SelectedItem = null;

                // The flag is set before the await and cleared after it. If MakePhoneCall throws,
                // the flag stays set until OnDisappearing clears it.
                if (_contactPageIsBusy) return;
                _contactPageIsBusy = true;
                await ContactPageViewModel.MakePhoneCall(cm);
                _contactPageIsBusy = false;
            };
        }

        /// <summary>
        /// Builds the template cell for each row. Number goes through the shared phone converter,
        /// while LocalizedTitle and Hours are shown as given.
        /// </summary>
        private Cell CreateContactCell()
        {
            var cell = new ContactCell { BindingContext = _contactVm.PhoneList };

            cell.PhoneLbl.SetBinding(Label.TextProperty, "Number", converter: _formattedPhoneNumberConverter);
            cell.TitleLbl.SetBinding(Label.TextProperty, "LocalizedTitle");
            cell.HoursLbl.SetBinding(Label.TextProperty, "Hours");

            return cell;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Contact");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clears the tap guard so that a call still pending when the page left cannot block
            // taps after the page returns.
            _contactPageIsBusy = false;
            _contactVm?.OnDisappearing();
        }

        /// <summary>
        /// Guarded by _disposedValue, so a second Dispose does nothing. The view model is disposed
        /// only when disposing is true, which is the only value passed here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _contactVm?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
