/*
 * A trip as read-only data: identifiers, texts and flags, its segments, start, end and tools, and
 * the TripCollection it belongs to. No member has a setter.
 */
using Dash.Data.Models.Dto;

namespace Dash.Data.Models.Interfaces
{
    public interface ITrip
    {
        string TripId { get; }
        string PnrId { get; }
        string Title { get; }
        string Description { get; }
        string BannerUrl { get; }
        string HeroIcon { get; }
        bool Cancellable { get; }
        bool International { get; }
        bool IsPersonal { get; }
        TripCollection Parent { get; }
        ISegment[] Segments { get; }
        BaseStart Start { get; }
        BaseEnd End { get; }
        BaseTool[] Tools { get; }
    }
}
