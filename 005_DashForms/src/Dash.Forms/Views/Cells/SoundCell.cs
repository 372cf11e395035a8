/*
 * Builds a list cell that shows a phrase's text, translation and pronunciation next to a sound
 * icon, and plays the phrase's audio when the icon is tapped. The constructor lays out three
 * labels in a vertical stack beside a 25x25 icon in a two-column grid. A tap reads the Phrase from
 * the cell's BindingContext, downloads its audio first if it is not yet local, then points the
 * shared sound manager at the local file and restarts playback. A loading overlay is shown only
 * while a download runs and is hidden again on success or on any exception.
 */
using System;
using Dash.Common.Localization;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.DependencyServices;
using Dash.Forms.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using FFImageLoading.Forms;
using System.Threading;

namespace Dash.Forms.Views.Cells
{
    /// <summary>
    /// Row view for one Phrase; the tap handler needs BindingContext to be a Phrase, otherwise a
    /// tap does nothing.
    /// </summary>
    public class SoundCell : ViewCell
    {
        /// <summary>
        /// Backing cache for SoundManager; it stays null until first use.
        /// </summary>
        ISoundManager _soundManager;

        /// <summary>
        /// Label that will be shown in target language
        /// </summary>
        public Label EnglishLabel { get; }

        /// <summary>
        /// Label that will be shown in chat language
        /// </summary>
        public Label TranslationLabel { get; }

        /// <summary>
        /// Pronounciation label
        /// </summary>
        public Label PronunciationLabel { get; }

        /// <summary>
        /// Sound wave icon
        /// </summary>
        public CachedImage Icon { get; }

        /// <summary>
        /// Resolves the sound manager lazily on first access and caches it; if the lookup returns
        /// null, the next access tries again.
        /// </summary>
        private ISoundManager SoundManager => _soundManager ?? (_soundManager = DependencyService.Get<ISoundManager>());

        public SoundCell()
        {
            // iOS gets 15 and other platforms 16, so the main text is one point smaller on iOS.
            var baseFontSize = Device.RuntimePlatform == Device.iOS ? 15 : 16;

            // primary label - english text
            EnglishLabel = new Label()
            {
                TextColor = Styles.BlackTextColor,
                FontSize = baseFontSize,
                FontFamily = Styles.DefaultFontFamily
            };

            // translation label
            TranslationLabel = new Label()
            {
                TextColor = Styles.Gray3,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 14,
                FontFamily = Styles.DefaultFontFamily
            };

            // pronunciation label
            var pronunciationFontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14;
            PronunciationLabel = new Label()
            {
                TextColor = Styles.Gray3,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = pronunciationFontSize,
                FontFamily = Styles.DefaultFontFamily
            };

            TranslationLabel = new Label()
            {
                TextColor = Styles.Gray3,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = pronunciationFontSize,
                FontFamily = Styles.DefaultFontFamily
            };

            // Tight spacing of 1 keeps the three text lines visually grouped as one entry.
            var labelsStackLayout = new StackLayout()
            {
                Spacing = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    EnglishLabel,
                    TranslationLabel,
                    PronunciationLabel
                }
            };

                // get the apropriate icon
                Icon = new CachedImage()
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

            // One auto-height row; the star column gives the labels all leftover width, and the
            // auto column keeps only the icon's requested width at the right edge.
            var layout = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // Labels go to column 0, row 0.
            layout.Children.Add(labelsStackLayout, 0, 0);
            // Icon goes to column 1, row 0.
            layout.Children.Add(Icon, 1, 0);

            View = new StackLayout() { Padding = 10, Children = { layout } };

            Icon.GestureRecognizers.Clear();
            // tap on sound will play text to speech component
            Icon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async (obj) =>
                {
                    // Each tap gets its own token source, which is disposed in finally once the
                    // download and playback calls return or fail.
                    var localCancellationTokenSource = new CancellationTokenSource();
                    CancellationToken cancellationToken = localCancellationTokenSource.Token;
                    try
                    {
                        // get Phrase object from BindingContext
                        Phrase phrase = BindingContext as Phrase;

                        // play voice
                        if (phrase == null || SoundManager == null)
                            return;
                        // Only the first tap on a phrase downloads it; later taps go straight to
                        // playback from LocalPath.
                        if (!phrase.HasBeenDownloaded)
                        {
                            // The overlay covers the download wait; it is hidden either after the
                            // download or in the catch block.
                            HeadsUpDisplay.Instance.ShowLoadingMessage();
                            // load file
                            await DataLayer.Instance.DownloadPhraseAsync(phrase, cancellationToken);
                            // Switches the phrase's own Icon value to the volume-on image once its
                            // audio is local.
                            phrase.Icon = "ic_volume_on.png";
                            HeadsUpDisplay.Instance.Hide();
                        }

                        // play wve file - this will overwritte perviis played sounds
                        // so it stops on double tap if needed
                        SoundManager.FilePath = phrase.LocalPath;
                        // Stop is awaited before Play so that playback always begins again from
                        // the newly set FilePath.
                        await SoundManager.Stop();
                        await SoundManager.Play();
                    }
                    catch (Exception)
                    {
                        // Any exception from download or playback ends up here and is not
                        // rethrown, so the overlay is hidden and the tap simply has no effect.
                        localCancellationTokenSource.Cancel();
                        HeadsUpDisplay.Instance.Hide();
                    }
                    finally
                    {
                        localCancellationTokenSource.Dispose();
                    }
                })
            });
        }
    }
}
