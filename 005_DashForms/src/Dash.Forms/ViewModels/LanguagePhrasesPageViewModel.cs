/*
 * Language groups a display name, a flag and that language's phrases. The view model loads all
 * phrases once on a background thread and splits them across the entries of
 * Files.VelveNor.Languages, sorted by display name. OnDisappearing cancels the load and drops the
 * token source, and FillListAsync makes a new one if it finds none. Opening a language pushes its
 * detail page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Views;
using Dash.Util;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public class Language
    {
        public string Name { get; }
        public IEnumerable<Phrase> Phrases { get; }
        public string Flag { get; }

        public Language(string name, string flag, IEnumerable<Phrase> phrases)
        {
            Name = name;
            Flag = flag;
            Phrases = phrases;
        }
    }

    public sealed class LanguagePhrasesPageViewModel : BaseViewModel, IDisposable
    {
        private readonly INavigation _navigation;
        private CancellationTokenSource _loadLanguagesCts;
        private bool _disposedValue;

        public ObservableRangeCollection<Language> LanguagesList { get; } =
            new ObservableRangeCollection<Language>();

        public LanguagePhrasesPageViewModel(INavigation navigation)
        {
            _navigation = navigation;

            _loadLanguagesCts = new CancellationTokenSource();

            Task.Run(FillListAsync);
        }

        private async Task FillListAsync()
        {
            IsBusy = true;

            if (_loadLanguagesCts == null)
                _loadLanguagesCts = new CancellationTokenSource();

            var token = _loadLanguagesCts.Token;

            var currentLanguages = await DataLayer.Instance.GetPhrases(token);

            // If the page disappeared while the phrases were loading, the list is left unfilled.
            if (token.IsCancellationRequested)
            {
                IsBusy = false;
                return;
            }

            // Each language entry receives the phrases whose Language equals its Key. For example,
            // with two phrases tagged with one key and one with another, the first language gets
            // an array of two. A language without phrases is still listed with an empty array.
            var languages =
                Files.VelveNor.Languages
                     .Select(language => new { language, phrases = currentLanguages.Phrase
                        .Where(p => p.Language == language.Key).ToArray() })
                     .OrderBy(p => p.language.DisplayName)
                     .Select(a => new Language(a.language.DisplayName, a.language.Flag, a.phrases));

            // The query is lazy and runs only when Reset enumerates it.
            LanguagesList.Reset(languages);

            IsBusy = false;
        }

        internal void OnDisappearing()
        {
            if (_loadLanguagesCts != null)
            {
                _loadLanguagesCts.Cancel();
                _loadLanguagesCts.Dispose();
                // The field is cleared so that a later FillListAsync creates a fresh source
                // instead of using the disposed one.
                _loadLanguagesCts = null;
            }
        }

        public async void OpenLanguagePhrasesDetail(Language language)
        {
            // The detail page is titled with the language name and opened under the More tab.
            await Navigator.PushPageAsync(_navigation,
                                          new LanguagePhrasesDetailPage(language.Name, Navigator.TabIndex.More, language));
        }

        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _loadLanguagesCts?.Dispose();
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
