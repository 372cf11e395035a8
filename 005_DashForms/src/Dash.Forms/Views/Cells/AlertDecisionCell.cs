/*
 * Shows an alert with accept and decline buttons that send the user's answer for the bound alert
 * to the server. While the request runs, a loading overlay is shown and a flag drops further taps.
 * On success the user data is reloaded from the server before the overlay hides. On failure the
 * server's message, or a generic error, is shown in a dialog. Exceptions hide the overlay and are
 * reported in the background.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    /// <summary>
    /// An alert that asks for an answer: a trip-sharing invitation ("STripInvite", its data is the share's id)
    /// that the user accepts or declines. The answer goes to the server, then the user's data is reloaded.
    /// </summary>
    public class AlertDecisionCell : ViewCell
    {
        /// <summary>
        /// Stays set for the whole request, so a second tap on either button is ignored until the
        /// request finishes.
        /// </summary>
        private bool _isResponding;

        public AlertDecisionCell()
        {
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

            // Decline is passed first, so it sits on the left of the button row.
            View = AlertCellView.Create(null, declineButton, acceptButton);
        }

        private async Task RespondAsync(bool accepted)
        {
            // Also returns when the context is not an alert, e.g. before the cell is bound.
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
                    // The reload runs before Hide, so the overlay stays up while it runs.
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
