/*
 * Culture notes are stored as child rows of a CultureNotes parent, each with a file path and
 * content. Name and Flag come from a Culture found in Cultures under a country key cut from the
 * file path. Both give an empty string when no match exists.
 */
using Dash.Util.Helpers;
using static Dash.Files.VelveNor;

namespace Dash.Data.Models.Dto
{
    public class CultureNotes : BaseDto
    {
        [SQLiteNetExtensions.Attributes.OneToMany(CascadeOperations = SQLiteNetExtensions.Attributes.CascadeOperation.All)]
        public CultureNote[] CultureNotesCollection { get; set; }
    }

    public class CultureNote : BaseDto
    {
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(CultureNotes))]
        public int CultureNotesId { get; set; }
        public string FilePath { get; set; }
        public string Content { get; set; }

        private Culture _culture;

        [SQLite.Ignore]
        public string Name => Culture?.Name ?? string.Empty;

        [SQLite.Ignore]
        public string Flag => Culture?.Flag ?? string.Empty;

        [SQLite.Ignore]
        private Culture Culture
        {
            get
            {
                // A failed lookup leaves _culture null, so the split and lookup run again on each
                // access until one succeeds. After that the cached value is reused.
                if (_culture is null)
                {
                    var countryName = GetCountryName();

                    if (!string.IsNullOrEmpty(countryName) && Cultures.ContainsKey(countryName))
                        _culture = Cultures[countryName];
                }

                return _culture;
            }
        }

        private string GetCountryName()
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                // The key is the fourth dot-separated part. For "a.b.c.d.txt" it is "d". A path
                // with three or fewer parts gives an empty string, and the lookup is then skipped.
                var names = FilePath.Split('.');

                if (names.Length > 3)
                    return names[3];
            }

            return string.Empty;
        }
    }
}
