/*
 * Holds a user summary row whose foreign key links it back to its parent
 * SharedUserSummariesResponse.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class SharedUserSummary : UserSummary
    {
        [ForeignKey(typeof(SharedUserSummariesResponse))]
        public int SharedUserSummaryResponse { get; set; }
    }
}
