/*
 * Holds a response of shared user summaries; cascading carries save, load and delete on to the
 * summaries in its array.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using System.Linq;

namespace Dash.Data.Models.Dto
{
    public class SharedUserSummariesResponse : BaseDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public SharedUserSummary[] UserSummary { get; set; }
	}
}
