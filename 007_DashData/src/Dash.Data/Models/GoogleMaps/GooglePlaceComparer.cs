/*
 * Equality comparer that treats two places as the same when their place_id strings match exactly.
 */
using System.Collections.Generic;

namespace Dash.Data.Models.GoogleMaps
{
    public class GooglePlaceComparer : IEqualityComparer<GooglePlace>
	{
		public bool Equals(GooglePlace x, GooglePlace y)
		{
			// Two nulls are equal; a null against a place is not.
			if (x == null && y == null)
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}
			return x.place_id == y.place_id;
		}

		public int GetHashCode(GooglePlace obj)
		{
			return base.GetHashCode();
		}
	}
}
