/*
 * Maps each UI image to a bundled file name, grouped by where the image appears: actions, the
 * action bar, alerts, cards, the floating tools menu, the More and settings screens, segments,
 * tabs, tools, weather and others. Each value is a bare file name with its extension. Several
 * values do not spell their member names, so check the value, not the name, against the asset. One
 * feature often has different files in different contexts, as with Fab.CultureNotes and
 * Tool.CultureNotes, so use the class that matches where the image is shown.
 */
namespace Dash.Util.Values
{
    public static class Images
    {
        public const string RecordLocator = "img_recordlocator.png";
        public const string Transparent = "im_imageoverlay.png";

        public static class Action
        {
            public const string Phone = "ic_phone.png";
            public const string Trash = "ic_trash.png";
            public const string Edit = "ic_edit.png";
            public const string Add = "ic_add.png";
            public const string OpenDropdown = "ic_dropdown.png";
            public const string Reveal = "ic_login__show.png";
            public const string Info = "ic_login__info.png";
        }

        /// <summary>
        /// Top-bar button images. Save has the value "ic_topbar_add.png" and Checkmark has
        /// "ic_topbar_save.png", so choose by the file you want, not by the member name.
        /// </summary>
        public static class ActionBar
        {
            public const string Back = "ic_topbar_back.png";
            public const string CallAdvisor = "ic_callagent.png";
            public const string Checkmark = "ic_topbar_save.png";
            public const string Save = "ic_topbar_add.png";
            public const string Share = "ic_topbar_share.png";
        }

        /// <summary>
        /// Alert icons by level. Critical points to the red file and Warning to the yellow one.
        /// </summary>
        public static class Alert
        {
            public const string Critical = "ic_alerts_red.png";
            public const string Info = "ic_alerts_info.png";
            public const string Warning = "ic_alerts_yellow.png";
        }

        /// <summary>
        /// Two-sided pieces for a time label: a left and a right half-circle background, each with
        /// a matching connector. The right half-circle file is the left one's name with a "2"
        /// suffix.
        /// </summary>
        public static class AlternateFlight
        {
            public const string BlueHalfLeftCircle = "im_timelabelbg.png";
            public const string BlueHalfRightCircle = "im_timelabelbg2.png";
            public const string BlueConnectorLeft = "im_timelabel_connect_left.png";
            public const string BlueConnectorRight = "im_timelabel_connect_right.png";
        }

        public static class Background
        {
            public const string Portrait = "Default_Portrait.png";
        }

        /// <summary>
        /// Card background images in big and small sizes, with or without a banner, and with up,
        /// down or double connectors. The numeric suffixes do not follow a pattern: big double is
        /// flight0, big down is flight1, big up is flight2, small up is flight3, small double is
        /// flight4 and small down is flight5. Banner cards use the flightalert files, so pick a
        /// card by its member name, not by its number. No small card has a banner variant.
        /// </summary>
        public static class Card
        {
            public const string BigPlainCard = "img_card_trips_big1.png";
            public const string SmallPlainCard = "img_card_trips_small.png";
            public const string BigPlainWithBannerCard = "img_card_flightalert2.png";
            public const string SmallWithDoubleConnections = "img_card_flight4.png";
            public const string BigWithBannerDoubleConnector = "img_card_flightalert3.png";
            public const string BigDoubleConnections = "img_card_flight0.png";
            public const string SmallWithUpConnector = "img_card_flight3.png";
            public const string BigWithUpConnector = "img_card_flight2.png";
            public const string BigWithBannerUpConnector = "img_card_flightalert4.png";
            public const string SmallWithDownConnector = "img_card_flight5.png";
            public const string BigWithBannerDownConnector = "img_card_flightalert.png";
            public const string BigWithDownConnector = "img_card_flight1.png";
        }

        /// <summary>
        /// Buttons in the floating tools menu, plus the open and close toggle images and the chat
        /// button. Many tools here also appear in Tool, each with a different file; for example,
        /// Fab.Maps is "bt_toolsmenu_map.png" and Tool.Maps is "ic_tools_maps.png". BookATrip,
        /// CheckIn, Invoice, AlternateFlights, Calendar, ShareTrip and CancelTrip appear here but
        /// not in Tool.
        /// </summary>
        public static class Fab
        {
            public const string Open = "ic_fab_open.png";
            public const string Close = "ic_fab_close.png";
            public const string TravelAdvisorChat = "btn_contextual_agent_chat.png";
            public const string CurrencyConverter = "bt_toolsmenu_currencyconverter.png";
            public const string CultureNotes = "bt_toolsmenu_culturalnotes.png";
            public const string LanguagePhrases = "bt_toolsmenu_languagephrases.png";
            public const string LocalInfo = "bt_toolsmenu_yelp.png";
            public const string Maps = "bt_toolsmenu_map.png";
            public const string Uber = "bt_toolsmenu_uber.png";
            public const string Wunderground = "bt_toolsmenu_wunderground.png";
            public const string BookATrip = "bt_toolsmenu_bookatrip.png";
            public const string FlightAware = "bt_toolsmenu_flightaware.png";
            public const string CheckIn = "bt_toolsmenu_checkin.png";
            public const string Invoice = "bt_toolsmenu_invoice.png";
            public const string AlternateFlights = "bt_toolsmenu_alternateflights.png";
            public const string Lyft = "bt_toolsmenu_lyft.png";
            public const string HiltonHonors = "bt_toolsmenu_hilton.png";
            public const string FuelLocations = "bt_toolsmenu_fuel.png";
            public const string CompanyLocations = "bt_toolsmenu_office.png";
            public const string ChromeRiver = "bt_toolsmenu_chromeriver.png";
            public const string Calendar = "bt_toolsmenu_calendar.png";
            public const string ShareTrip = "bt_toolsmenu_sharetrip.png";
            public const string CancelTrip = "bt_toolsmenu_canceltrip.png";
            public const string ParkWhiz = "bt_toolsmenu_parkwhiz.png";
            public const string TripPrep = "bt_toolsmenu_tripprep.png";
        }

        public static class Logo
        {
            public const string Priledor = "img_logo_priledor.png";
            public const string PriledorWhite = "img_logo_priledor_white.png";
            public const string WorldMate = "im_worlmate.png";
        }

        /// <summary>
        /// Map pin images for fuel locations, hotels, car rentals and offices.
        /// </summary>
        public static class Mapping
        {
            public const string FuelLocationPin = "map_fuel_location.png";
            public const string HotelPin = "map_hotel.png";
            public const string CarRentalPin = "map_car_rental.png";
            public const string OfficePin = "map_office.png";
        }

        /// <summary>
        /// Row icons for the More screen. Settings uses an "ic_tools_" file, while every other
        /// member uses the "ic_settings__" prefix. TravelAdvisorChat and InvoiceGray are separate
        /// files from the Fab images for the same features.
        /// </summary>
        public static class More
        {
            public const string SharedTrips = "ic_settings__tripsharing.png";
            public const string DashAppTour = "ic_settings__apptour.png";
            public const string ContactUs = "ic_settings__contact.png";
            public const string MembershipNumbers = "ic_settings__membership.png";
            public const string SignOut = "ic_settings__logout.png";
            public const string PrivacyPolicy = "ic_settings__privacypolicy.png";
            public const string InvoiceGray = "ic_settings__invoice.png";
            public const string TravelAdvisorChat = "ic_settings__agent_chat.png";
            public const string Tools = "ic_settings__tools.png";
            public const string Settings = "ic_tools_settings.png";
        }

        /// <summary>
        /// Images for each segment type in four roles: hero icons, list icons, badges and banners.
        /// Not every type has every role: there is no limo banner and no globe badge, and the rail
        /// badge is named TrainBadge while the other rail members say Rail. Inside Images the
        /// simple name Segment means this class, so code here that needs the top-level Segment
        /// class must write Dash.Util.Values.Segment.
        /// </summary>
        public static class Segment
        {
            public const string WorldMateIcon = "im_worlmate_glyph.png";
            public const string FlightHeroIcon = "im_hero_flights.png";
            public const string RailHeroIcon = "im_hero_train.png";
            public const string CarHeroIcon = "im_hero_car.png";
            public const string LimoHeroIcon = "im_hero_limo.png";
            public const string HotelHeroIcon = "im_hero_hotel.png";
            public const string GlobeHeroIcon = "im_airport_mondo.png";
            public const string GlobeIcon = "ic_travelitems_airport.png";
            public const string FlightIcon = "ic_travelitems_flight.png";
            public const string HotelIcon = "ic_travelitems_hotel.png";
            public const string RailIcon = "ic_travelitems_train.png";
            public const string CarIcon = "ic_travelitems_carrental.png";
            public const string LimoIcon = "ic_travelitems_limo.png";
            public const string FlightBadge = "im_badges_flight.png";
            public const string CarBadge = "im_badges_car.png";
            public const string AlternateFlightBadge = "im_badges_flightchange.png";
            public const string HotelBadge = "im_badges_hotel.png";
            public const string TrainBadge = "im_badges_train.png";
            public const string LimoBadge = "im_badges_limo.png";
            public const string CarBanner = "im_cars.png";
            public const string FlightBanner = "im_flights.png";
            public const string RailBanner = "im_train.png";
            public const string HotelBanner = "im_hotels.png";
        }

        /// <summary>
        /// Settings row icons, which share the "ic_settings__" prefix used by More.
        /// </summary>
        public static class Setting
        {
            public const string Notifications = "ic_settings__notifications.png";
            public const string EmailNotifications = "ic_settings__email.png";
            public const string CalendarSubscription = "ic_settings__calendar.png";
        }

        /// <summary>
        /// Tab-bar icons. Only the "_off" file names are listed here.
        /// </summary>
        public static class Tabs
        {
            public const string MyTrip = "ic_tabgroup_mytrip_off.png";
            public const string AllTrips = "ic_tabgroup_trips_off.png";
            public const string Alerts = "ic_tabgroup_alerts_off.png";
            public const string News = "ic_tabgroup_news_off.png";
            public const string More = "ic_tabgroup_more_off.png";
        }

        /// <summary>
        /// Tool-list icons. Member names here do not always match Tools.Keys: this class has
        /// AirportGuides and FuelLocations, where Tools.Keys has AirportMaps and FuelLocation. A
        /// lookup that carries a member name from one class to the other would find nothing for
        /// those two.
        /// </summary>
        public static class Tool
        {
            public const string CurrencyConverter = "ic_tools_currencyconverter.png";
            public const string CultureNotes = "ic_tools_foreingnotes.png";
            public const string LanguagePhrases = "ic_tools_language.png";
            public const string LocalInfo = "ic_tools_localinfo.png";
            public const string Maps = "ic_tools_maps.png";
            public const string AirportGuides = "ic_tools_airportguides.png";
            public const string Uber = "ic_tools_uber.png";
            public const string Wunderground = "ic_tools_wu.png";
            public const string Twitter = "ic_tools_twitter.png";
            public const string Traffic = "ic_tools_traffic.png";
            public const string Lyft = "ic_tools_lyft.png";
            public const string FuelLocations = "ic_tools_fuel.png";
            public const string Dinova = "ic_tools_dinova.png";
            public const string CompanyLocations = "ic_tools_office.png";
            public const string ChromeRiver = "ic_tools_chromeriver.png";
            public const string ParkWhiz = "ic_tools_parkwhiz.png";
            public const string TripPrep = "ic_tools_tripprep.png";
        }

        public static class Tour
        {
            public const string Page2Image = "img_tour_02.png";
            public const string LearnMore = "img_tour_learnmore.png";
        }

        /// <summary>
        /// Inside Images, the simple name VelveNor refers to this nested class of images, not to
        /// the top-level VelveNor class of text values.
        /// </summary>
        public static class VelveNor
        {
            public const string VelveNorLogo = "im_velvenor.png";
            public const string VolumeOff = "ic_volume_off.png";
            public const string VolumeOn = "ic_volume_on.png";
        }

        /// <summary>
        /// Weather-condition icons. Several conditions share one file: Sunny and MostlySunny use
        /// the sun image, PartlyCloudy and Cloudy use the clouds image, and ChanceOfSnow and Sleet
        /// use the sleet image. A file name therefore cannot be mapped back to a single condition.
        /// Haze points to the hail file, and Thunderstorm points to the torrential-rains file.
        /// </summary>
        public static class Weather
        {
            public const string Sunny = "ic_weather_sun.png";
            public const string Thunderstorm = "ic_weather_torrentialrains.png";
            public const string ChanceOfStorm = "ic_weather_chanceofstorm.png";
            public const string PartlyCloudy = "ic_weather_clouds.png";
            public const string Cloudy = "ic_weather_clouds.png";
            public const string Snow = "ic_weather_snow.png";
            public const string ChanceOfRain = "ic_weather_chanceofrain.png";
            public const string ChanceOfSnow = "ic_weather_sleet.png";
            public const string Fog = "ic_weather_fog.png";
            public const string Haze = "ic_weather_hail.png";
            public const string MostlySunny = "ic_weather_sun.png";
            public const string Sleet = "ic_weather_sleet.png";
            public const string Rain = "ic_weather_rain.png";
        }
    }
}
