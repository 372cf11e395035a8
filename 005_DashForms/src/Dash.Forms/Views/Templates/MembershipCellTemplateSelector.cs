using System.ComponentModel;

using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Dash.Forms.ValueConverters;
using Dash.Forms.ViewModels;
using Dash.Forms.Views.Cells;

using Xamarin.Forms;

namespace Dash.Forms.Views.Templates
{
    /// <summary>
    /// A data template selector to control which data templates are used for viewing any
    /// given item in the MembershipNumbersPage listview.
    /// </summary>
    public class MembershipCellTemplateSelector: DataTemplateSelector
    {
        /// <summary>
        /// The data template used to display the membership numbers.
        /// </summary>
        private readonly DataTemplate _membershipNumberCellTemplate;

        /// <summary>
        /// The data template used for no data.
        /// </summary>
        private readonly DataTemplate _noDataCellTemplate;

        /// <summary>
        /// The current context's view model.
        /// </summary>
        private readonly MembershipNumbersViewModel _viewModel;

        /// <summary>
        /// The value converter used to convert the vendor code to the vendor name in the listview.
        /// </summary>
        private VendorDescriptionConverter _vendorDescriptionConverter;

        /// <summary>
        /// Initializes a new instance of the <see cref="MembershipCellTemplateSelector"/> class.
        /// </summary>
        /// <param name="viewModel">
        /// The current context's view model.
        /// </param>
        public MembershipCellTemplateSelector(MembershipNumbersViewModel viewModel)
        {
            _viewModel = viewModel;
            _membershipNumberCellTemplate = new DataTemplate(CreateMembershipNumberCell);
            _noDataCellTemplate = new DataTemplate(CreateNoDataCell);

            // The vendor converter cannot be built until the view model reports its vendors, so
            // creation waits for that notification.
            _viewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        /// <summary>
        /// Handles a property change of the view model.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the first Vendors notification creates the converter. Later ones leave it
            // holding the collection passed at that time.
            if (e.PropertyName == nameof(_viewModel.Vendors) && _vendorDescriptionConverter == null)
            {
                _vendorDescriptionConverter = new VendorDescriptionConverter(_viewModel.Vendors, true, "{0} - {1}");
            }
        }

        /// <summary>
        /// Creates a <see cref="MembershipNumberCell"/>. The cell includes a vendor an membership number label as well as a delete-icon.
        /// </summary>
        /// <returns>A new membership number cell.</returns>
        private MembershipNumberCell CreateMembershipNumberCell()
        {
            // The grouped collection is replaced by the row's item once the list view binds the
            // cell, so the member paths below read from one membership.
            var cell = new MembershipNumberCell(_viewModel){ BindingContext = _viewModel.GroupedMembershipNumbers };

            // The converter is read when the cell is created. Cells made before vendors arrive get
            // a null converter and show the raw item text.
            cell.VendorLabel.SetBinding(Label.TextProperty, ".", BindingMode.Default, _vendorDescriptionConverter);
            cell.MemberNumberLabel.SetBinding(Label.TextProperty, nameof(IMembershipNumber.MemberNumber), BindingMode.Default);
            cell.MemberNumberLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(IMembershipNumber.MemberNumber), BindingMode.Default);
            cell.VendorLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(IMembershipNumber.MemberNumber), BindingMode.Default);
            cell.DeleteIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(IMembershipNumber.MemberNumber), BindingMode.Default);

            return cell;
        }

        /// <summary>
        /// Creates a <see cref="CenteredTextCell"/> for no data.
        /// </summary>
        /// <returns>The cell to display when there are no memberships.</returns>
        private static Cell CreateNoDataCell()
        {
            // This cell has no bindings and always shows the same localized text.
            return new CenteredTextCell { TextLabel = { Text = LocalizedStrings.NoMembershipsText } };
        }

        /// <inheritdoc />
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Null items, items that are not memberships and memberships with an empty number all
            // get the no-data cell. An empty number acts as the placeholder row.
            return string.IsNullOrEmpty((item as IMembershipNumber)?.MemberNumber)
                ? _noDataCellTemplate
                : _membershipNumberCellTemplate;
        }
    }
}
