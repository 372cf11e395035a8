/*
 * Loads culture notes on a background task, sorts them by name into a bindable collection, and
 * opens a detail page for a chosen note. FillListAsync creates its own cancellation source and
 * stores it in _loadCultureNotesCts. OnDisappearing cancels, disposes and clears that field, so a
 * result arriving after the page closes is ignored.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Views;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public sealed class CultureNotesPageViewModel : BaseViewModel, IDisposable
    {
        private readonly INavigation _navigation;

        private CancellationTokenSource _loadCultureNotesCts;

        public ObservableRangeCollection<CultureNote> CultureNotesCollection { get; } = new ObservableRangeCollection<CultureNote>();

        public CultureNotesPageViewModel(INavigation navigation)
        {
            _navigation = navigation;
            // The returned task is not awaited, so the constructor returns at once.
            Task.Run(FillListAsync);
        }

        private async Task FillListAsync()
        {
            IsBusy = true;
            var cts = new CancellationTokenSource();
            _loadCultureNotesCts = cts;
            CultureNotes response = await DataLayer.Instance.GetCultureNotes(cts.Token);

            // Checks the local source rather than the field, because OnDisappearing sets the field
            // to null.
            if (cts.IsCancellationRequested)
            {
                IsBusy = false;
                return;
            }

            // Reset replaces all previous items; names "Japan", "Brazil" display as Brazil, Japan.
            CultureNotesCollection.Reset(response.CultureNotesCollection.OrderBy(c => c.Name).ToList());
            IsBusy = false;
        }

        public async void OpenCultureNoteDetail(CultureNote cultureNote)
        {
            // The note's name becomes the page title, and the page opens under the More tab.
            await Navigator.PushPageAsync(_navigation, new CultureNotesDetailPage(cultureNote.Name, Navigator.TabIndex.More, cultureNote));
        }

        internal void OnDisappearing()
        {
            if (_loadCultureNotesCts != null)
            {
                _loadCultureNotesCts.Cancel();
                _loadCultureNotesCts.Dispose();
                _loadCultureNotesCts = null;
            }
        }

        private bool _disposedValue;

        void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _loadCultureNotesCts?.Dispose();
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
