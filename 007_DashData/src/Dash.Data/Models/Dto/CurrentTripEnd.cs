/*
 * A trip end row, linked to its Trip through the TripId foreign key.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class TripEnd : BaseEnd
    {
        [ForeignKey(typeof(Trip))]
        public int TripId { get; set; }
    }
}
