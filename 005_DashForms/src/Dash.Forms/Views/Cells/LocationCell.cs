/*
 * Builds a location row with name, address and phone stacked on the left and a ">" marker on the
 * right, and turns a tap on the phone label into a call. The tap handler reads the cell's
 * BindingContext at tap time and acts only when the cell is bound to a
 * Data.Models.Dto.BaseLocation. The labels get no bindings here and must be filled by the caller.
 * A completed call is followed by an analytics event, while a failure shows a localized alert.
 */
using System;
using Dash.Common.Localization.Resources;
using Dash.Forms.Helpers;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public class LocationCell : ViewCell
    {
        public Label NameLabel { get; }
        public Label AddressLabel { get; }
        public Label PhoneLabel { get; }

        public LocationCell()
        {
            // Tail truncation keeps a long name on one line that ends in an ellipsis.
            NameLabel = new Label
            {
                TextColor = Styles.BlackTextColor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 16,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = Styles.DefaultFontFamily,
            };

            AddressLabel = new Label
            {
                TextColor = Styles.LinkColor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily,
            };

            PhoneLabel = new Label
            {
                TextColor = Styles.LinkColor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily,
            };

            // The marker is drawn as bold gray text rather than an image. EndAndExpand and
            // CenterAndExpand place it at the right, centered vertically.
            var imageLabel = new Label()
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Text = ">",
                TextColor = Styles.Gray2,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            var circularStackLayout = new StackLayout
            {
                Spacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { NameLabel, AddressLabel, PhoneLabel }
            };

            var stackLayout = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { circularStackLayout, imageLabel }
            };

            View = stackLayout;

            // Only the phone label gets a tap recognizer. It is added once, so a reused cell keeps
            // the same handler, which reads whatever context is bound when the tap happens.
            PhoneLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnPhoneTapped) });
        }

        /// <summary>
        /// The method is async void to fit the Command's Action&lt;object&gt;. Exceptions thrown
        /// after an await cannot reach the command's caller, which is why the call is wrapped in
        /// try/catch.
        /// </summary>
        private async void OnPhoneTapped(object obj)
        {
            // The pattern match checks type and null together, so a null context or one of another
            // type makes the tap do nothing.
            if (BindingContext is Data.Models.Dto.BaseLocation location)
            {
                try
                {
                    // A blank or whitespace-only phone leads to no call and no tracked event.
                    if (!string.IsNullOrWhiteSpace(location.Phone))
                    {
                        await ContactTravelAdvisorService.Instance.CallAsync(location.Phone, location.Country);
                        // The event is recorded only after CallAsync completes without throwing.
                        AnalyticsTracker.Instance.TrackEvent("called_number", null);
                    }
                }
                catch (Exception)
                {
                    // Any exception from the call or the tracking lands here and shows the
                    // ServiceUnavailable text, with "OnPhoneTapped" passed as the second argument.
                    await AlertAdapter.DisplayAlertAsync(LocalizedStrings.ServiceUnavailable, "OnPhoneTapped");
                }
            }
        }
    }
}
