/*
 * Shows a single news item: a header with its title, publish date, an attachments list and a row
 * of image thumbnails, then a separator and a scrollable HTML body. The constructor builds an
 * NewsItemPageViewModel, makes it the binding context and binds every label and list to it, so all
 * displayed values come from the view model. The two Repeater lists take their item views from
 * CreateAttachmentView and CreateImageView. Attachment taps run the view model's
 * OpenAttachmentCommand, while image taps are handled here in OnImageTapped, which opens the image
 * address in a web view.
 */
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Forms.CustomRenderers;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NewsAttachment = Dash.Data.Models.Dto.AttachmentModel;

namespace Dash.Forms.Views
{
    public class NewsItemPage : BaseBackNavBarContentPage
    {
        private readonly NewsItemPageViewModel _viewModel;
        /// <summary>
        /// Formats PublishDate for the date label by wrapping the view model's static DateTime
        /// formatter as a binding converter.
        /// </summary>
        private readonly IValueConverter _dateConverter = new FuncConverter<System.DateTime, string>(NewsItemPageViewModel.FormatDateTime);
        /// <summary>
        /// The inner function returns true for a null or empty collection, and InverseConverter
        /// turns that around for the IsVisible bindings. For example, an empty Attachments list
        /// gives true, inverted to false, so the attachments section is hidden.
        /// </summary>
        private readonly IValueConverter _notNullOrEmptyConverter = new InverseConverter(new FuncConverter<System.Collections.IEnumerable, bool>(CollectionIsNullOrEmpty));


        /// <summary>
        /// A null newsItem passes a null title to the base page rather than throwing here.
        /// </summary>
        public NewsItemPage(NewsItem newsItem, int selectedIndex) : base(newsItem?.Title, selectedIndex)
        {
            _viewModel = new NewsItemPageViewModel(Navigation, newsItem);
            // Set before any SetBinding call below, so the nameof paths resolve against this view
            // model.
            BindingContext = _viewModel;

            BackgroundColor = Styles.PearlColor;
            var newsTitleLbl = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Styles.BlackTextColor,
                FontFamily = Styles.TitleFontFamily
            };

            var newsPublishDateLbl = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Styles.GrayTextColor,
                FontFamily = Styles.DefaultFontFamily
            };

            var attachmentsSectionHeader = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = Dash.Common.Localization.Resources.LocalizedStrings.Attachments + ":",
                FontFamily = Styles.DefaultFontFamily
            };

            // The initial ItemsSource is followed by the binding further down, which keeps the
            // list in step when Attachments changes.
            var attachmentsRepeater = new Repeater
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                ItemTemplate = new DataTemplate(CreateAttachmentView),
                ItemsSource = _viewModel.Attachments
            };

            var attachmentsStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 5),
                Spacing = 5,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    attachmentsSectionHeader,
                    attachmentsRepeater
                }
            };

            var imagesSectionHeader = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = Dash.Common.Localization.Resources.LocalizedStrings.Images + ":"
            };

            // Despite the name this is a horizontal Repeater; each tapped item is passed to
            // OnImageTapped as the command parameter.
            var imagesCollectionView = new Repeater
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                ItemTemplate = new DataTemplate(CreateImageView),
                ItemTappedCommand = new Command(OnImageTapped)
            };

            // Lets the row of 40x40 thumbnails run wider than the screen and scroll sideways.
            var imagesScrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = imagesCollectionView
            };

            var imagesStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5,
                Padding = new Thickness(0, 5),
                Children =
                {
                    imagesSectionHeader,
                    imagesScrollView
                }
            };

            var gradientSeparator = new Separator { Style = Styles.GrayHorizontalSeparator, Margin = 0 };

            var attachmentImagesStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Styles.PearlColor,
                Spacing = 5,
                Padding = new Thickness(15, 10, 15, 0),
                Children =
                {
                    newsTitleLbl,
                    newsPublishDateLbl,
                    attachmentsStackLayout,
                    imagesStackLayout
                }
            };

            var htmlLabel = new HtmlLabel
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                FontFamily = Styles.DefaultFontFamily,
                TextColor = Styles.BlackTextColor,
                OverrideStyling = true,
                RemoveWhitespace = false,
                RemoveEmptyLines = true,
                Selectable = true,
                Text = _viewModel.Content,
                HtmlTagsToRemove = new[] { "script","img", "table", "tbody", "th", "tr", "td", "thead", "tfoot" } //remove the tags we can't deal with or don't want to deal with
            };

            var newsContentScrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0),
                Content = htmlLabel,
                BackgroundColor = Color.White
            };

            // Spacing 0 keeps the separator flush against the header above and the body below.
            var newsStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    attachmentImagesStackLayout,
                    gradientSeparator,
                    newsContentScrollView
                },
                BackgroundColor = Styles.PearlColor
            };

            MainView.Content = newsStackLayout;
            // Attachment taps are handled by the view model command, while image taps stay in this
            // page.
            attachmentsRepeater.ItemTappedCommand = _viewModel.OpenAttachmentCommand;

            newsTitleLbl.SetBinding(Label.TextProperty, nameof(_viewModel.Title));
            newsPublishDateLbl.SetBinding(Label.TextProperty, nameof(_viewModel.PublishDate), converter: _dateConverter);
            // Replaces the Text assigned in the initializer with a binding, so later changes to
            // Content re-render the HTML.
            htmlLabel.SetBinding(Label.TextProperty, nameof(_viewModel.Content));
            attachmentsRepeater.SetBinding(Repeater.ItemsSourceProperty, nameof(_viewModel.Attachments));
            // The attachments section and the images section are each hidden through the inverted
            // null-or-empty converter whenever their collection has no items.
            attachmentsStackLayout.SetBinding(IsVisibleProperty, nameof(_viewModel.Attachments), converter: _notNullOrEmptyConverter);
            imagesCollectionView.SetBinding(Repeater.ItemsSourceProperty, nameof(_viewModel.ImageSources));
            imagesStackLayout.SetBinding(IsVisibleProperty, nameof(_viewModel.ImageSources), converter: _notNullOrEmptyConverter);
        }

        private static bool CollectionIsNullOrEmpty(System.Collections.IEnumerable collection)
        {
            // The null test runs first, and the short-circuit means Count is never called on a
            // null collection.
            return collection == null || collection.Count() == 0;
        }

        /// <summary>
        /// Factory for the attachment template, invoked once per item view; the name label resolves
        /// FileName against the view's binding context.
        /// </summary>
        private View CreateAttachmentView()
        {
            AttachmentView attachmentView = new AttachmentView()
            {
                BindingContext = _viewModel.Attachments
            };
            attachmentView.NameLabel.SetBinding(Label.TextProperty, nameof(NewsAttachment.FileName));
            return attachmentView; 
        }

        private View CreateImageView()
        {
            // DownsampleToViewSize decodes each image at its 40x40 display size rather than at
            // full resolution.
            var imageView = new FFImageLoading.Forms.CachedImage
            {
                DownsampleToViewSize = true,
                HeightRequest = 40,
                WidthRequest = 40,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };
            // The dark gray layout with 2 units of padding forms a border around the white image.
            var imageContainer = new StackLayout
            {
                BindingContext = _viewModel.ImageSources,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(2),
                Children =
                {
                    imageView
                },
                BackgroundColor = Color.DarkGray
            };

            imageView.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, nameof(HtmlImageModel.Src));

            return imageContainer;
        }

        /// <summary>
        /// Runs as an async void command handler, so the try/catch is what keeps a failed
        /// navigation from escaping; the exception is passed to ExceptionHandler instead.
        /// Parameters that are not HtmlImageModel and images with a blank Src are ignored.
        /// </summary>
        async void OnImageTapped(object parameter)
        {
            if (parameter is HtmlImageModel image)
            {
                try
                {
                    if(!string.IsNullOrWhiteSpace(image.Src))
                    {
                        await Navigator.NavigateToWebView(Navigation, image.Src, "News Image", true);
                    }
                }
                catch(System.Exception ex)
                {
                    ExceptionHandler.Instance.SendInBackground(ex);
                }
            }
        }
    }
}
