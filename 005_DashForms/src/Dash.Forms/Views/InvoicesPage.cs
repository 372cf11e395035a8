/*
 * Lists invoices in a pull-to-refresh ListView bound to an InvoicesPageViewModel. When the view
 * model's ShowInvoices is false, the page shows a message with a Refresh button instead. Both ways
 * of refreshing run the same RefreshInvoicesCommand, and the list's refresh spinner follows the
 * view model's IsLoading. Tapping an invoice navigates to its detail through the view model and
 * passes along the current tab index.
 */
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
	public class InvoicesPage : BaseBackNavBarContentPage
	{
		readonly InvoicesPageViewModel _viewModel;
		ListView _invoicesListView;
		readonly BooleanConverter _booleanConverter = new BooleanConverter();
		readonly InverseConverter _inverseBooleanConverter = new InverseConverter(new BooleanConverter());

		/// <summary>
		/// Seeds the view model with invoices that were already found; the other constructor builds
		/// the view model without any.
		/// </summary>
		public InvoicesPage(string title, InvoiceSearchResult[] invoices, int selectedIndex) : base(title, selectedIndex)
		{
			_viewModel = new InvoicesPageViewModel(invoices);
			BindingContext = _viewModel;

			// BuildUI reads _viewModel for its commands and bindings, so it must run after the
			// field is set.
			BuildUI();
		}

		public InvoicesPage(string title, int selectedIndex) : base(title, selectedIndex)
		{
			_viewModel = new InvoicesPageViewModel();
			BindingContext = _viewModel;

			BuildUI();
		}

		void BuildUI()
		{
			_invoicesListView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				ItemTemplate = new DataTemplate(CreateCell),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HasUnevenRows = true,
				IsPullToRefreshEnabled = true,
				RefreshCommand = _viewModel.RefreshInvoicesCommand
			};

			var emptyLabel = new Label
			{
				Text = LocalizedStrings.NoInvoicesText,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = Styles.DefaultFontFamily
			};

			var refreshButton = new Button
			{
				Text = "Refresh",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Command = _viewModel.RefreshInvoicesCommand,
				Style = Styles.ActionButtonStyle
			};

			var noInvoicesLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				IsVisible = false,
				Padding = (Thickness)10,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { emptyLabel, refreshButton }
			};

			var pageLayout = new StackLayout
			{
				Spacing = 0,
				Children = { _invoicesListView, noInvoicesLayout }
			};

			MainView.Content = pageLayout;

			_invoicesListView.BindingContext = _viewModel;
			_invoicesListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(InvoicesPageViewModel.Invoices));
			// OneWay, so the spinner only mirrors IsLoading, and the list ending a pull does not
			// write back into the view model.
			_invoicesListView.SetBinding(ListView.IsRefreshingProperty, nameof(InvoicesPageViewModel.IsLoading), BindingMode.OneWay);
			// The list and the empty-state stack bind to the same ShowInvoices value, one through
			// a converter and the other through its inverse, so they are shown in turn rather than
			// together.
			_invoicesListView.SetBinding(IsVisibleProperty, nameof(InvoicesPageViewModel.ShowInvoices), converter: _booleanConverter);
			_invoicesListView.ItemTapped += InvoiceItem_Tapped;

			noInvoicesLayout.SetBinding(IsVisibleProperty, nameof(InvoicesPageViewModel.ShowInvoices), converter: _inverseBooleanConverter);
		}

		async void InvoiceItem_Tapped(object sender, ItemTappedEventArgs e)
		{
			// Cleared first so the row does not stay selected and can be tapped again. Taps on
			// anything other than an InvoiceSearchResult do nothing further.
			_invoicesListView.SelectedItem = null;
			if (e.Item is InvoiceSearchResult tappedInvoice)
			{
				var tabIndex = Navigator.GetSelectedTabIndex(Navigation);
				await InvoicesPageViewModel.NavigateToInvoiceAsync(Navigation, tappedInvoice, tabIndex);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			AnalyticsTracker.Instance.TrackScreenView("Invoices");
		}

		InvoiceCell CreateCell()
		{
			var cell = new InvoiceCell { BindingContext = _viewModel.Invoices };
			cell.TitleLabel.SetBinding(Label.TextProperty, "Title");
			cell.TravelDateLabel.SetBinding(Label.TextProperty, "FormattedTravelDate");
			cell.PnrLocatorLabel.SetBinding(Label.TextProperty, "PnrLocator");
			return cell;
		}
	}
}
