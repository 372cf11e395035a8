/*
 * Builds a list cell for one trip share. The cell has two stacked labels, an edit icon and a trash
 * icon in one row, plus Edit and Delete context-menu actions. The icon taps and the menu actions
 * share the same two commands, so both paths go through the same can-execute checks and handlers.
 * Delete asks for confirmation and then passes the share to the sharing view model. Edit pushes a
 * sharing page for that share. When an ITripShare is bound, the menu actions that share cannot use
 * are removed.
 */
using System;
using System.Threading;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dash.Forms.Views.Cells
{
    public class ShareCell : ViewCell
    {
        private readonly INavigation _navigation;
        /// <summary>
        /// Owns the actual removal of a share. The cell only confirms with the user and forwards
        /// the share.
        /// </summary>
        private readonly TripSharingPageViewModel _tripSharingVm;

        public Label UserLbl { get; }

        public StackLayout InfoContainer { get; }

        public Label TripsLbl { get; }

        public CachedImage EditIcon { get; }

        public CachedImage TrashIcon { get; }

        public MenuItem DeleteContextAction { get; }

        public MenuItem EditContextAction { get; }

        public TapGestureRecognizer TrashIconTapGestureRecognizer { get; }

        public TapGestureRecognizer EditIconTapGestureRecognizer { get; }

        public ShareCell(INavigation navigation, TripSharingPageViewModel tripSharingVm)
        {
            _navigation = navigation;
            _tripSharingVm = tripSharingVm; 

            // Both icons are fixed at 15x15 and end-aligned, so they sit after the label block,
            // which expands to take the remaining width.
            EditIcon = new CachedImage { WidthRequest = 15, HeightRequest = 15, Source = "ic_edit.png", HorizontalOptions = LayoutOptions.End };
            TrashIcon = new CachedImage { WidthRequest = 15, HeightRequest = 15, Source = "ic_trash.png", HorizontalOptions = LayoutOptions.End };
            UserLbl = new Label { TextColor = Styles.BlackTextColor, FontSize = 15, LineBreakMode = LineBreakMode.TailTruncation, FontFamily = Styles.DefaultFontFamily };
            TripsLbl = new Label { TextColor = Styles.GrayTextColor, FontSize = 12, FontFamily = Styles.DefaultFontFamily };

            var labelContainer = new StackLayout { Spacing = 1, VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.StartAndExpand, Children = { UserLbl, TripsLbl } };

            InfoContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Children = {
                    labelContainer,
                    EditIcon,
                    TrashIcon
                }
            };

            View = new StackLayout
            {
                BackgroundColor = Xamarin.Forms.Color.White,
                Padding = new Thickness(10, 5),
                Children = {
                    InfoContainer
                }
            };

            // Each command receives the ITripShare as its parameter. No CommandParameter is set in
            // this constructor, and a null parameter makes both can-execute checks return false.
            var editCommand = new Command<ITripShare>(ExecuteEdit, CanExecuteEdit);
            var deleteCommand = new Command<ITripShare>(ExecuteDelete, CanExecuteDelete);

            EditContextAction = new MenuItem { Text = LocalizedStrings.Edit, IsDestructive = false, Command = editCommand };
            ContextActions.Add(EditContextAction);

            DeleteContextAction = new MenuItem { Text = LocalizedStrings.Delete, IsDestructive = true, Command = deleteCommand };
            ContextActions.Add(DeleteContextAction);

            TrashIconTapGestureRecognizer = new TapGestureRecognizer { Command = deleteCommand };
            // Clearing first leaves this recognizer as the icon's only tap handler.
            TrashIcon.GestureRecognizers.Clear();
            TrashIcon.GestureRecognizers.Add(TrashIconTapGestureRecognizer);

            EditIconTapGestureRecognizer = new TapGestureRecognizer { Command = editCommand };
            EditIcon.GestureRecognizers.Clear();
            EditIcon.GestureRecognizers.Add(EditIconTapGestureRecognizer);
        }

        /// <summary>
        /// Declared async void because it is a command callback. If the user answers No, nothing is
        /// deleted. Passing CancellationToken.None means the deletion cannot be cancelled from the
        /// cell.
        /// </summary>
        private async void ExecuteDelete(ITripShare sharedTrip)
        {
            var result = await AlertAdapter.DisplayConfirmationAsync(LocalizedStrings.ConfirmShareRemoval, LocalizedStrings.Yes, LocalizedStrings.No, LocalizedStrings.ConfirmRemovalTitle);

            if (result)
            {
                await _tripSharingVm.DeleteSharedTrip(sharedTrip, CancellationToken.None);
            }
        }

        /// <summary>
        /// A share can be deleted only if it is non-null and its SharedId is non-empty. For
        /// example, a SharedId of "" returns false. OnBindingContextChanged reuses this check.
        /// </summary>
        private static bool CanExecuteDelete(ITripShare sharedTrip)
        {
            return sharedTrip != null && !string.IsNullOrEmpty(sharedTrip.SharedId);
        }

        private async void ExecuteEdit(ITripShare sharedTrip)
        {
            await Navigator.PushPageAsync(_navigation, new ShareMyTripsPage(sharedTrip, LocalizedStrings.ShareMyTrips, Navigator.TabIndex.More));
        }

        /// <summary>
        /// Editing is allowed only for a non-null share whose IsEditable flag is true.
        /// </summary>
        private static bool CanExecuteEdit(ITripShare sharedTrip)
        {
            return sharedTrip != null && sharedTrip.IsEditable;
        }


        /// <summary>
        /// Actions are pruned only when the new context is an ITripShare. This method removes
        /// actions from ContextActions but never adds any back.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var sharedTrip = BindingContext as ITripShare;

            if (sharedTrip != null)
            {
                if (!sharedTrip.IsEditable)
                {
                    ContextActions.Remove(EditContextAction);
                }

                if (!CanExecuteDelete(sharedTrip))
                {
                    ContextActions.Remove(DeleteContextAction);
                }
            }
        }
    }
}
