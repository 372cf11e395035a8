/*
 * An empty marker interface that declares no members.
 */
namespace Dash.Data.Models.Interfaces
{
    public interface IFlight
    {
    }
}
