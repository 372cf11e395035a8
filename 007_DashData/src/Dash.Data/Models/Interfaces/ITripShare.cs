/*
 * One share of a trip with someone: their name and email, two trip names, a status and two flags,
 * all read-only.
 */
namespace Dash.Data.Models.Interfaces
{
    public interface ITripShare
    {
        string SharedId { get; }
        string FirstName { get; }
        string LastName { get; }
        string Email { get; }
        string TripName { get; }
        string TripNameShared { get; }
        string Status { get; }
        bool ShareAlerts { get; }
        bool IsEditable { get; }
    }
}
