/*
 * Collects the string keys used for analytics: app event names, Firebase event and parameter
 * names, app parameter names, screen names, user-property names and shared parameter values. Every
 * member is a const string, so C# copies the value into each assembly that references it when that
 * assembly is compiled; a changed value reaches other assemblies only after they are rebuilt. What
 * gets recorded is the string value, not the member name, so renaming a member leaves the data
 * unchanged, but editing a value changes the key that is recorded. Nested classes keep repeated
 * names apart, such as Event.ResetPassword and Screen.ResetPassword.
 */
using System;

namespace Dash.Util.Values
{
    public static class Analytics
    {
        /// <summary>
        /// Names of events the app records for its own actions. Several values differ from their
        /// member names: SentFeedback is "feedback_sent", RequestedAppReview is
        /// "request_app_review", AlertPresented is "alert_view" and OpenedDashFromNotification is
        /// "opened_app_from_notification". Anything that searches recorded data must therefore use
        /// the value.
        /// </summary>
        public static class Event
        {
            public const string InstalledApp = "installed_app";
            public const string UpdatedApp = "updated_app";
            public const string OpenedApp = "opened_app";
            public const string OpenedAppStore = "opened_app_store";
            public const string OpenedUrl = "opened_url";
            public const string OpenedBookingTool = "opened_booking_tool";
            public const string CheckIn = "check_in";
            public const string CalledAdvisor = "called_advisor";
            public const string CalledNumber = "called_number";
            public const string ResetPassword = "reset_password";
            public const string SentFeedback = "feedback_sent";
            public const string Logout = "logout";
            public const string RequestedAppReview = "request_app_review";
            public const string TripShareCreated = "trip_share_created";
            public const string TripShareUpdated = "trip_share_updated";
            public const string TripShareDeleted = "trip_share_deleted";
            public const string TripShareRespond = "trip_share_respond";
            public const string CalendarSubscriptionCreated = "calendar_subscription_created";
            public const string CalendarSubscriptionDeleted = "calendar_subscription_deleted";
            public const string CalendarSubscriptionSubscribed = "calendar_subscription_subscribed";
            public const string CalendarEventsAdded = "calendar_events_added";
            public const string MembershipNumberCreated = "membership_number_created";
            public const string MembershipNumberDeleted = "membership_number_deleted";
            public const string ViewingAs = "viewing_as";
            public const string AlertPresented = "alert_view";
            public const string OpenedDashFromNotification = "opened_app_from_notification";
            public const string OpenedReviewPage = "opened_review_page";
            public const string TripCancellationRequested = "trip_cancellation_requested";

            /// <summary>
            /// Events for watch pairing and watch app installs. Installed and Uninstalled carry a
            /// "watch_app_" prefix, while Paired and Unpaired use only "watch_".
            /// </summary>
            public static class AppleWatch
            {
                public const string Paired = "watch_paired";
                public const string Unpaired = "watch_unpaired";
                public const string Installed = "watch_app_installed";
                public const string Uninstalled = "watch_app_uninstalled";
            }

            /// <summary>
            /// Events for an active chat session: leaving or restoring the chat page, leaving or
            /// restoring the app, sending a message and ending the session.
            /// RestoredAppDuringActiveSession has the value "restored_chat_active_chat_session", so
            /// it has to be matched by that exact string, not by a string built from its name.
            /// </summary>
            public static class Chat
            {
                public const string LeftChatPageDuringActiveSession = "left_active_chat_session";
                public const string RestoredChatPageDuringActiveSession = "restored_active_chat_session";
                public const string LeftAppDuringActiveSession = "left_app_active_chat_session";
                public const string RestoredAppDuringActiveSession = "restored_chat_active_chat_session";
                public const string SentMessage = "sent_chat_message";
                public const string EndedSession = "ended_chat_session";
            }
        }

        /// <summary>
        /// Keeps the Firebase event and parameter names apart from the app's own Event and
        /// ParameterNames classes. Inside this class the simple name ParameterNames resolves to
        /// Firebase.ParameterNames, so code here that needs the outer set must write
        /// Analytics.ParameterNames.
        /// </summary>
        public static class Firebase
        {

            /// <summary>
            /// Unlike the outer class Event, this class name is plural. The login key is therefore
            /// Analytics.Firebase.Events.Login, and Analytics.Event has no Login member.
            /// </summary>
            public static class Events
            {
                public const string JoinGroup = "join_group";
                public const string Login = "login";
                public const string PresentOffer = "present_offer";
                public const string Search = "search";
                public const string SelectContent = "select_content";
                public const string Share = "share";
                public const string SignUp = "sign_up";
                public const string SpendVirtualCurrency = "spend_virtual_currency";
                public const string TutorialBegin = "tutorial_begin";
                public const string TutorialEnd = "tutorial_end";
            }

            /// <summary>
            /// Parameter keys that go with the Firebase events. Most values are the snake_case form
            /// of their member names. The exceptions are AdNetworkClickId, which is the short key
            /// "aclid", and Cp1, which is "cp1".
            /// </summary>
            public static class ParameterNames
            {
                public const string AchievementId = "achievement_id";
                public const string AdNetworkClickId = "aclid";
                public const string Affiliation = "affiliation";
                public const string Campaign = "campaign";
                public const string Character = "character";
                public const string CheckoutStep = "checkout_step";
                public const string CheckoutOption = "checkout_option";
                public const string Content = "content";
                public const string ContentType = "content_type";
                public const string Coupon = "coupon";
                public const string Cp1 = "cp1";
                public const string CreativeName = "creative_name";
                public const string CreativeSlot = "creative_slot";
                public const string Currency = "currency";
                public const string Destination = "destination";
                public const string EndDate = "end_date";
                public const string FlightNumber = "flight_number";
                public const string GroupId = "group_id";
                public const string Index = "index";
                public const string ItemBrand = "item_brand";
                public const string ItemCategory = "item_category";
                public const string ItemId = "item_id";
                public const string ItemLocationId = "item_location_id";
                public const string ItemName = "item_name";
                public const string ItemList = "item_list";
                public const string ItemVariant = "item_variant";
                public const string Level = "level";
                public const string Location = "location";
                public const string Medium = "medium";
                public const string NumberOfNights = "number_of_nights";
                public const string NumberOfPassengers = "number_of_passengers";
                public const string NumberOfRooms = "number_of_rooms";
                public const string Origin = "origin";
                public const string Price = "price";
                public const string Quantity = "quantity";
                public const string Score = "score";
                public const string SearchTerm = "search_term";
                public const string Shipping = "shipping";
                /// <summary>
                /// Marked obsolete, so any reference compiles with a warning that points to Method.
                /// The two constants hold different keys, "sign_up_method" and "method", so moving
                /// a caller from one to the other changes what is recorded.
                /// </summary>
                [Obsolete("Use Method property instead.")]
                public const string SignUpMethod = "sign_up_method";
                public const string Method = "method";
                public const string Source = "source";
                public const string StartDate = "start_date";
                public const string Tax = "tax";
                public const string Term = "term";
                public const string TransactionId = "transaction_id";
                public const string TravelClass = "travel_class";
                public const string Value = "value";
                public const string VirtualCurrencyName = "virtual_currency_name";
                public const string LevelName = "level_name";
                public const string Success = "success";
            }
        }

        /// <summary>
        /// App-defined parameter keys, kept apart from the Firebase set. Outside the Firebase
        /// class, the simple name ParameterNames within Analytics means this class.
        /// </summary>
        public static class ParameterNames
        {
            public const string SegmentType = "segment_type";
            public const string VendorCode = "vendor_code";
            public const string Url = "url";
            public const string Name = "name";

        }

        /// <summary>
        /// Readable screen names with spaces and capitals, not snake_case. CultureNotesFormat and
        /// LanguagePhrasesFormat are composite format strings with one slot:
        /// string.Format(Screen.CultureNotesFormat, "Japan") gives "Culture Notes Detail: Japan".
        /// Used without formatting, they record the literal "{0}".
        /// </summary>
        public static class Screen
        {
            public const string MyTrip = "My Trip";
            public const string AllTrips = "All Trips";
            public const string Alerts = "Alerts";
            public const string News = "News";
            public const string More = "More";
            public const string ShareMyTrips = "Share My Trips";
            public const string Tools = "Tools";
            public const string PushNotifications = "Push Notifications";
            public const string EmailNotifications = "Email Notifications";
            public const string DashMobileTour = "Dash Mobile Tour";
            public const string Contact = "Contact";
            public const string MembershipNumbers = "Membership Numbers";
            public const string AddMembershipNumber = "Add Membership Number";
            public const string PrivacyPolicy = "Privacy Policy";
            public const string AddToCalendar = "Add to Calendar";
            public const string ShareMyTripsStatic = "Share My Trips (Static)";
            public const string CultureNotes = "Culture Notes";
            public const string CultureNotesFormat = "Culture Notes Detail: {0}";
            public const string LanguagePhrases = "Language Phrases";
            public const string LanguagePhrasesFormat = "Language Phrases Detail: {0}";
            public const string TwitterFeed = "Twitter Feed";
            public const string Invoices = "Invoices";
            public const string TripDetails = "Trip Details";
            public const string FlightDetails = "Flight Details";
            public const string HotelDetails = "Hotel Details";
            public const string CarDetails = "Car Details";
            public const string LimoDetails = "Limo Details";
            public const string TrainDetails = "Train Details";
            public const string AlternateFlights = "Alternate Flights";
            public const string AlternateFlightDetails = "Alternate Flight Details";
            public const string PreviousTrips = "Previous Trips";
            public const string Loading = "Loading";
            public const string Login = "Login";
            public const string Register = "Register";
            public const string ResetPassword = "Reset Password";
            public const string RecordLocator = "Record Locator";
            public const string Map = "Map";
        }

        /// <summary>
        /// Names of user properties. The three Minutes members use shortened keys; for example,
        /// MinutesUntilNextSegmentStart is "min_next_segment_start". Any reader of the data has to
        /// expect these short forms, not the member names.
        /// </summary>
        public static class UserPropertyNames
        {
            public const string RollupCode = "rollup_code";
            public const string TravelArranger = "travel_arranger";
            public const string MinutesElapsedSinceLastSegmentEnd = "min_last_segment_end";
            public const string MinutesElapsedSinceLastSegmentStart = "min_last_segment_start";
            public const string MinutesUntilNextSegmentStart = "min_next_segment_start";
        }

        /// <summary>
        /// Shared parameter values rather than keys. Inside Analytics, the simple name Values
        /// refers to this nested class and not to the enclosing Dash.Util.Values namespace. Code in
        /// Analytics that means the namespace must write it out in full.
        /// </summary>
        public static class Values
        {
            public const string SharedUser = "shared_user";
            public const string ArrangedTraveler = "arranged_traveler";
            public const string CalendarFile = "calendar_file";
            public const string PlainText = "plaintext";
        }
    }
}
