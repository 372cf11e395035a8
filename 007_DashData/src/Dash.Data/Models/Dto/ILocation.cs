/*
 * A place with address strings and optional coordinates. Locations holds further ILocation values,
 * so locations can nest into a tree of any depth.
 */
namespace Dash.Data.Models.Dto
{
    public interface ILocation
    {
        string Name { get; }
        string AddressLine1 { get; }
        string AddressLine2 { get; }
        string City { get; }
        string State { get; }
        string Country { get; }
        string PostalCode { get; }
        string FullAddress { get; }
        double? Latitude { get; }
        double? Longitude { get; }
        ILocation[] Locations { get; }

        bool HasChildren();
    }
}
