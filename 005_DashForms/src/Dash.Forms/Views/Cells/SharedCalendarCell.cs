/*
 * Shows one calendar subscription recipient with a trash icon and a Delete context action. Both
 * paths run one command that forwards the bound setting's Uid to the view model's DeleteCommand.
 */
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public sealed class SharedCalendarCell : ViewCell
    {
        public Label RecipientLabel { get; }

        public CachedImage DeleteIcon { get; }

        public SharedCalendarCell(CalendarSubscriptionViewModel viewModel)
        {
            RecipientLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, TextColor = Styles.BlackTextColor, FontFamily = Styles.DefaultFontFamily };

            DeleteIcon = new CachedImage { WidthRequest = 15, HeightRequest = 15, Source = "ic_trash.png", HorizontalOptions = LayoutOptions.EndAndExpand };

            // The command ignores its parameter and reads BindingContext when it runs. It acts
            // only when the context is a CalendarSubscriptionSetting.
            var deleteCommand = new Command(
                obj =>
                {
                    if (BindingContext is CalendarSubscriptionSetting recipient)
                    {
                        // Comparing with true treats a null view model or null command as "cannot
                        // execute", so nothing runs in that case.
                        if (viewModel?.DeleteCommand?.CanExecute(recipient.Uid) == true)
                        {
                            viewModel.DeleteCommand.Execute(recipient.Uid);
                        }
                    }
                });

            View = new StackLayout
            {
                Padding = new Thickness(20, 10, 10, 10),
                Children =
                {
                    new StackLayout
                    {
                        Spacing = 10,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new StackLayout
                            {
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Children =
                                {
                                    RecipientLabel
                                },
                                Spacing = 1
                            },
                            DeleteIcon
                        }
                    }
                }
            };

            var delete = new MenuItem { Text = LocalizedStrings.Delete, IsDestructive = true };
            // The menu item invokes the shared command from its Clicked event. The
            // CommandParameter it passes is ignored by that command.
            delete.Clicked += (sender, e) =>
            {
                if (sender is MenuItem item)
                {
                    deleteCommand.Execute(item.CommandParameter);
                }
            };

            ContextActions.Add(delete);

            // Clearing first leaves the new tap recognizer as the icon's only one.
            DeleteIcon.GestureRecognizers.Clear();
            DeleteIcon.GestureRecognizers.Add(new TapGestureRecognizer { Command = deleteCommand });
        }
    }
}
