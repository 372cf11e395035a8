/*
 * Read-only view of a user's first name, last name and email.
 */
namespace Dash.Util.Interfaces
{
    public interface IUserInfo
    {
        string FirstName { get; }
        string LastName { get; }
        string Email { get; }
    }
}
