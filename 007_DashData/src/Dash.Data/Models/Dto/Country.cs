/*
 * An immutable country entry that Json.NET builds through its constructor. DisplayName falls back
 * to the code only when the name is null, not when it is empty.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models.Dto
{
    public sealed class Country
    {
        public string Code { get; }

        public string Name { get; }

        public string DisplayName => Name ?? Code;

        [JsonConstructor]
        public Country(string code, string name)
        {
            Code = code;
            Name = name;
        }
    }
}
