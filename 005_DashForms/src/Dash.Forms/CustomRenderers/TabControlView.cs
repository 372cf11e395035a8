/*
 * Builds the bottom tab bar strip: a one-unit gray border above a BottomNavigationView whose two
 * commands call back into this class. TapClicked runs BaseTapClicked, which tells the visible
 * MainPage views to stop when the tab actually changes. OnItemsUpdated runs ItemsUpdated. On the
 * main page this switches fragments in place. On any other page it selects the tab on the main
 * page's bar and pops back to the root. The shared state lives in MainPage's static views and
 * instance, which this class reads but does not own.
 */
using System;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.Views.Navigation;
using Xamarin.Forms;
using Dash.Util;

namespace Dash.Forms.CustomRenderers
{
	public class TabControlView : StackLayout
	{
		public BottomNavigationView BottomNavigation { get; }

		/// <summary>
		/// Raised by NavigateToNewPage with the new tab index, after that tab's view has been told
		/// it is appearing.
		/// </summary>
		public OnFragmentPageChangeHandler OnFragmentPageChange;

		/// <summary>
		/// Chooses the path in ItemsUpdated: in-place switching on the main page, otherwise a
		/// redirect to the main page's bar.
		/// </summary>
		private readonly bool _isMainPage;

		public TabControlView(int selectedIndex, bool isMainPage)
		{
			_isMainPage = isMainPage;
			VerticalOptions = LayoutOptions.End;
			BackgroundColor = Color.White;
			Spacing = 2;

			var bottomBorder = new BoxView()
								   {
									   HeightRequest = 1,
									   VerticalOptions = LayoutOptions.FillAndExpand,
									   BackgroundColor = Styles.Gray1
								   };
			BottomNavigation = new BottomNavigationView
								   {
									   OnItemsUpdated = new Command<int>(ItemsUpdated),
									   IsMainPage = isMainPage,
									   SelectedIndex = selectedIndex,
									   TapClicked = new Command<int>(BaseTapClicked)
								   };

			Children.Add(bottomBorder);
			Children.Add(BottomNavigation);
		}

		public void ItemsUpdated(int itemClicked)
		{
			if (!_isMainPage)
			{
				Device.BeginInvokeOnMainThread(async () =>
												   {
													   // Marks the tab on the main page's own bar, because
													   // this instance's bar is not on the main page.
													   MainPage.Instance.BottomNavigationBar.BottomNavigation.SelectedIndex = itemClicked;

													   switch (itemClicked)
													   {
														   // my trip
														   case Navigator.TabIndex.MyTrip:
															   MainPage.MyTripView.OnAppearing();
															   break;
														   // all trips
														   case Navigator.TabIndex.AllTrips:
															   MainPage.AllTripsView?.OnAppearing();
															   break;
														   // alerts
														   case Navigator.TabIndex.Alerts:
															   MainPage.AlertsView?.OnAppearing();
															   break;
														   // news
														   case Navigator.TabIndex.News:
															   MainPage.NewsView?.OnAppearing();
															   break;
														   // more
														   case Navigator.TabIndex.More:
															   MainPage.MoreSettingsView?.OnAppearing();
															   break;
													   }

													   MainPage.Instance.OnFragmentPageChange(itemClicked);
													   // Runs last, after the main page has already been
													   // switched to the chosen tab.
													   await Navigator.PopToRootAsync(Navigation);
												   });
			}
			else
			{
				// Tapping the tab that is already shown on the main page does nothing.
				if (itemClicked == BottomNavigation.SelectedIndex)
				{
					return;
				}

				NavigateToNewPage(itemClicked);
			}
		}

		private void BaseTapClicked(int itemClicked)
		{
			if (itemClicked == BottomNavigation.SelectedIndex)
			{
				return;
			}

			RemoveTasks();
		}

		/// <summary>
		/// Each view is told it is disappearing only if it reports being visible. Any exception is
		/// handed to ExceptionHandler instead of being thrown.
		/// </summary>
		private static void RemoveTasks()
		{
			try
			{
				if (MainPage.Instance != null)
				{
					MainPage.UnsubscribeMessages();
				}

				if (MainPage.MyTripView != null && MainPage.MyTripView.IsPageVisible)
				{
					MainPage.MyTripView.OnDisappearing();
				}

				if (MainPage.AllTripsView != null && MainPage.AllTripsView.IsPageVisible)
				{
					MainPage.AllTripsView.OnDisappearing();
				}

				if (MainPage.AlertsView != null && MainPage.AlertsView.IsPageVisible)
				{
					MainPage.AlertsView.OnDisappearing();
				}

				if (MainPage.NewsView != null && MainPage.NewsView.IsPageVisible)
				{
					MainPage.NewsView.OnDisappearing();
				}

				if (MainPage.MoreSettingsView != null && MainPage.MoreSettingsView.IsPageVisible)
				{
					MainPage.MoreSettingsView.OnDisappearing();
				}
			}
			catch (Exception ex)
			{
				 ExceptionHandler.Instance.SendInBackground(ex);
			}
		}

		private void NavigateToNewPage(int pageIndex)
		{
			if (pageIndex == BottomNavigation.SelectedIndex)
			{
				return;
			}

			Device.BeginInvokeOnMainThread(() =>
											   {
												   switch (pageIndex)
												   {
													   case Navigator.TabIndex.MyTrip:
														   MainPage.MyTripView.OnAppearing();
														   OnFragmentPageChange?.Invoke(pageIndex);
														   break;
													case Navigator.TabIndex.AllTrips:
														   MainPage.AllTripsView?.OnAppearing();
														   OnFragmentPageChange?.Invoke(pageIndex);
														   break;
													case Navigator.TabIndex.Alerts:
														   MainPage.AlertsView?.OnAppearing();
														   OnFragmentPageChange?.Invoke(pageIndex);
														   break;
													case Navigator.TabIndex.News:
														   MainPage.NewsView.OnAppearing();
														   OnFragmentPageChange?.Invoke(pageIndex);
														   break;
													case Navigator.TabIndex.More:
														   MainPage.MoreSettingsView.OnAppearing();
														   OnFragmentPageChange?.Invoke(pageIndex);
														   break;
												   }
											   });

			// Records the new tab so that later taps on it are ignored by the checks above.
			BottomNavigation.SelectedIndex = pageIndex;
		}
	}
}
