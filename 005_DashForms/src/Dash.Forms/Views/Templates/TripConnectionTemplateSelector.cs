using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Data.Models.Enums;
using Dash.Forms.Views.Cells.TripConnectionsCells;
using Xamarin.Forms;

namespace Dash.Forms.Views.Templates
{
    /// <summary>
    /// A data template selector to control which data templates are used for viewing any
    /// given item in the TripDetailsPage.
    /// </summary>
    public class TripConnectionTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// A reference to the navigation stack to pass to <see cref="TripAlertCell"/> and <see cref="BigPlainCell"/>.
        /// </summary>
        private readonly INavigation _navigation;

        /// <summary>
        /// The data template used for traditional data rows.
        /// </summary>
        private readonly DataTemplate _smallPlainTemplate;

        /// <summary>
        /// The data template used for displaying stop over information.
        /// </summary>
        private readonly DataTemplate _bigPlainTemplate;

        /// <summary>
        /// The data template used for segment alerts.
        /// </summary>
        private readonly DataTemplate _tripAlertTemplate;
          
        /// <summary>
        /// The three templates are built once here and the same instances are returned for every
        /// item, because a ListView using RecycleElement must not receive a new DataTemplate on
        /// each selection.
        /// </summary>
        public TripConnectionTemplateSelector(INavigation navigation)
        {
            _navigation = navigation;
            _smallPlainTemplate = new DataTemplate(typeof(SmallPlainCell));
            // A factory delegate is used instead of a type so that each BigPlainCell gets the
            // page's navigation; a template built from a type needs a parameterless constructor.
            _bigPlainTemplate = new DataTemplate(CreateBigPlainCell);
            _tripAlertTemplate = new DataTemplate(CreateTripAlertCell);
        }

        /// <inheritdoc />
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not ISegment, and segments whose CellType matches none of the three
            // values, all fall through to the small plain template.
            var segment = item as ISegment;

            if (segment != null)
            {
                if (segment.CellType == (int)CellTypeEnum.Small)
                {
                    return _smallPlainTemplate;
                }

                if (segment.CellType == (int)CellTypeEnum.Big)
                {
                    return _bigPlainTemplate;
                }

                if (segment.CellType == (int)CellTypeEnum.FlightWithAlert)
                {
                    return _tripAlertTemplate;
                }
            }

            return _smallPlainTemplate;
        }

        /// <summary>
        /// Create a new <see cref="BigPlainCell"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="BigPlainCell"/>.
        /// </returns>
        private BigPlainCell CreateBigPlainCell()
        {
            var cell = new BigPlainCell(_navigation);

            return cell;
        }

        /// <summary>
        /// Create a new <see cref="TripAlertCell"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="TripAlertCell"/>.
        /// </returns>
        private TripAlertCell CreateTripAlertCell()
        {
            var cell = new TripAlertCell(_navigation);

            return cell;
        }
    }
}
