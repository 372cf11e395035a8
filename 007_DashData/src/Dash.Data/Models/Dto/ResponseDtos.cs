/*
 * Data shapes for the service's JSON responses, read with Newtonsoft.Json and stored in SQLite
 * through SQLite-Net Extensions. Each child type holds a [ForeignKey] to its parent type, and the
 * parent holds a [OneToMany] collection with CascadeOperation.All, so a whole response tree is
 * read and written from its root. Computed properties marked [Ignore] are not stored as columns,
 * and those marked [JsonIgnore] are left out of serialization. Most computed values are rebuilt on
 * every read. BaseLocation.FullAddress is the exception: it caches its text on first use.
 * BaseFooter.ConnectionFlight only works after Parent has been set on the footer.
 */
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Dash.Util;
using Dash.Util.Helpers;
using SQLite;

namespace Dash.Data.Models.Dto
{
    /// <summary>
    /// Trip-level end point. It differs from SegmentEnd and CurrentSegmentEnd only in which table
    /// its foreign key points to, so the shared fields live in BaseEnd.
    /// </summary>
    public class CurrentTripEnd : BaseEnd
    {
        [ForeignKey(typeof(CurrentTrip))]
        public int TripId { get; set; }
    }

    public class SegmentEnd : BaseEnd
    {
        [ForeignKey(typeof(TripSegment))]
        public int SegmentId { get; set; }
    }

    public class CurrentSegmentEnd : BaseEnd
    {
        [ForeignKey(typeof(CurrentTripSegment))]
        public int SegmentId { get; set; }
    }

    /// <summary>
    /// Fields shared by the three end-point tables. Date is kept as the raw JSON string, not
    /// parsed.
    /// </summary>
    public class BaseEnd : BaseDto
    {
        [JsonProperty("cityCode")]
        public string CityCode { get; set; }

        [JsonProperty("icaoCode")]
        public string IcaoCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Footer row owned by a CurrentTripSegment. Footer below is the same shape, owned by a
    /// TripSegment.
    /// </summary>
    public class CurrentFooter : BaseFooter
    {
        [ForeignKey(typeof(CurrentTripSegment))]
        public int SegmentId { get; set; }
    }

    public class Footer : BaseFooter
    {
        [ForeignKey(typeof(TripSegment))]
        public int SegmentId { get; set; }
    }

    public class BaseFooter : BaseDto, ILaunchable
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("position")]
        public int Position { get; set; }

        [JsonProperty("right")]
        public bool Right { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("javascript")]
        [WatchIgnore]
        public string Javascript { get; set; }

        [JsonProperty("appId")]
        public string AppId { get; set; }

        [JsonProperty("appUrl")]
        public string AppUrl { get; set; }

        [JsonProperty("appName")]
        public string AppName { get; set; }

        /// <summary>
        /// Exposes AppName under the name used by the ILaunchable contract. LocalizedTitle
        /// translates it.
        /// </summary>
        [Ignore]
        public string Name => AppName;

        /// <summary>
        /// Not this footer's own value. It searches the sibling footers of Parent for the entry
        /// keyed "connectingFlight" and returns that entry's Value. If Parent is unset, Parent has
        /// no footers, or no sibling has that key, it returns the localized not-available text.
        /// </summary>
        [Ignore]
        public string ConnectionFlight
        {
            get
            {
                var val = Parent?.Footer?.FirstOrDefault(footer => footer?.Key == "connectingFlight");
                return val != null ? val.Value : LocalizedStrings.NA;
            }
        }

        /// <summary>
        /// True when at least one launch target is present: Url, AppId or AppUrl. A footer that
        /// only has Javascript counts as not actionable.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool Actionable => !string.IsNullOrEmpty(Url) ||
                           !string.IsNullOrEmpty(AppId) ||
                           !string.IsNullOrEmpty(AppUrl);

        /// <summary>
        /// Set by the owning segment so that ConnectionFlight can reach the sibling footers. The
        /// getter is private, so other code can assign it but cannot read it.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public ISegment Parent { private get; set; }

        [Ignore]
        [JsonIgnore]
        public string LocalizedTitle => Localizer.Instance.Translate(Name);
    }

    /// <summary>
    /// The foreign key points at BaseSegment, not at a concrete segment type.
    /// </summary>
    public class HotelAmenity : BaseDto
    {
        [ForeignKey(typeof(BaseSegment))]
        public int SegmentId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("amenityType")]
        public string AmenityType { get; set; }
    }

    /// <summary>
    /// Root of the tools menu. Cascading on InfoTools stores and loads the whole nested menu with
    /// it.
    /// </summary>
    public class InfoToolsResponse : BaseDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("infoTools")]
        public InfoTools[] InfoTools { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// Top level of a three-type menu tree: InfoTools holds InfoChildTools, which hold
    /// InfoSubChildTools, which hold InfoTools again. This type therefore has two foreign keys, one
    /// for each kind of parent it can have. Only the key matching its actual parent is meaningful.
    /// </summary>
    public class InfoTools : BaseInfoTools, ITools, ILaunchable
    {
        [ForeignKey(typeof(InfoToolsResponse))]
        public int InfoToolsResponseId { get; set; }

        [ForeignKey(typeof(InfoSubChildTools))]
        public int InfoSubChildToolsId { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("items")]
        public InfoChildTools[] Items { get; set; }

        /// <summary>
        /// Lets callers walk any level of the tree through ITools alone. It returns an empty array
        /// when Items is null, so it never returns null.
        /// </summary>
        [JsonIgnore]
        public ITools[] Tools => Items?.Cast<ITools>().ToArray() ?? new ITools[0];
    }

    public class InfoChildTools : BaseInfoTools, ITools, ILaunchable
    {
        [ForeignKey(typeof(InfoTools))]
        public int InfoToolsId { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("items")]
        public InfoSubChildTools[] Items { get; set; }

        /// <summary>
        /// Same contract as InfoTools.Tools. ToArray&lt;ITools&gt; relies on array covariance
        /// instead of Cast, but the result has the same shape.
        /// </summary>
        [JsonIgnore]
        public ITools[] Tools => Items?.ToArray<ITools>() ?? new ITools[0];
    }

    /// <summary>
    /// Third menu level. Its Items go back to InfoTools, which closes the cycle.
    /// </summary>
    public class InfoSubChildTools : BaseInfoTools, ITools, ILaunchable
    {
        [ForeignKey(typeof(InfoChildTools))]
        public int InfoChildToolsId { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("items")]
        public InfoTools[] Items { get; set; }

        [JsonIgnore]
        public ITools[] Tools => Items?.Cast<ITools>().ToArray() ?? new ITools[0];
    }

    /// <summary>
    /// Fields and display helpers shared by every level of the tools menu. Asset and LocalizedTitle
    /// both pick their result from Icon.
    /// </summary>
    public class BaseInfoTools : BaseDto, ILaunchable
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("javascript")]
        [WatchIgnore]
        public string Javascript { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("backgroundColor")]
        public string BackgroundColor { get; set; }

        [JsonProperty("appId")]
        public string AppId { get; set; }

        [JsonProperty("appUrl")]
        public string AppUrl { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Chooses a bundled image file from Icon. Matching ignores case, so an Icon of "maps" or
        /// "MAPS" gives ic_tools_maps.png. A null Icon, or any value not listed, falls through to
        /// the generic settings-tools image.
        /// </summary>
        [Ignore]
        public string Asset
        {
            get
            {
                // Checks run in order and the first match wins. A new icon key needs a branch here
                // and, if it has a dedicated title, one in LocalizedTitle as well.
                if (string.Equals(Icon, "Twitter", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_twitter.png";
                }

                if (string.Equals(Icon, "Currency_Converter", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_currencyconverter.png";
                }

                if (string.Equals(Icon, "Foreign_Country_Notes", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_foreingnotes.png";
                }

                if (string.Equals(Icon, "Language_Phrases", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_language.png";
                }

                if (string.Equals(Icon, "Local_Info", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_localinfo.png";
                }

                if (string.Equals(Icon, "Maps", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_maps.png";
                }

                if (string.Equals(Icon, "Uber", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_uber.png";
                }

                if (string.Equals(Icon, "Lyft", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_lyft.png";
                }

                if (string.Equals(Icon, "Wunderground", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_wu.png";
                }

                if (string.Equals(Icon, "Airport_Guides", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_airportguides.png";
                }

                if (string.Equals(Icon, "Traffic", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_traffic.png";
                }

                if (string.Equals(Icon, "FuelLocation", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_fuel.png";
                }

                if (string.Equals(Icon, "Dinova", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_dinova.png";
                }

                if (string.Equals(Icon, "Company_Locations", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_office.png";
                }

                if (string.Equals(Icon, "ChromeRiver", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_chromeriver.png";
                }

                if (string.Equals(Icon, "ParkWhiz", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_parkwhiz.png";
                }

                if (string.Equals(Icon, "TripPrep", StringComparison.OrdinalIgnoreCase))
                {
                    return "ic_tools_tripprep.png";
                }

                return "ic_settings__tools.png";
            }
        }

        /// <summary>
        /// Uses the same case-insensitive Icon matching as Asset, but the key sets differ. Several
        /// keys that have their own image are not listed here, so they fall through to translating
        /// Name.
        /// </summary>
        [Ignore]
        public string LocalizedTitle
        {
            get
            {
                if (string.Equals(Icon, "Twitter", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.Twitter;
                }

                if (string.Equals(Icon, "Currency_Converter", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.CurrencyConverter;
                }

                if (string.Equals(Icon, "Foreign_Country_Notes", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.CultureNotes;
                }

                if (string.Equals(Icon, "Language_Phrases", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.LanguagePhrases;
                }

                if (string.Equals(Icon, "Local_Info", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.LocalInfo;
                }

                if (string.Equals(Icon, "Maps", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.Maps;
                }

                if (string.Equals(Icon, "Uber", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.Uber;
                }

                if (string.Equals(Icon, "Wunderground", StringComparison.OrdinalIgnoreCase))
                {
                    // This branch returns fixed text instead of a localized resource, so it reads
                    // the same in every language.
                    return "Wunderground";
                }

                if (string.Equals(Icon, "Airport_Guides", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.AirportMaps;
                }

                if (string.Equals(Icon, "Traffic", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.Traffic;
                }

                if (string.Equals(Icon, "Company_Locations", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.CompanyLocations;
                }

                if (string.Equals(Icon, "ChromeRiver", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizedStrings.ChromeRiver;
                }

                if (string.Equals(Icon, "TripPrep", StringComparison.OrdinalIgnoreCase))
                {
                    // This title is also fixed text and is not localized.
                    return "COVID-19 Journey Prep";
                }

                // Fallback for any Icon not matched above, including null: the tool's Name is
                // passed through the localizer.
                return Localizer.Instance.Translate(Name);
            }
        }
    }

    /// <summary>
    /// One hit from an invoice search. Title and FormattedTravelDate are computed for display only
    /// and are not stored.
    /// </summary>
    public class InvoiceSearchResult : BaseDto
    {
        [JsonProperty("uid")]
        public Guid Uid { get; set; }

        [JsonProperty("travelDate")]
        public DateTime TravelDate { get; set; }

        [JsonProperty("emailDate")]
        public DateTime EmailDate { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("cityList")]
        public string CityList { get; set; }

        [JsonProperty("rollup")]
        public string Rollup { get; set; }

        [JsonProperty("pnrLocator")]
        public string PnrLocator { get; set; }

        [JsonProperty("hasHtml")]
        public bool HasHtml { get; set; }

        [JsonProperty("fileNameForDisplay")]
        public string FileNameForDisplay { get; set; }

        /// <summary>
        /// Builds a route heading from the dash-separated CityList. Empty pieces are dropped, the
        /// rest are joined with " &gt; " and the result is upper-cased. For example, "nyc-lax--sfo"
        /// becomes "NYC &gt; LAX &gt; SFO". When CityList is null or holds only dashes, the heading
        /// falls back to PnrLocator.
        /// </summary>
        [Ignore]
        public string Title
        {
            get
            {
                var split = CityList?.Split(
                                new[] { '-' },
                                StringSplitOptions.RemoveEmptyEntries) ?? new string[0];

                return split.Length > 0
                    ? string.Join(" > ", split).ToUpperInvariant()
                    : PnrLocator;
            }
        }

        /// <summary>
        /// Formats the date with the short date pattern of the localizer's cached culture.
        /// </summary>
        [Ignore]
        public string FormattedTravelDate
        {
            get
            {
                var date = string.Empty;

                // DateTime.MinValue is the default when the JSON leaves travelDate out. That case
                // yields an empty string instead of a year-one date.
                if (TravelDate != DateTime.MinValue)
                {
                    var format = Localizer.Instance.CachedCulture.DateTimeFormat;
                    date = TravelDate.ToString(format.ShortDatePattern, format);
                }

                return date;
            }
        }
    }

    /// <summary>
    /// Paging wrapper around search results. It does not derive from BaseDto and has no foreign
    /// keys, so it is only deserialized and never stored.
    /// </summary>
    public class InvoiceSearchResultsPage
    {
        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("last")]
        public int Last { get; set; }

        [JsonProperty("invoices")]
        public IEnumerable<InvoiceSearchResult> Invoices { get; set; }
    }

    /// <summary>
    /// Root of a two-level location list: each Location may hold ChildLocation entries, and the
    /// children hold none.
    /// </summary>
    public class LocationResponse : BaseDto
    {
        [JsonProperty("locationType")]
        public string LocationType { get; set; }

        [JsonProperty("locations")]
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public Location[] Locations { get; set; }
    }

    public class Location : BaseLocation, ILocation
    {
        [ForeignKey(typeof(LocationResponse))]
        public int ClientLocationResponseId { get; set; }

        /// <summary>
        /// Read from the nested JSON "locations" array. Locations exposes it through ILocation.
        /// </summary>
        [JsonProperty("locations")]
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public ChildLocation[] Children { get; set; }

        /// <summary>
        /// Returns an empty array, never null, when Children is null. HasChildren's null check
        /// therefore never triggers for this type, and an empty list gives false.
        /// </summary>
        public ILocation[] Locations => Children?.Cast<ILocation>().ToArray() ?? new ILocation[0];

        public bool HasChildren() => Locations?.Any() == true;
    }

    public class ChildLocation : BaseLocation, ILocation
    {
        [ForeignKey(typeof(Location))]
        public int LocationId { get; set; }

        /// <summary>
        /// Leaf level. Locations is null here, not empty, so callers must check HasChildren or test
        /// for null before iterating.
        /// </summary>
        public ILocation[] Locations => null;

        public bool HasChildren() => false;
    }

    public class BaseLocation : BaseDto
    {
        /// <summary>
        /// Cache behind FullAddress. Once it holds non-empty text, later changes to the address
        /// fields are not reflected.
        /// </summary>
        private string _fullAddress;

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("fax")]
        public string Fax { get; set; }

        [JsonProperty("addressLine1")]
        public string AddressLine1 { get; set; }

        [JsonProperty("addressLine2")]
        public string AddressLine2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        /// <summary>
        /// Joins the address parts into one line. Only leading and trailing spaces and commas are
        /// trimmed; gaps in the middle stay.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string FullAddress
        {
            get
            {
                if (string.IsNullOrEmpty(_fullAddress))
                {
                    var charsToRemove = new[] { ' ', ',' };
                    // For example, City "Austin", State "TX", PostalCode "78701" and an empty
                    // Country give "Austin, TX 78701, ". The trim then leaves "Austin, TX 78701".
                    var cityStateCountryInfo = $"{City}, {State} {PostalCode}, {Country}".Trim(charsToRemove);

                    if (!string.IsNullOrEmpty(AddressLine2))
                    {
                        // AddressLine2 is prepended only when present, so an empty line does not
                        // leave a doubled separator inside the text.
                        cityStateCountryInfo = string.Join(", ", AddressLine2, cityStateCountryInfo);
                    }

                    // With AddressLine1 "1 Main St", the example above becomes "1 Main St, Austin,
                    // TX 78701". A null AddressLine1 joins as empty, and its leading ", " is
                    // trimmed. If every field is empty the result is empty, so the cache test
                    // fails and the text is rebuilt on the next read.
                    _fullAddress = string.Join(", ", AddressLine1, cityStateCountryInfo).Trim(charsToRemove);
                }

                return _fullAddress;
            }
        }
    }

    public class Memberships : BaseDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("airlineMemberships")]
        public List<AirlineMembership> AirlineMemberships { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("hotelMemberships")]
        public List<HotelMembership> HotelMemberships { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("carMemberships")]
        public List<CarMembership> CarMemberships { get; set; }

        /// <summary>
        /// Starts the three lists empty so that code building or reading memberships can add to or
        /// count them without null checks.
        /// </summary>
        public Memberships()
        {
            AirlineMemberships = new List<AirlineMembership>();
            HotelMemberships = new List<HotelMembership>();
            CarMemberships = new List<CarMembership>();
        }
    }

    /// <summary>
    /// The three membership types share IMembershipNumber and differ only in the VendorType label.
    /// That label is localized and recomputed on each read.
    /// </summary>
    public class AirlineMembership : BaseDto, IMembershipNumber
    {
        [JsonIgnore]
        [ForeignKey(typeof(Memberships))]
        public int MembershipsId { get; set; }

        [JsonIgnore]
        public string VendorType => LocalizedStrings.Airline;

        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        [JsonProperty("memberNumber")]
        public string MemberNumber { get; set; }
    }

    public class HotelMembership : BaseDto, IMembershipNumber
    {
        [JsonIgnore]
        [ForeignKey(typeof(Memberships))]
        public int MembershipsId { get; set; }

        [JsonIgnore]
        public string VendorType => LocalizedStrings.Hotel;

        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        [JsonProperty("memberNumber")]
        public string MemberNumber { get; set; }
    }

    public class CarMembership : BaseDto, IMembershipNumber
    {
        [JsonIgnore]
        [ForeignKey(typeof(Memberships))]
        public int MembershipsId { get; set; }

        [JsonIgnore]
        public string VendorType => LocalizedStrings.RentalCar;

        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        [JsonProperty("memberNumber")]
        public string MemberNumber { get; set; }
    }

    /// <summary>
    /// Root of the news tree: a response holds categories, each category holds items, and each item
    /// holds attachments. All levels are saved through cascading.
    /// </summary>
    public class NewsResponse : BaseDto
    {
        [JsonProperty("clientName")]
        public string ClientName { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("categories")]
        public NewsCategory[] Categories { get; set; }
    }

    public class NewsCategory : BaseDto
    {
        [ForeignKey(typeof(NewsResponse))]
        public int NewsResponseId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("items")]
        public NewsItem[] Items { get; set; }
    }

    public class NewsItem : BaseDto
    {
        [ForeignKey(typeof(NewsCategory))]
        public int NewsCategoryId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("publishDate")]
        public DateTime PublishDate { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("attachments")]
        public AttachmentModel[] Attachments { get; set; }
    }

    /// <summary>
    /// The Settings property has no JsonProperty name, so Newtonsoft matches it to the JSON field
    /// by property name. Its rows are stored with the response through cascading.
    /// </summary>
    public class PushNotificationSettingsResponse : BaseDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public PushNotificationSetting[] Settings { get; set; }
    }

    /// <summary>
    /// Same shape as the push settings response, but for email notification settings.
    /// </summary>
    public class EmailNotificationSettingsResponse : BaseDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public EmailNotificationSetting[] Settings { get; set; }
    }
}
