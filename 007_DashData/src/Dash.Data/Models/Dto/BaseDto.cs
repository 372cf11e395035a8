/*
 * Common base for the stored DTOs below: an auto-incremented SQLite primary key, plus creation and
 * update times stamped in UTC at construction. JSON skips all three.
 */
using System;
using System.Runtime.CompilerServices;
using Dash.Util;
using Newtonsoft.Json;
using SQLite;

namespace Dash.Data.Models.Dto
{
    public class BaseDto : Observable
    {
        [JsonIgnore, PrimaryKey, AutoIncrement] public int SqlId { get; set; }

        [JsonIgnore] public DateTime Creation { get; set; } = DateTime.UtcNow;

        [JsonIgnore] public DateTime LastUpdate { get; set; } = DateTime.UtcNow;
    }
}
