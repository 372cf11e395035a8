/*
 * Shows a tappable explanation label beside a switch that records whether the user accepts the
 * data collection terms. Both controls are bound to a DataAcceptanceViewModel created for the
 * given event and audited operation. Tapping the label runs the view model's details command, and
 * callers can make chosen input fields disable the switch while they have focus.
 */
using System.Windows.Input;

using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Data.Models.DataAudit;
using Dash.Common.Localization.Resources;

using Xamarin.Forms;

namespace Dash.Forms.Views.Controls
{
	internal class DataAcceptanceView : StackLayout
	{
		private readonly DataAcceptanceViewModel _viewModel;

		public Switch AcceptanceButton { get; }
		public Label ExplanationLabel { get; }
		public Command AuditedOperationCommand => _viewModel?.AuditedOperationCommand;

		public DataAcceptanceView(EventId eventId, ICommand operationToAudit)
		{
			_viewModel = new DataAcceptanceViewModel(Navigation, eventId, operationToAudit);
			BindingContext = _viewModel;
			Padding = new Thickness(0, 10);

			AcceptanceButton = new Switch();

			ExplanationLabel = new Label
			{
				Text = LocalizedStrings.DataAcceptance_LinkLabel,
				Style = Styles.LinkLabelStyle
			};

			Orientation = StackOrientation.Horizontal;

			Children.Add(ExplanationLabel);
			Children.Add(AcceptanceButton);

			// IsToggled binds two-way by default, so flipping the switch writes
			// DataCollectionTermsAccepted on the view model.
			AcceptanceButton.SetBinding(Switch.IsToggledProperty, "DataCollectionTermsAccepted");

			ExplanationLabel.GestureRecognizers.Clear();
			ExplanationLabel.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = _viewModel.ViewDetailsCommand
			});
		}

		/// <summary>
		/// Each element disables the switch on Focused and re-enables it on Unfocused, and a null
		/// array is ignored. Calling this twice for one element subscribes twice, which has no
		/// extra effect because both handlers set fixed values.
		/// </summary>
		public void DisableAcceptanceWhenFocused(params VisualElement[] visualElements)
		{
			if (visualElements != null)
			{
				foreach (VisualElement visualElement in visualElements)
				{
					visualElement.Focused += DisableSwitch;
					visualElement.Unfocused += EnableSwitch;
				}
			}
		}

		private void DisableSwitch(object sender, FocusEventArgs e)
		{
			AcceptanceButton.IsEnabled = false;
		}

		private void EnableSwitch(object sender, FocusEventArgs e)
		{
			AcceptanceButton.IsEnabled = true;
		}
	}
}
