/*
 * Prepares the data for one news item's detail page. The constructor copies the title, HTML
 * content, publish date and attachments from the item. It also scans that HTML for img tags and
 * puts each tag's src into ImageSources. OpenAttachmentCommand sends a tapped attachment to a web
 * view, or shows an alert when there is no usable URL.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Util.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
	public class NewsItemPageViewModel : BaseViewModel
	{
		public NewsItemPageViewModel(INavigation navigation, NewsItem newsItem)
		{
			_navigation = navigation;
			OpenAttachmentCommand = new Command(ExecuteOpenAttachment);

			// A null item leaves the text properties at their defaults and both collections empty.
			if (newsItem != null)
			{
				Title = newsItem.Title;
				Attachments.Reset(newsItem.Attachments);
				// Images come from the raw HTML, so only img tags with a non-blank src attribute
				// produce entries.
				ImageSources.Reset(ExtractImagesFromHtml(newsItem.Content));
				Content = newsItem.Content;
				PublishDate = newsItem.PublishDate;
			}
		}
		private readonly INavigation _navigation;

		private string _title;
		public string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		private string _content;
		public string Content
		{
			get => _content;
			set => SetProperty(ref _content, value);
		}

		private DateTime _publishDate;
		public DateTime PublishDate
		{
			get => _publishDate;
			set => SetProperty(ref _publishDate, value);
		}

		public ObservableRangeCollection<HtmlImageModel> ImageSources { get; } = new ObservableRangeCollection<HtmlImageModel>();

		public ObservableRangeCollection<AttachmentModel> Attachments { get; } = new ObservableRangeCollection<AttachmentModel>();
		public static string FormatDateTime(DateTime dt)
		{
			// The culture is read on every call, so a culture change shows up in the next
			// formatted date.
			var currentCulture = Localizer.Instance.CachedCulture; 
			return dt.ToString(currentCulture.DateTimeFormat.FullDateTimePattern, currentCulture);
		}

		public ICommand OpenAttachmentCommand { get; }
		/// <summary>
		/// This is async void because it is a Command handler, so nothing can observe its
		/// exceptions. Any failure from navigation or the alert is reported here instead of being
		/// rethrown.
		/// </summary>
		private async void ExecuteOpenAttachment(object parameter)
		{
			try
			{
				// The bound item must be an AttachmentModel with a non-blank Url. Any other
				// parameter falls through to the alert.
				if (parameter is AttachmentModel attachment && !string.IsNullOrWhiteSpace(attachment.Url))
				{
					await Navigator.NavigateToWebView(_navigation, attachment.Url, "News Attachment");
				}
				else
				{
					await AlertAdapter.DisplayAlertAsync(Common.Localization.Resources.LocalizedStrings.ServiceUnavailable, "ExecuteOpenAttachment");
				}
			}
			catch (Exception ex)
			{
				Util.ExceptionHandler.Instance.SendInBackground(ex);
			}
		}

		/// <summary>
		/// Example: &lt;img class="x" SRC='a.png'&gt; is matched as one tag. The attribute regex
		/// then yields class=x and SRC=a.png. The key is lowercased, so "src" finds a.png.
		/// </summary>
		private static IEnumerable<HtmlImageModel> ExtractImagesFromHtml(string htmlString)
		{
			var imagesList = new List<HtmlImageModel>();

			const string imgPattern = @"<\s*img[^>]*>";
			const string namePattern = @"(\S+)=[""']?((?:.(?![""']?\s+(?:\S+)=|[>""']))+.)[""']?";

			var imgRegex = new Regex(imgPattern, RegexOptions.Compiled | 
										   RegexOptions.IgnoreCase);
			var nameRegEx = new Regex(namePattern, RegexOptions.Compiled | 
										 RegexOptions.IgnoreCase);

            foreach (Match match in imgRegex.Matches(htmlString))
            {
				var matches = nameRegEx.Matches(match.Value);

				var matchesDictionary = new Dictionary<string, string>();
				// When an attribute name appears twice in one tag, the first value is kept. Names
				// are compared lowercased, so SRC and src count as duplicates.
				foreach (Match m in matches)
					if (!matchesDictionary.ContainsKey(m.Groups[1].Value.ToLowerInvariant()))
						matchesDictionary.Add(m.Groups[1].Value.ToLowerInvariant(), m.Groups[2].Value);

				// Tags without a src attribute, or with a blank one, are skipped.
				if (matchesDictionary.TryGetValue("src", out var source) && !string.IsNullOrWhiteSpace(source))
				{
					var htmlImage = new HtmlImageModel(source);
					imagesList.Add(htmlImage);
                }
            }
			return imagesList;
        }
	}
}
