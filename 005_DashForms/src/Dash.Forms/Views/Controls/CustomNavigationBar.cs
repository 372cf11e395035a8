/*
 * Builds the main navigation bar: a client logo loaded from the URL in Settings, a two-line title,
 * and a call-advisor button, all placed in the grid's single cell. It listens for the
 * "UpdatedClient" message and, when the stored logo URL has changed or the cache was invalidated,
 * swaps the logo on the main thread at most once per instance. Tapping the call button asks
 * ContactTravelAdvisorService to place a call. Tapping the logo fetches office locations and, if
 * any exist, pushes a LocationsPage.
 */
using System;
using System.Linq;

using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Common.Localization.Resources;

using FFImageLoading.Forms;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace Dash.Forms.Views.Controls
{
	public class CustomNavigationBar : Grid
	{
		private readonly CachedImage _logoBugImg;
		/// <summary>
		/// The URL the logo currently shows, compared with Settings.ClientLogoBugUrl to detect a
		/// change.
		/// </summary>
		private string _imageSource;
		/// <summary>
		/// Set after the first accepted update, so later UpdatedClient messages to this instance
		/// are ignored.
		/// </summary>
		private bool _reloadedImageDuringCurrentLaunch;

		public CustomNavigationBar()
		{
			// The sender type is String, so only messages sent with a string sender reach
			// OnClientUpdate.
			MessagingCenter.Subscribe<String>(this, "UpdatedClient", OnClientUpdate);

			Padding = new Thickness(10, 5);
			HeightRequest = MinimumHeightRequest = Styles.NavigationBarSize;
			VerticalOptions = LayoutOptions.Start;
			BackgroundColor = Styles.PrimaryColor;
			HorizontalOptions = LayoutOptions.FillAndExpand;

			Label titleLabel = new Label
			{
				TextColor = Color.White,
				FontFamily = Styles.TitleFontFamily,
			};

			_imageSource = Settings.ClientLogoBugUrl;
			_logoBugImg = new CachedImage
			{
				Source = _imageSource,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
			};

			// On the first launch of a new build the image is asked to load its source again
			// rather than rely only on what was cached before.
			if (VersionTracking.IsFirstLaunchForCurrentBuild)
			{
				_logoBugImg.ReloadImage();
			}

			var phoneIcon = new Image
			{
				Source = "ic_callagent.png"
			};

			var phoneIconLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				Text = LocalizedStrings.CallAdvisor,
				TextColor = Color.White,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				FontFamily = Styles.DefaultFontFamily,
			};

			var topRightCallUsStackLayout = new StackLayout()
			{
				Spacing = 2,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					phoneIcon,
					phoneIconLabel,
				}
			};

			titleLabel.FormattedText = new FormattedString
			{
				Spans =
				{
					new Span
					{
						Text = $"{LocalizedStrings.DashMobile.ToUpper()}",
						ForegroundColor = Color.White,
						FontFamily = Styles.TitleFontFamily,
					},
					new Span
					{
						Text = $"{Environment.NewLine}{LocalizedStrings.PoweredBy}",
						ForegroundColor = Color.White,
						FontFamily = Styles.DefaultFontFamily,
					}
				}
			};

			if (Device.RuntimePlatform == Device.Android)
			{
				titleLabel.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
				titleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
				topRightCallUsStackLayout.HorizontalOptions = LayoutOptions.EndAndExpand;
				var leftStackLayout = new StackLayout()
				{
					Spacing = 10,
					Orientation = StackOrientation.Horizontal,
					Children =
					{
						_logoBugImg,
						titleLabel
					}
				};
				// Added without a row or column, the stack lands in cell 0,0, the same cell the
				// call button joins below.
				Children.Add(leftStackLayout);
			}
			else
			{
				((Span)((FormattedString)titleLabel.FormattedText).Spans[0]).FontSize = 16;
				((Span)((FormattedString)titleLabel.FormattedText).Spans[0]).FontAttributes = FontAttributes.Bold;
				((Span)((FormattedString)titleLabel.FormattedText).Spans[1]).FontSize = 10;
				titleLabel.HorizontalOptions = LayoutOptions.Center;
				titleLabel.HorizontalTextAlignment = TextAlignment.Center;
				titleLabel.VerticalOptions = LayoutOptions.Center;
				titleLabel.VerticalTextAlignment = TextAlignment.Center;
				topRightCallUsStackLayout.HorizontalOptions = LayoutOptions.End;
				topRightCallUsStackLayout.VerticalOptions = LayoutOptions.Center;
				phoneIconLabel.FontSize = 10;
				// Logo, title and call button all share cell 0,0; their Start, Center and End
				// horizontal options place them left, middle and right.
				Children.Add(_logoBugImg, 0, 0);
				Children.Add(titleLabel, 0, 0);
			}

			Children.Add(topRightCallUsStackLayout, 0, 0);

			// The logo is hidden when no URL is stored.
			_logoBugImg.IsVisible = !string.IsNullOrEmpty(_imageSource);
			topRightCallUsStackLayout.GestureRecognizers.Clear();
			topRightCallUsStackLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(CallAdvisor) });
			_logoBugImg.GestureRecognizers.Clear();
			_logoBugImg.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(LogoTapped) });
		}

		private void OnClientUpdate(string arg)
		{
			// Returns when a reload already happened here, or when the cache was not invalidated
			// for this launch and the URL is unchanged ignoring case; for example, stored "A.png"
			// against new "a.png" with no invalidation returns.
			if(_reloadedImageDuringCurrentLaunch || (!Settings.InvalidatedCacheForLaunch && string.Equals(_imageSource, Settings.ClientLogoBugUrl, StringComparison.OrdinalIgnoreCase)))
			{
				return;
			}

			// The view changes run on the UI thread, because MessagingCenter calls this handler on
			// whichever thread sent the message.
			Device.BeginInvokeOnMainThread(() =>
			{
				// True when the new URL is non-empty; an empty URL hides the logo and leaves its
				// old source in place.
				bool previousImageExists = !string.IsNullOrEmpty(Settings.ClientLogoBugUrl);
				_imageSource = Settings.ClientLogoBugUrl;
				_logoBugImg.IsVisible = previousImageExists;
				
				if(previousImageExists)
				{
					_logoBugImg.Source = _imageSource;
					_logoBugImg.ReloadImage();
				}
			});
			// Set right after scheduling rather than inside the lambda, so a second message
			// arriving before the main thread runs is already rejected.
			_reloadedImageDuringCurrentLaunch = true;
		}

		private static async void CallAdvisor()
		{
			await ContactTravelAdvisorService.Instance.CallAdvisorAsync();
		}

		private async void LogoTapped(object obj)
		{
			try
			{
				HeadsUpDisplay.Instance.ShowLoadingMessage();

				await DataSyncManager.GetOfficeLocationsAsync();

				// A missing cache entry or a null Locations list yields an empty array instead of
				// throwing.
				ILocation[] officeLocations =
					DataCache.Instance.OfficeLocations
					?.Locations
					?.Cast<ILocation>()
					.ToArray()
					?? new ILocation[0];

				// Hidden before navigating so the loading message does not stay over the pushed
				// page; the finally block hides it again on the exception path.
				HeadsUpDisplay.Instance.Hide();

				// No page is pushed when there are no office locations.
				if (officeLocations.Length > 0)
				{
					await Navigator.PushPageAsync(Navigation, new LocationsPage(LocalizedStrings.CompanyLocations, Navigator.TabIndex.More, officeLocations));
				}
			}
			catch (Exception exception)
			{
				// Any failure in the fetch or the navigation is reported in the background instead
				// of being shown to the user.
				ExceptionHandler.Instance.SendInBackground(exception);
			}
			finally
			{
				HeadsUpDisplay.Instance.Hide();
			}
		}
	}
}
