/*
 * Holds fixed lookup data for languages and country cultures, each with a flag emoji, plus two
 * phrase-related constants. Languages and Cultures are each built on first read and cached in a
 * private static field, so later reads return that same mutable instance.
 */
using System.Collections.Generic;

namespace Dash.Files
{
    public static class VelveNor
    {
        public const string PhrasesDirectory = "Phrases";
        /// <summary>
        /// Uses the dotted form of the Culture file names, unlike PhrasesDirectory, which is a
        /// single plain name.
        /// </summary>
        public const string PhrasesFilePath = "Dash.Files.Json.phrases.json";

        private static IList<Language> _languages;
        /// <summary>
        /// The ?? assignment builds the list only while _languages is null, so changes callers make
        /// through IList persist across reads.
        /// </summary>
        public static IList<Language> Languages =>
            _languages ?? (_languages = new List<Language>
            {
                new Language("French", "🇫🇷"),
                new Language("French", "French", "🇨🇦"),
                new Language("German", "🇩🇪"),
                new Language("Japanese", "🇯🇵"),
                new Language("Mandarin", "🇨🇳"),
                new Language("Hindi", "🇮🇳"),
                new Language("Hebrew", "🇮🇱"),
                new Language("Italian", "🇮🇹"),
                new Language("Korean", "🇰🇷"),
                new Language("Portuguese", "🇧🇷"),
                new Language("Spanish - Mexico", "Spanish MX", "🇲🇽"),
                new Language("Spanish - Spain", "Spanish SP", "🇪🇸"),
                new Language("Thai", "🇹🇭"),
                new Language("Russian", "🇷🇺"),
            });
            
        private static IDictionary<string, Culture> _cultures;
        /// <summary>
        /// Keys are lowercase with underscores and match the file segment, e.g. "united_states"
        /// with "Dash.Files.Html.united_states.html"; the default comparer is case-sensitive, so
        /// "Japan" misses "japan".
        /// </summary>
        public static IDictionary<string, Culture> Cultures =>
            _cultures ?? (_cultures = new Dictionary<string, Culture>
            {
                { "brazil", new Culture("Brazil", "🇧🇷", "Dash.Files.Html.brazil.html") },
                { "canada", new Culture("Canada", "🇨🇦", "Dash.Files.Html.canada.html") },
                { "china", new Culture("China", "🇨🇳", "Dash.Files.Html.china.html") },
                { "france", new Culture("France", "🇫🇷", "Dash.Files.Html.france.html") },
                { "germany", new Culture("Germany", "🇩🇪", "Dash.Files.Html.germany.html") },
                { "india", new Culture("India", "🇮🇳", "Dash.Files.Html.india.html") },
                { "israel", new Culture("Israel", "🇮🇱", "Dash.Files.Html.israel.html") },
                { "italy", new Culture("Italy", "🇮🇹", "Dash.Files.Html.italy.html") },
                { "japan", new Culture("Japan", "🇯🇵", "Dash.Files.Html.japan.html") },
                { "korea", new Culture("Korea", "🇰🇷", "Dash.Files.Html.korea.html") },
                { "mexico", new Culture("Mexico", "🇲🇽", "Dash.Files.Html.mexico.html") },
                { "russia", new Culture("Russia", "🇷🇺", "Dash.Files.Html.russia.html") },
                { "spain", new Culture("Spain", "🇪🇸", "Dash.Files.Html.spain.html") },
                { "thailand", new Culture("Thailand", "🇹🇭", "Dash.Files.Html.thailand.html") },
                { "united_states", new Culture("United States", "🇺🇸", "Dash.Files.Html.united_states.html") },
            });

        public class Language
        {
            public string DisplayName { get; }
            public string Key { get; }
            public string Flag { get; }

            /// <summary>
            /// With no key given, the display name doubles as the key, so Language("German", flag)
            /// gets Key "German".
            /// </summary>
            public Language(string displayName, string flag) : this(displayName, displayName, flag) { }
            public Language(string displayName, string key, string flag) => (DisplayName, Key, Flag) = (displayName, key, flag);
        }

        public class Culture
        {
            public string Name { get; }
            public string File { get; }
            public string Flag { get; }

            /// <summary>
            /// Takes flag before file, the reverse of the property order, so positional callers
            /// must pass name, flag, file.
            /// </summary>
            public Culture(string name, string flag, string file) => (Name, Flag, File) = (name, flag, file);
        }
    }
}
