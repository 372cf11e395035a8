/*
 * Compares PhoneNumber instances by value for hashed collections and LINQ set operations. Equals
 * checks every number, title and schedule field plus International and Timezone. Two nulls are
 * equal; a null and a non-null are not.
 */
using System;
using System.Collections.Generic;

namespace Dash.Data.Models.Dto
{
    public class PhoneNumberComparer : IEqualityComparer<PhoneNumber>
    {
        public bool Equals(PhoneNumber x, PhoneNumber y)
        {
			if (ReferenceEquals(x, null) && ReferenceEquals(y, null))
				return true;

			if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
				return false;

			if (ReferenceEquals(x, y))
				return true;
			
			return x.Number == y.Number
				&& x.Day == y.Day
				&& x.Month == y.Month
				&& x.DayOfWeek == y.DayOfWeek
				&& x.StartTime == y.StartTime
				&& x.EndTime == y.EndTime
				&& x.Title == y.Title
				&& x.International == y.International
				&& x.Timezone == y.Timezone;
        }

        /// <summary>
        /// Folds the fields into the hash with seed 13 and multiplier 7, using 0 for null strings.
        /// Timezone is left out, but objects that Equals calls equal still get equal hashes,
        /// because Equals also requires the same Timezone.
        /// </summary>
        public int GetHashCode(PhoneNumber obj)
        {
			var hashCode = 13;
			unchecked { // overflow is fine, just wrap
				hashCode = hashCode * 7 + (obj.Number?.GetHashCode() ?? 0);
				hashCode = hashCode * 7 + (obj.Day?.GetHashCode() ?? 0);
				hashCode = hashCode * 7 + (obj.Month?.GetHashCode() ?? 0);
                hashCode = hashCode * 7 + (obj.DayOfWeek?.GetHashCode() ?? 0);
                hashCode = hashCode * 7 + (obj.StartTime?.GetHashCode() ?? 0);
                hashCode = hashCode * 7 + (obj.EndTime?.GetHashCode() ?? 0);
                hashCode = hashCode * 7 + (obj.Title?.GetHashCode() ?? 0);
                hashCode = hashCode * 7 + obj.International.GetHashCode();
			}
			return hashCode;
        }
    }
}
