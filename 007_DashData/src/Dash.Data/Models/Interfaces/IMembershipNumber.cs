/*
 * Three read-only strings: the vendor type, the vendor and the member number.
 */
namespace Dash.Data.Models.Interfaces
{
    public interface IMembershipNumber
    {
        string VendorType { get; }
        string Vendor { get; }
        string MemberNumber { get; }
    }
}
