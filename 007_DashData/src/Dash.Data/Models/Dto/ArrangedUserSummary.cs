/*
 * Holds a user summary row whose foreign key links it back to its parent
 * ArrangedUserSummariesResponse.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class ArrangedUserSummary : UserSummary
    {
        [ForeignKey(typeof(ArrangedUserSummariesResponse))]
        public int ArrangedUserSummaryResponse { get; set; }
    }
}
