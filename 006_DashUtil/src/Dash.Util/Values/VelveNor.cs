/*
 * UI text and a link format for the phrases feature. AppUrlFormat has one {0} slot, which
 * string.Format fills with the value for the device query parameter.
 */
namespace Dash.Util.Values
{
    public static class VelveNor
    {
        public const string AppUrlFormat = "http://app.velvenor.com/tandt?device={0}";
        public const string DownloadPhrasesBelow = "Download Phrases Below";
        public const string ViewAllPhrases = "View All Phrases";
        public const string VelveNorName = "VelveNor";
        public const string VelveNorAdditionalPhrases = "4,000+ phrases in the VelveNor mobile app";
        public const string ViewMoreCultureNotes = "View More Culture Notes";
        public const string EssentialGuide = "Essential guide in 12 Languages";
    }
}
