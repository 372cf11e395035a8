/*
 * Shows the phrases of one Language as a list of sound cells bound to a
 * LanguagePhrasesDetailPageVm. The list header holds a download-all button, a tappable link row
 * that opens a fixed web address in a native web view, and a separator, so all three scroll with
 * the phrases. Each time the page appears it reports a screen view named after the language.
 * Disposing the page disposes the view model once.
 */
using System;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Util;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Phrase = Dash.Data.Models.Dto.Phrase;

namespace Dash.Forms.Views
{
	public sealed class LanguagePhrasesDetailPage : BaseBackNavBarContentPage, IDisposable
	{
		readonly LanguagePhrasesDetailPageVm _languagePhrasesVm;
		readonly Language _language;
		bool _disposedValue;
		/// <summary>
		/// Built once per process, with the current runtime platform as a query value.
		/// </summary>
		static readonly string _velveNorUrl = $"http://app.velvenor.com/tandt?device={Device.RuntimePlatform}";

		public LanguagePhrasesDetailPage(string pageTitle, int selectedIndex, Language language) : base(pageTitle, selectedIndex)
		{
			_language = language;

			NavigationBar.IconContainer.IsVisible = false;

			_languagePhrasesVm = new LanguagePhrasesDetailPageVm(language);
			BindingContext = _languagePhrasesVm;

			var downloadAllPhrasesButton = new Button
			{
				Style = Styles.ActionButtonStyle,
				Text = "Download Phrases Below",
				Margin = new Thickness(10, 10, 10, 5)
			};

			var image = new CachedImage
			{
				WidthRequest = 20,
				HeightRequest = 25,
				Source = "im_velvenor.png"
			};

			var cachedImageTextLabel = new Label { Text = "View All Phrases", Style = Styles.BlackSmallLabelStyle };
			var cachedImageSubTextLabel = new Label { Text = "4,000+ phrases in the VelveNor mobile app", Style = Styles.BlackSmallLabelStyle, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };

			var linkLayout = new StackLayout
			{
				Spacing = 1,
				Padding = 0,
				Children = { cachedImageTextLabel, cachedImageSubTextLabel }
			};

			var dividingLine = new BoxView
			{
				Style = Styles.GrayHorizontalSeparator
			};

			// Android gets 10 units of top padding on the link row; other platforms get none.
			var cachedImageTextTopPadding = Device.RuntimePlatform == Device.Android ? 10 : 0;
			var cachedImageLayout = new StackLayout
			{
				Spacing = 20,
				Padding = new Thickness(15, cachedImageTextTopPadding, 10, 0),
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.White,
				Children = { image, linkLayout }
			};

			var downloadAllButtonLayout = new StackLayout
			{
				Spacing = 10,
				Padding = 0,
				Children = { downloadAllPhrasesButton, cachedImageLayout, dividingLine }
			};

			var soundsListView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				ItemTemplate = new DataTemplate(CreateSoundCell),
				Header = downloadAllButtonLayout,
				HasUnevenRows = true
			};

			var stackLayout = new StackLayout
			{
				Spacing = 0,
				Children = { soundsListView }
			};

			MainView.Content = stackLayout;

			soundsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(LanguagePhrasesDetailPageVm.SoundsList));
			// A tap only clears the selection, so rows never stay highlighted.
			soundsListView.ItemTapped += (sender, args) => soundsListView.SelectedItem = null;

			downloadAllPhrasesButton.BindingContext = _languagePhrasesVm;
			// The command is found through a binding rather than assigned directly, so the button
			// follows DownloadAllCommand if the view model replaces it and raises a change notice.
			downloadAllPhrasesButton.SetBinding(Button.CommandProperty, nameof(LanguagePhrasesDetailPageVm.DownloadAllCommand));

			// Clearing first makes the tap recognizer below the only one on the link row.
			cachedImageLayout.GestureRecognizers.Clear();
			cachedImageLayout.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(async obj => await Navigator.OpenNativeWebViewUrl(Navigation, _velveNorUrl, name: "VelveNor"))
			});
		}

		Cell CreateSoundCell()
		{
			var cell = new SoundCell { BindingContext = _languagePhrasesVm.SoundsList };
			cell.EnglishLabel.SetBinding(Label.TextProperty, nameof(Phrase.English));
			cell.TranslationLabel.SetBinding(Label.TextProperty, nameof(Phrase.Foreign));
			cell.PronunciationLabel.SetBinding(Label.TextProperty, nameof(Phrase.Script));
			// TwoWay, so a change to the image source made through the cell is written back to the
			// phrase's Icon property.
			cell.Icon.SetBinding(CachedImage.SourceProperty, nameof(Phrase.Icon), BindingMode.TwoWay);
			return cell;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// If the name is empty or null, the interpolated text ends in a space, which TrimEnd
			// removes: "Language Phrases Detail: " becomes "Language Phrases Detail:".
			var languagePageTitle = $"Language Phrases Detail: {_language.Name}".TrimEnd();
			AnalyticsTracker.Instance.TrackScreenView(languagePageTitle);
		}

		void Dispose(bool disposing)
		{
			// Later calls return here, so the view model is disposed only once.
			if (_disposedValue) return;

			if (disposing)
			{
				_languagePhrasesVm?.Dispose();
			}

			_disposedValue = true;
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}
}
