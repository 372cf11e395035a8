/*
 * Records a trip-sharing relationship for a User, read from JSON and stored as a child row. Status
 * holds a relation code, and the computed properties, all kept out of JSON, turn that code and the
 * name fields into display text. HasData depends only on SharedId, and IsEditable needs both an
 * editable status and HasData.
 */
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using System;
using Dash.Util;

namespace Dash.Data.Models.Dto
{
    public class SharedTrip : BaseDto, ITripShare
    {
        [ForeignKey(typeof(User))]
        public int UserDataId { get; set; }

        [JsonProperty("sharedId")]
        public string SharedId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("tripName")]
        public string TripName { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("shareAlerts")]
        public bool ShareAlerts { get; set; }

        /// <summary>
        /// Maps each known status code to its localized label with exact, case-sensitive
        /// comparison; any other value, null included, yields the NA string.
        /// </summary>
        [JsonIgnore]
        public string ShareStatus
        {
            get
            {
                if (Status == "RejectedViewingMySharedTrips")
                {
                    return LocalizedStrings.TripShareStatus_DeclinedMyInvitation;
                }
                if (Status == "PendingViewingMySharedTrips")
                {
                    return LocalizedStrings.TripShareStatus_PendingResponse;
                }
                if (Status == "SharedTripsWithMe")
                {
                    return LocalizedStrings.TripShareStatus_SharingTripsWithMe;
                }
                if (Status == "ViewingMySharedTrips")
                {
                    return LocalizedStrings.TripShareStatus_ViewingMyTrips;
                }
                if (Status == "RequestingSharedTripsWithMe")
                {
                    return LocalizedStrings.TripShareStatus_RequestingToShare;
                }
                else
                {
                    return LocalizedStrings.NA;
                }
            }
        }

        /// <summary>
        /// Falls back from full name to first name to email. With FirstName set and LastName empty
        /// it returns FirstName alone; with FirstName empty it returns Email even when LastName is
        /// set.
        /// </summary>
        [JsonIgnore]
        public string UserName
        {
            get
            {
                if (String.IsNullOrEmpty(FirstName) == true)
                {
                    return Email;
                }
                else if (String.IsNullOrEmpty(LastName) == true)
                {
                    return FirstName;
                }
                else
                {
                    return FirstName + " " + LastName;
                }
            }
        }

        /// <summary>
        /// An empty or null TripName is shown as the fixed, unlocalized label "All Trips".
        /// </summary>
        [JsonIgnore]
        public string TripNameShared
        {
            get
            {
                if (String.IsNullOrEmpty(TripName) == true)
                {
                    return "All Trips";
                }
                else
                {
                    return TripName;
                }
            }
        }

        /// <summary>
        /// Only three statuses give the NoShares text. Every other status gives an empty string,
        /// including "RejectedViewingMySharedTrips" and "RequestingSharedTripsWithMe", which do
        /// have labels in ShareStatus.
        /// </summary>
        [JsonIgnore]
        public string NoInformation
        {
            get
            {
				if (Status == "ViewingMySharedTrips")
				{
					return LocalizedStrings.NoShares;
				}
				else if (Status == "SharedTripsWithMe")
                {
					return LocalizedStrings.NoShares;
                }
				else if (Status == "PendingViewingMySharedTrips")
				{
					return LocalizedStrings.NoShares;
				}
                else
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// An entry counts as having data only when SharedId is non-empty; no other field is
        /// examined.
        /// </summary>
        [JsonIgnore]
        public bool HasData
        {
            get
            {
                if (String.IsNullOrEmpty(SharedId) == true)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        [JsonIgnore]
        public bool DisplayNoData
        {
            get
            {
                return !HasData;
            }
        }

        // Defines the statii that are editable. Other is read-only.
        private static readonly string[] _editableStatuses = { "PendingViewingMySharedTrips", "ViewingMySharedTrips", "SharedTripsWithMe" };

        /// <summary>
        /// Needs both a listed status and data. Contains uses default string equality, so a null
        /// Status is simply not found and the entry is read-only.
        /// </summary>
        [JsonIgnore]
        public bool IsEditable
        {
            get
            {
                return _editableStatuses.Contains(Status) && HasData;
            }
        }
    }
}
