/*
 * Builds a list cell that shows a vendor name above a member number, with a trash icon on the
 * right, and lets the user remove the bound membership number. The constructor takes the view
 * model and captures it in one command. Both a tap on the icon and a destructive context menu item
 * run that command. The command reads the cell's BindingContext only when it runs, asks the user
 * to confirm, and then passes the item to the view model for deletion. OnBindingContextChanged
 * removes the context menu when the newly bound item has an empty member number.
 */
using System;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;

using FFImageLoading.Forms;

using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public sealed class MembershipNumberCell
        : ViewCell
    {
        public Label VendorLabel { get; }

        public Label MemberNumberLabel { get; }
        
        public CachedImage DeleteIcon { get; }

        public MembershipNumberCell(MembershipNumbersViewModel viewModel)
        {
            VendorLabel = 
                new Label
                {
                    TextColor = Styles.Gray3,
                    FontSize = 12,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontFamily = Styles.DefaultFontFamily,
                };
            MemberNumberLabel =
                new Label
                {
                    TextColor = Styles.BlackTextColor,
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontFamily = Styles.DefaultFontFamily,
                };
            // EndAndExpand gives the icon the spare width of the horizontal row and places the 15
            // by 15 image at its right edge.
            DeleteIcon = new CachedImage
            {
                Source = "ic_trash.png",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 15,
                HeightRequest = 15
            };

            // FillAndExpand lets this two-label column take whatever row width the icon leaves,
            // with the vendor one unit above the member number.
            StackLayout labelStackLayout =
                new StackLayout
                {
                    Spacing = 1,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        VendorLabel,
                        MemberNumberLabel
                    },
                };
            StackLayout stackLayout =
                new StackLayout
                {
                    Children =
                    {
                        labelStackLayout,
                        DeleteIcon,
                    },
                    Spacing = 10,
                    Orientation = StackOrientation.Horizontal
                };

            // Thickness(10d, 5d) puts 10 on the left and right and 5 above and below the white
            // row.
            View = 
                new StackLayout
                {
                    Children =
                    {
                        stackLayout
                    },
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10d, 5d)
                };

            Command deleteCommand = 
                new Command(async obj =>
                {
                    // BindingContext is read when the command runs, not at construction, so a cell
                    // reused for another item acts on the item it currently shows.
                    object bindingContext = BindingContext;
                    // An item of another type, or one with an empty Vendor, does nothing and shows
                    // no dialog.
                    if (bindingContext is IMembershipNumber membershipNumber
                        && !string.IsNullOrEmpty(membershipNumber.Vendor))
                    {
                        // The prompt inserts MemberNumber into the localized message, and deletion
                        // happens only after a Yes answer.
                        if (await AlertAdapter.DisplayConfirmationAsync(
                            string.Format(LocalizedStrings.ConfirmRemoveMembershipNumber, membershipNumber.MemberNumber),
                            LocalizedStrings.Yes,
                            LocalizedStrings.No,
                            LocalizedStrings.ConfirmRemovalTitle))
                        {
                            await viewModel.DeleteMembershipNumberAsync(membershipNumber);
                        }
                    }
                });
            MenuItem menuItem = new MenuItem
            {
                Text = LocalizedStrings.Delete,
                IsDestructive = true
            };
            // The menu item has no Command of its own, so its click forwards to the shared delete
            // command.
            menuItem.Clicked += (sender, e) =>
            {
                MenuItem mi = (MenuItem)sender;
                deleteCommand.Execute(mi.CommandParameter);
            };
            ContextActions.Add(menuItem);

            // Clearing first leaves the shared command as the only tap handler on the icon.
            DeleteIcon.GestureRecognizers.Clear();
            DeleteIcon.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = deleteCommand
                });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is IMembershipNumber membershipNumber
                && string.IsNullOrEmpty(membershipNumber.MemberNumber))
            {
                // Only the Delete menu item is removed here; the trash icon keeps its tap handler.
                ContextActions.Clear();
            }
        }
    }
}
