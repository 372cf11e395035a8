/*
 * Shows a list of languages, each row bound to a language's name and flag, and passes a tapped
 * language to the view model to open its phrase detail. The list's items are bound to the view
 * model's language list. A busy flag makes sure that repeated taps open only one detail before the
 * page reappears. Disposing the page disposes the view model it created.
 */
using System;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Util;
using Xamarin.Forms;
using ListView = Xamarin.Forms.ListView;

namespace Dash.Forms.Views
{
    public sealed class LanguagePhrasesPage : BaseBackNavBarContentPage, IDisposable
    {
        private readonly LanguagePhrasesPageViewModel _languagePhrasesVm;

        private bool _languagePhrasesPageIsBusy;
        private bool _disposedValue;

        public LanguagePhrasesPage(string pageTitle, int selectedIndex) : base(pageTitle, selectedIndex)
        {
            // The view model gets this page's Navigation so it can push the detail page itself.
            _languagePhrasesVm = new LanguagePhrasesPageViewModel(Navigation);
            BindingContext = _languagePhrasesVm;

            NavigationBar.IconContainer.IsVisible = false;

            var flagsListView = new ListView(ListViewCachingStrategy.RetainElement)
            {
                ItemTemplate = new DataTemplate(CreateLanguageCell),
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 50
            };

            var mainLayout = new StackLayout
            {
                Spacing = 0,
                Children = { flagsListView }
            };

            MainView.Content = mainLayout;

            flagsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(LanguagePhrasesPageViewModel.LanguagesList));
            flagsListView.ItemTapped += (sender, e) =>
            {
                var language = e.Item as Language;

                // Clearing the selection at once lets the same row be tapped again later.
                flagsListView.SelectedItem = null;

                // While the busy flag is set, taps are ignored. Only OnAppearing clears the flag,
                // so any tap made before the user returns to this page does nothing.
                if (_languagePhrasesPageIsBusy || language == null)
                {
                    return;
                }

                _languagePhrasesPageIsBusy = true;
                _languagePhrasesVm.OpenLanguagePhrasesDetail(language);
            };
        }

        private Cell CreateLanguageCell()
        {
            // This sets the context to the whole list, but the ListView then gives each cell its
            // row item, so Name and Flag resolve against a Language.
            var cell = new TextIconCell
            {
                BindingContext = _languagePhrasesVm.LanguagesList
            };

            cell.TitleLbl.SetBinding(Label.TextProperty, nameof(Language.Name));
            cell.IconLbl.SetBinding(Label.TextProperty, nameof(Language.Flag));

            return cell;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _languagePhrasesVm?.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the flag here lets taps work again when the user comes back from the detail
            // page.
            _languagePhrasesPageIsBusy = false;
            AnalyticsTracker.Instance.TrackScreenView("Language Phrases");
        }

        /// <summary>
        /// The _disposedValue guard makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _languagePhrasesVm?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
