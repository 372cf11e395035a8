/*
 * Anything identified by a vendor code; Code is its only member.
 */
namespace Dash.Data.Models.Dto
{
    public interface IVendor
    {
        string Code { get; }
    }
}
