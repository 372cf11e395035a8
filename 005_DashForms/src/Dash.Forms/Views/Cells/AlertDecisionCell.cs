using System;
using System.Threading;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Util;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    /// <summary>
    /// An alert that asks for an answer: a trip-sharing invitation ("STripInvite", its data is the share's id)
    /// that the user accepts or declines. The answer goes to the server, then the user's data is reloaded.
    /// </summary>
    public class AlertDecisionCell : ViewCell
    {
        private static readonly IValueConverter SentConverter = new FuncConverter<DateTime, string>(AlertsPageViewModel.FormatDateTime);

        private bool _isResponding;

        public AlertDecisionCell()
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

            var acceptButton = new Button
            {
                Text = LocalizedStrings.Accept,
                Style = Styles.AcceptButtonStyle,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = new Command(async () => await RespondAsync(true))
            };

            var declineButton = new Button
            {
                Text = LocalizedStrings.Decline,
                Style = Styles.DeclineButtonStyle,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = new Command(async () => await RespondAsync(false))
            };

            View = new StackLayout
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
                        Children =
                        {
                            icon,
                            new StackLayout
                            {
                                Spacing = 3,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Children = { titleLbl, summaryLbl, sentLbl }
                            }
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 5,
                        Children = { declineButton, acceptButton }
                    }
                }
            };

            icon.SetBinding(CachedImage.SourceProperty, nameof(Alert.Icon));
            titleLbl.SetBinding(Label.TextProperty, nameof(Alert.Title));
            summaryLbl.SetBinding(Label.TextProperty, nameof(Alert.Summary));
            sentLbl.SetBinding(Label.TextProperty, nameof(Alert.Sent), converter: SentConverter);
        }

        private async Task RespondAsync(bool accepted)
        {
            if (_isResponding || !(BindingContext is Alert alert))
            {
                return;
            }

            _isResponding = true;

            try
            {
                HeadsUpDisplay.Instance.ShowLoadingMessage();

                var response = await DataLayer.Instance.RespondToShareRequestAsync(alert, accepted, CancellationToken.None);
                if (response.Successful)
                {
                    await DataSyncManager.UpdateUser(CancellationToken.None, DataSourceOptions.ForceServer);
                }

                HeadsUpDisplay.Instance.Hide();

                if (!response.Successful)
                {
                    await AlertAdapter.DisplayAlertAsync(
                        !string.IsNullOrWhiteSpace(response.Message) ? response.Message : LocalizedStrings.AnUnknownErrorOccurred,
                        LocalizedStrings.Dismiss,
                        LocalizedStrings.Error);
                }
            }
            catch (Exception ex)
            {
                HeadsUpDisplay.Instance.Hide();
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            finally
            {
                _isResponding = false;
            }
        }
    }
}
