/*
 * Holds a response of arranged user summaries; cascading carries save, load and delete on to the
 * summaries in its array.
 */
using System.Linq;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class ArrangedUserSummariesResponse : BaseDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public ArrangedUserSummary[] UserSummary { get; set; }
	}
}
