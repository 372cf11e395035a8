/*
 * Builds a detail screen for one InvoiceSearchResult. It has a bold title, four caption-and-value
 * rows, and email, view and delete buttons whose commands come from an InvoiceDetailViewModel.
 * Every value label binds to a property of that view model, which is the page's binding context,
 * so the labels update when the view model raises change notices. The spacing between rows depends
 * on the platform.
 */
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Xamarin.Forms;

namespace Dash.Forms.Views
{
	public class InvoiceDetailPage : BaseBackNavBarContentPage
	{
		public InvoiceDetailPage(InvoiceSearchResult invoice, string title, int selectedIndex) : base(title, selectedIndex)
		{
			var viewModel = new InvoiceDetailViewModel(invoice);
			BindingContext = viewModel;

			var nameLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				TextColor = Styles.BlackTextColor,
				FontFamily = Styles.DefaultFontFamily
			};

			// Each call pairs a localized caption with a binding path taken through nameof, so
			// renaming a view model property without updating these lines fails to compile instead
			// of leaving a label blank.
			var nameLayout = CreateTitleValueLayout(LocalizedStrings.Name, nameof(InvoiceDetailViewModel.Name));
			var travelDateLayout = CreateTitleValueLayout(LocalizedStrings.TravelDate, nameof(InvoiceDetailViewModel.FormattedTravelDate));
			var sendDateLayout = CreateTitleValueLayout(LocalizedStrings.SendDate, nameof(InvoiceDetailViewModel.FormattedEmailDate));
			var pnrLocatorLayout = CreateTitleValueLayout(LocalizedStrings.RecordLocator, nameof(InvoiceDetailViewModel.PnrLocator));

			var emailBtn = new Button
			{
				Style = Styles.ActionButtonStyle,
				Text = LocalizedStrings.Email,
				Command = viewModel.EmailInvoiceFileCommand
			};

			var viewBtn = new Button
			{
				Style = Styles.ActionButtonStyle,
				Text = LocalizedStrings.View,
				Command = viewModel.ViewInvoiceFileCommand
			};

			var deleteBtn = new Button
			{
				Style = Styles.DangerButtonStyle,
				Text = LocalizedStrings.Delete,
				Command = viewModel.DeleteInvoiceFileCommand,
				IsVisible = false
			};

			var mainLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = GetMainLayoutSpacing(),
				Padding = new Thickness(10),
				Children = { nameLabel, nameLayout, travelDateLayout, sendDateLayout, pnrLocatorLayout, emailBtn, viewBtn, deleteBtn },
				BackgroundColor = Styles.PearlColor
			};

			MainView.Content = mainLayout;
			// Binds to the view model's Title, while the Name row above shows its Name property.
			nameLabel.SetBinding(Label.TextProperty, "Title");
		}

		/// <summary>
		/// Android gets 5 units between rows, and every other platform gets 15.
		/// </summary>
		static double GetMainLayoutSpacing()
		{
			var runtimePlatform = Device.RuntimePlatform;
			if (runtimePlatform == Device.Android)
			{
				return 5;
			}

			return 15;
		}

		/// <summary>
		/// Returns a vertical stack of two labels. The first is a small caption in the primary
		/// color with fixed text. The second is a medium value label bound to bindingPath on
		/// whatever binding context the stack inherits, which here is the page's view model.
		/// </summary>
		static StackLayout CreateTitleValueLayout(string title, string bindingPath)
		{
			var titleLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				TextColor = Styles.PrimaryColor,
				Text = title
			};

			var valueLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = Styles.BlackTextColor
			};

			var layout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 2,
				Children = { titleLabel, valueLabel }
			};

			valueLabel.SetBinding(Label.TextProperty, bindingPath);

			return layout;
		}
	}
}
