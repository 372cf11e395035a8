/*
 * Shows a list of launchable tools bound to an InfoToolsPageViewModel and opens the tapped one
 * through that view model's static OpenInfoToolOrApp. A static busy flag blocks further taps once
 * a tool starts opening, and OnAppearing clears it when this page shows again. Disposing the page
 * disposes its view model once.
 */
using System;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
	public sealed class InfoToolsPage : BaseBackNavBarContentPage, IDisposable
	{
		readonly InfoToolsPageViewModel _toolsPageVm;
		readonly string _pageTitle;
		/// <summary>
		/// Shared by every instance of the page: it is set on the first accepted tap and reset only
		/// in OnAppearing, so taps between opening a tool and returning here are ignored.
		/// </summary>
		public static bool ToolsPageIsBusy = false;
		bool _disposedValue;

		public InfoToolsPage(string pageTitle, int selectedIndex, ILaunchable[] tools = null, object objectParameter = null) : base(pageTitle, selectedIndex)
		{
			_pageTitle = pageTitle;
			_toolsPageVm = new InfoToolsPageViewModel(Navigation, tools, objectParameter);
			BindingContext = _toolsPageVm;

			NavigationBar.IconContainer.IsVisible = false;

			var mapsActivityIndicator = new ActivityIndicator();

			var mapsListView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				ItemTemplate = new DataTemplate(CreateCell),
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			MainView.Content = new StackLayout { Spacing = 0, Children = { mapsActivityIndicator, mapsListView } };

			mapsActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
			mapsActivityIndicator.SetBinding(IsVisibleProperty, "IsBusy");
			mapsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ToolsList");
			mapsListView.ItemTapped += (sender, e) =>
			{
				var tappedItem = e.Item as ILaunchable;
				// Clearing the selection stops the tapped row from staying highlighted and lets
				// the same row be tapped again.
				mapsListView.SelectedItem = null;

				if (ToolsPageIsBusy)
				{
					return;
				}

				ToolsPageIsBusy = true;
				InfoToolsPageViewModel.OpenInfoToolOrApp(Navigation, tappedItem);
			};
		}

		Cell CreateCell()
		{
			// The ListView sets each tool item as the cell's binding context, so LocalizedTitle is
			// read from that item.
			var cell = new SimpleCell { BindingContext = _toolsPageVm.ToolsList };
			cell.Title.SetBinding(Label.TextProperty, "LocalizedTitle");
			return cell;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			_toolsPageVm?.OnDisappearing();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			ToolsPageIsBusy = false;

			if (!string.IsNullOrEmpty(_pageTitle))
			{
				AnalyticsTracker.Instance.TrackScreenView(_pageTitle);
			}
		}

		void Dispose(bool disposing)
		{
			// Repeat calls return here, so the view model is disposed at most once.
			if (_disposedValue) return;

			if (disposing)
			{
				_toolsPageVm?.Dispose();
			}

			_disposedValue = true;
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}
}
