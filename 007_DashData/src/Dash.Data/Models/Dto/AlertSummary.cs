/*
 * Holds an alert stored as a child row of a UserSummary.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class AlertSummary : BaseAlert
    {
        [ForeignKey(typeof(UserSummary))]
        public int UserSummaryDataId { get; set; }
    }
}
