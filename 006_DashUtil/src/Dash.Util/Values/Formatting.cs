/*
 * Unit suffixes for showing time spans in hours and minutes.
 */
namespace Dash.Util.Values
{
    public static class Formatting
    {
        public const string TimeHr = "hr";
        public const string TimeMin = "min";
    }
}
