/*
 * Lists culture notes from the view model's CultureNotesCollection as fixed-height rows showing
 * each note's Name and Flag. A tap hands the note to the view model's OpenCultureNoteDetail. The
 * static CultureNotesPageIsBusy flag then blocks more taps, and only
 * CultureNotesDetailPage.OnDisappearing resets it. The view model gets the page's Navigation, and
 * its disappearance and disposal are forwarded from the page.
 */
using System;
using Dash.Data.Models.Dto;
using Dash.Forms.CustomRenderers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
    public sealed class CultureNotesPage : BaseBackNavBarContentPage, IDisposable
    {
        private readonly CultureNotesPageViewModel _cultureNotesVm;
        /// <summary>
        /// Static, so one flag is shared by every instance of this page and by
        /// CultureNotesDetailPage, which clears it.
        /// </summary>
        public static bool CultureNotesPageIsBusy;
        private bool _disposedValue;

        public CultureNotesPage(string pageTitle, int selectedIndex) : base(pageTitle, selectedIndex)
        {
            _cultureNotesVm = new CultureNotesPageViewModel(Navigation);
            BindingContext = _cultureNotesVm;

            NavigationBar.IconContainer.IsVisible = false;
            var flagsListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = new DataTemplate(CreateCultureNoteCell),
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 50
            };

            var topView = new StackLayout
            {
                Spacing = 0,
                Children = { flagsListView }
            };
            MainView.Content = topView;

            flagsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "CultureNotesCollection");
            flagsListView.ItemTapped += (sender, e) =>
            {
                var cm = e.Item as CultureNote;
                // Manually deselect item
                flagsListView.SelectedItem = null;
                // Selection is cleared before this check, so an ignored tap still leaves no row
                // highlighted. A row whose item is not a CultureNote does nothing.
                if (CultureNotesPageIsBusy || cm == null) return;
                CultureNotesPageIsBusy = true;
                // The flag stays true after this call. Further taps are ignored until
                // CultureNotesDetailPage disappears.
                _cultureNotesVm.OpenCultureNoteDetail(cm);
            };
        }

        /// <summary>
        /// Template for each row. The ListView sets the row's note as the cell's binding context,
        /// so Name and Flag are read from that note.
        /// </summary>
        private Cell CreateCultureNoteCell()
        {
            var cell = new TextIconCell { BindingContext = _cultureNotesVm.CultureNotesCollection };

            cell.TitleLbl.SetBinding(Label.TextProperty, "Name");
            cell.IconLbl.SetBinding(Label.TextProperty, "Flag");

            return cell;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsTracker.Instance.TrackScreenView("Culture Notes");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _cultureNotesVm?.OnDisappearing();
        }

        /// <summary>
        /// _disposedValue makes repeated calls no-ops. The view model is disposed only on the
        /// disposing path.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _cultureNotesVm?.Dispose();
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
