/*
 * Shows the phrases of one Language and lets the user download all of them at once. The
 * constructor fills SoundsList directly from the language's phrases. The download command calls
 * DataLayer.DownloadPhrases, then marks every listed phrase as downloaded and switches its icon.
 * IsBusy blocks a second download while one is running.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    using SoundList = ObservableRangeCollection<Phrase>;

    public sealed class LanguagePhrasesDetailPageVm : BaseViewModel, IDisposable
    {
        private CancellationTokenSource _downloadPhrasesCts;
        private readonly Language _language;
        private bool _disposedValue;

        public SoundList SoundsList { get; } = new SoundList();

        public LanguagePhrasesDetailPageVm(Language language)
        {
            _language = language;
            _downloadPhrasesCts = new CancellationTokenSource();
            FillList(_language);
        }

        public ICommand DownloadAllCommand => new Command(DownloadAllPhrases);

        private void FillList(Language language)
        {
            IsBusy = true;
            var sounds = language.Phrases;
            SoundsList.Reset(sounds);
            IsBusy = false;
        }

        private async void DownloadAllPhrases(object sender)
        {
            // Repeated taps are ignored while a download or the initial fill holds IsBusy.
            if (IsBusy) return;
            IsBusy = true;

            HeadsUpDisplay.Instance.ShowLoadingMessage();

            if (_downloadPhrasesCts == null)
                _downloadPhrasesCts = new CancellationTokenSource();

            var cancellationToken = _downloadPhrasesCts.Token;

            await DataLayer.Instance.DownloadPhrases(_language.Phrases, cancellationToken);

            // Once the download call returns, every phrase in the list is marked as downloaded; no
            // phrase is checked on its own.
            foreach (var phrase in SoundsList)
            {
                phrase.HasBeenDownloaded = true;
                phrase.Icon = "ic_volume_on.png";
            }

            // The phrases are changed in place, so a change notification for SoundsList itself
            // makes bindings read the list again.
            OnPropertyChanged(nameof(SoundsList));

            HeadsUpDisplay.Instance.Hide();
            IsBusy = false;
        }

        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _downloadPhrasesCts?.Dispose();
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
