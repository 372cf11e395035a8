/*
 * Builds the layout shared by both alert cells: an icon beside a column of title, summary,
 * optional detail and sent-time labels, with a row of buttons underneath. Icon, title, summary and
 * sent time bind by property name to the alert set as BindingContext, so the view shows data only
 * once the cell has an alert. The caller makes the detail label and buttons and binds them itself.
 */
using System;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    /// <summary>
    /// The view of <see cref="AlertCell"/> and <see cref="AlertDecisionCell"/>: the alert's icon beside its title, summary,
    /// the cell's <c>detail</c> label (if any) and the time it was sent, over a row of the cell's buttons.
    /// </summary>
    internal static class AlertCellView
    {
        /// <summary>
        /// FormatDateTime of the view model formats Sent, and a bound value that is not a DateTime
        /// reaches it as default(DateTime).
        /// </summary>
        private static readonly IValueConverter SentConverter = new FuncConverter<DateTime, string>(AlertsPageViewModel.FormatDateTime);

        public static View Create(Label detail, params Button[] buttons)
        {
            var icon = new CachedImage
            {
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Start
            };

            var titleLbl = new Label { Style = Styles.BlackSmallBoldLabelStyle };
            var summaryLbl = new Label { Style = Styles.BlackSmallLabelStyle };
            var sentLbl = new Label
            {
                TextColor = Styles.GrayTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily
            };

            var labels = new StackLayout
            {
                Spacing = 3,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { titleLbl, summaryLbl }
            };
            // A null detail is left out of the column, as AlertDecisionCell passes none.
            if (detail != null)
            {
                labels.Children.Add(detail);
            }
            labels.Children.Add(sentLbl);

            var buttonRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };
            // Buttons are added left to right in the order given, and no buttons leaves an empty
            // row.
            foreach (var button in buttons)
            {
                buttonRow.Children.Add(button);
            }

            var view = new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 0, 0, 5),
                Padding = new Thickness(15, 10),
                Spacing = 10,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 15,
                        Children = { icon, labels }
                    },
                    buttonRow
                }
            };

            // These bindings resolve against whatever BindingContext the cell passes down to the
            // view.
            icon.SetBinding(CachedImage.SourceProperty, nameof(Alert.Icon));
            titleLbl.SetBinding(Label.TextProperty, nameof(Alert.Title));
            summaryLbl.SetBinding(Label.TextProperty, nameof(Alert.Summary));
            sentLbl.SetBinding(Label.TextProperty, nameof(Alert.Sent), converter: SentConverter);
            return view;
        }
    }
}
