/*
 * Explicit values 0, 1 and 2 keep each member's number fixed if the order changes.
 */
namespace Dash.Data.Models.Enums
{
    public enum CellTypeEnum
    {
        Small = 0,
        Big = 1,
        FlightWithAlert = 2
    }
}
