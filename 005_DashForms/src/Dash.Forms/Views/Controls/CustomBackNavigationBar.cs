/*
 * Builds a fixed-height navigation bar in the primary colour with a tappable back icon, a page
 * title and an icon with a call-advisor caption. On Android these sit side by side in a horizontal
 * row, and on other platforms they sit in a three-column grid. The constructor creates every
 * child, applies per-platform sizing and, as its last step, wires the back icon to pop the
 * supplied navigation stack. OverrideBackCommand can later swap that tap handler for a caller's
 * action and sets a flag so the default pop no longer runs.
 */
using System;

using Dash.Forms.Helpers;

using Xamarin.Forms;

namespace Dash.Forms.Views.Controls
{
	/// <summary>
	/// The child views are exposed as properties so a page can restyle or rewire them after
	/// construction, for example by changing Icon's source or IconContainer's gestures.
	/// </summary>
	public class CustomBackNavigationBar : StackLayout
	{
		private readonly INavigation _navigation;
		/// <summary>
		/// Set only by OverrideBackCommand and never cleared; while it is true PopAsync does
		/// nothing.
		/// </summary>
		private bool _backCommandIsOverriden;

		public Image BackIcon { get; }
		public Image Icon { get; }
		public Label BackTitle { get; }
		public Label IconTitle { get; }
		public StackLayout IconContainer { get; }

		public CustomBackNavigationBar(INavigation navigation, string title, string icon)
		{
			_navigation = navigation;

			HeightRequest = MinimumHeightRequest = Styles.NavigationBarSize;
			Orientation = StackOrientation.Horizontal;
			VerticalOptions = LayoutOptions.Start;
			BackgroundColor = Styles.PrimaryColor;

			BackIcon = new Image
			{
				Source = "ic_topbar_back.png",
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			if (Device.RuntimePlatform == Device.Android)
			{
				BackIcon.HorizontalOptions = LayoutOptions.Start;
			}

			if (Device.RuntimePlatform == Device.Android)
			{
				BackIcon.HorizontalOptions = LayoutOptions.Start;
			}
			// The "Back" caption under the arrow is visible only on platforms other than Android.
			bool backTitleIsVisible = Device.RuntimePlatform != Device.Android;

			BackTitle = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Text = Dash.Common.Localization.Resources.LocalizedStrings.Back,
				TextColor = Color.White,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				IsVisible = backTitleIsVisible,
				FontFamily = Styles.DefaultFontFamily
			};

			Label titleLabel = new Label
			{
				Text = title,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = Styles.TitleFontFamily
			};

			Icon = new Image
			{
				Source = icon,
			};

			IconTitle = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.NoWrap,
				Text = Dash.Common.Localization.Resources.LocalizedStrings.CallAdvisor,
				TextColor = Color.White,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				FontFamily = Styles.DefaultFontFamily
			};

			IconContainer = new StackLayout
			{
				Spacing = 2,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					Icon,
					IconTitle,
				}
			};

			var backStack = new StackLayout
			{
				Spacing = 1,
				Children =
				{
					BackIcon,
					BackTitle,
				}
			};

			// Android layout: the back stack, the title and the icon container are added in that
			// order to this horizontal StackLayout, and EndAndExpand pushes the icon container to
			// the right edge.
			if (Device.RuntimePlatform == Device.Android)
			{
				titleLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
				IconContainer.HorizontalOptions = LayoutOptions.EndAndExpand;
				IconContainer.VerticalOptions = LayoutOptions.FillAndExpand;
				backStack.VerticalOptions = LayoutOptions.FillAndExpand;
				titleLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				titleLabel.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
				Children.Add(backStack);
				Children.Add(titleLabel);
				Children.Add(IconContainer);
				Padding = new Thickness(12, 5);
			}
			else
			{
				Padding = new Thickness(8, 5);
				// The columns are star, auto and star: the title takes the auto middle column, and
				// the back icon and icon container sit in the two star columns, which split the
				// leftover width equally so the title stays centred.
				var grid = new Grid()
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					ColumnSpacing = 0,
					RowSpacing = 0
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

				titleLabel.VerticalOptions = LayoutOptions.FillAndExpand;
				titleLabel.VerticalTextAlignment = TextAlignment.Center;
				titleLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				titleLabel.HorizontalTextAlignment = TextAlignment.Center;
				titleLabel.FontSize = 16;
				titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
				BackIcon.HorizontalOptions = LayoutOptions.Start;
				IconContainer.VerticalOptions = LayoutOptions.Center;
				IconContainer.HorizontalOptions = LayoutOptions.End;
				IconTitle.FontSize = 10;
				grid.Children.Add(BackIcon, 0, 0);
				grid.Children.Add(titleLabel, 1, 0);
				grid.Children.Add(IconContainer, 2, 0);
				Children.Add(grid);
			}

			// The default back action is registered last, after BackIcon has been created and
			// placed.
			ConfigureBackCommand(PopAsync);
		}

		/// <summary>
		/// Runs as the tap command; the flag check keeps the default pop from firing once a custom
		/// action has been installed.
		/// </summary>
		private async void PopAsync()
		{
			if (!_backCommandIsOverriden)
			{
				await _navigation.PopAsync();
			}
		}

		/// <summary>
		/// The flag is set before the handler is replaced, so any default pop still reached
		/// afterwards sees the override and returns without popping.
		/// </summary>
		public void OverrideBackCommand(Action action)
		{
			_backCommandIsOverriden = true;
			ConfigureBackCommand(action);
		}

		/// <summary>
		/// Clearing first keeps exactly one TapGestureRecognizer on BackIcon, so repeated calls
		/// replace the action instead of stacking handlers that would all fire on one tap.
		/// </summary>
		private void ConfigureBackCommand(Action action)
		{
			BackIcon.GestureRecognizers.Clear();
			BackIcon.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(action)
			});
		}
	}
}
