using System;

using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Forms.ViewModels;
using Dash.Forms.ValueConverters;
using Dash.Forms.Views.Cells;

using Xamarin.Forms;

namespace Dash.Forms.Views.Templates
{
    /// <summary>
    /// Picks a share, share-request or no-data cell for each SharedTrip row in the trip sharing
    /// list.
    /// </summary>
    public class TripShareDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The navigation stack.
        /// </summary>
        private readonly INavigation _navigation;

        /// <summary>
        /// The current context's view model.
        /// </summary>
        private readonly TripSharingPageViewModel _viewModel;

        /// <summary>
        /// The data template used for trip shares.
        /// </summary>
        private readonly DataTemplate _shareDataTemplate;

        /// <summary>
        /// The data template used for trip share requests.
        /// </summary>
        private readonly DataTemplate _shareRequestDataTemplate;

        /// <summary>
        /// The data template used when there is no data.
        /// </summary>
        private readonly DataTemplate _noDataTemplate;

        /// <summary>
        /// Converter to localize the text if needed.
        /// </summary>
        private readonly LocalizedTextConverter _localizedTextConverter = new LocalizedTextConverter();

        /// <summary>
        /// Initializes a new instance of the <see cref="TripShareDataTemplateSelector"/> class.
        /// </summary>
        /// <param name="navigation">The current navigation stack.</param>
        /// <param name="viewModel">The current context's view model.</param>
        public TripShareDataTemplateSelector(INavigation navigation, TripSharingPageViewModel viewModel)
        {
            _navigation = navigation;
            // The view model is required because template choice reads its member name and the
            // cells take its commands. Navigation is passed on unchecked.
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _shareDataTemplate = new DataTemplate(CreateShareCell);
            _shareRequestDataTemplate = new DataTemplate(CreateShareRequestCell);
            _noDataTemplate = new DataTemplate(CreateNoDataCell);
        }

        /// <summary>
        /// Selects the template by checking which type was passed in.
        /// </summary>
        /// <param name="item">The item to check the type of.</param>
        /// <param name="container">The container.</param>
        /// <returns>The corresponding cell to the type.</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Non-SharedTrip items and no-data rows with blank NoInformation keep this null
            // template.
            DataTemplate template = null;

            if (item is SharedTrip trip)
            {
                // DisplayNoData is checked first, so it wins over any Status value.
                if (trip.DisplayNoData)
                {
                    template = string.IsNullOrWhiteSpace(trip.NoInformation) ? null : _noDataTemplate;
                }
                else if (trip.Status == nameof(_viewModel.RequestingSharedTripsWithMe))
                {
                    template = _shareRequestDataTemplate;
                }
                else
                {
                    template = _shareDataTemplate;
                }
            }

            return template;
        }

        /// <summary>
        /// Creates a cell for a share.
        /// </summary>
        /// <returns>The share cell.</returns>
        private Cell CreateShareCell()
        {
            // The list view replaces this binding context with the row's SharedTrip, so the paths
            // below read from a single share.
            var cell = new ShareCell(_navigation, _viewModel){ BindingContext = _viewModel.ShareList };

            cell.UserLbl.SetBinding(Label.TextProperty, nameof(SharedTrip.UserName), BindingMode.Default);
            cell.TripsLbl.SetBinding(Label.TextProperty, nameof(SharedTrip.TripNameShared), BindingMode.Default, _localizedTextConverter);
            cell.InfoContainer.SetBinding(VisualElement.IsVisibleProperty, nameof(SharedTrip.HasData), BindingMode.Default);
            // Binding to "." hands the whole SharedTrip to the tap and context-menu commands as
            // their parameter.
            cell.TrashIconTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cell.EditIconTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cell.EditIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(SharedTrip.IsEditable), BindingMode.Default);
            cell.DeleteContextAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            cell.EditContextAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

            return cell;
        }

        /// <summary>
        /// Creates a cell for <see cref="SharedTrip"/> with no data.
        /// </summary>
        /// <returns>The cell to be displayed.</returns>
        private Cell CreateNoDataCell()
        {
            var cell = new CenteredTextCell();

            cell.TextLabel.SetBinding(Label.TextProperty, nameof(SharedTrip.NoInformation), BindingMode.Default);

            return cell;
        }

        /// <summary>
        /// Creates a cell for a share request.
        /// </summary>
        /// <returns>The share request cell.</returns>
        private Cell CreateShareRequestCell()
        {
            var cell = new ShareRequestCell(_viewModel);

            cell.SetBinding(ShareRequestCell.FirstNameProperty, nameof(SharedTrip.FirstName), BindingMode.Default);
            cell.SetBinding(ShareRequestCell.LastNameProperty, nameof(SharedTrip.LastName), BindingMode.Default);
            cell.SetBinding(ShareRequestCell.EmailProperty, nameof(SharedTrip.Email), BindingMode.Default);

            // The commands are copied once at cell creation. A command object swapped on the view
            // model later is not picked up by existing cells.
            cell.AcceptButton.Command = _viewModel.AcceptShareRequestCommand;
            cell.DeclineButton.Command = _viewModel.DeclineShareRequestCommand;

            // Accept and decline receive the row's SharedTrip as their parameter.
            cell.AcceptButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            cell.DeclineButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            return cell;
        }
    }
}
