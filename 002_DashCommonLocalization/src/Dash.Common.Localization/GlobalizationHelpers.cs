/*
 * Maps a culture to a temperature scale through its region, and wraps culture and region
 * construction in try-style helpers that report failure instead of throwing. GetTemperatureScale
 * resolves a RegionInfo by LCID first and then by culture name, and checks the region code against
 * a fixed list. Any culture whose region can't be resolved gets Celsius.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Dash.Common.Localization {
	public static class GlobalizationHelpers {
		public static TemperatureScale GetTemperatureScale(this CultureInfo cultureInfo) {
			// A neutral culture has no region, so fall back to the default scale.
			if (cultureInfo.IsNeutralCulture) return TemperatureScale.Celsius;

			RegionInfo regionInfo;
			// The LCID lookup comes first, and the name lookup covers cultures whose LCID a
			// RegionInfo can't be built from. If both fail, the default scale is returned.
			if (TryGetRegionInfo(cultureInfo.LCID, out regionInfo)) {
				return regionInfo.GetTemperatureScale();
			}

			if (TryGetRegionInfo(cultureInfo.Name, out regionInfo)) {
				return regionInfo.GetTemperatureScale();
			}

			return TemperatureScale.Celsius;
		}

		private static readonly string[] _regionsWhichUseFahrenheit = new[] { "US", "BZ", "BS", "KY", "FM", "PW", "MH", "PR", "GU", "VI" };

		private static TemperatureScale GetTemperatureScale(this RegionInfo regionInfo) {
			// Codes compare case-insensitively, so "en-US" yields region "US" and Fahrenheit,
			// while "en-GB" yields "GB" and Celsius.
			if (!_regionsWhichUseFahrenheit.Contains(regionInfo.TwoLetterISORegionName, StringComparer.OrdinalIgnoreCase)) return TemperatureScale.Celsius;
			return TemperatureScale.Fahrenheit;
		}

		public static bool TryGetCultureInfo(string name, out CultureInfo cultureInfo) {
			cultureInfo = null;
			try {
				cultureInfo = CultureInfo.GetCultureInfo(name);
				return true;
			} catch (CultureNotFoundException) {
				return false;
			} catch (ArgumentNullException) {
				return false;
			}
		}

		public static bool TryGetCultureInfo(int culture, out CultureInfo cultureInfo) {
			cultureInfo = null;
			try {
				cultureInfo = CultureInfo.GetCultureInfo(culture);
				return true;
			} catch (CultureNotFoundException) {
				return false;
			} catch (ArgumentOutOfRangeException) {
				return false;
			}
		}

		private static bool TryGetRegionInfo(string name, out RegionInfo regionInfo) {
			regionInfo = null;
			try {
				regionInfo = new RegionInfo(name);
				return true;
			} catch (ArgumentNullException) {
				return false;
			} catch (ArgumentException) {
				return false;
			}
		}

		private static bool TryGetRegionInfo(int culture, out RegionInfo regionInfo) {
			regionInfo = null;
			try {
				regionInfo = new RegionInfo(culture);
				return true;
			} catch (ArgumentException) {
				return false;
			}
		}

		public static CultureInfo SafelyGetCultureInfo(int culture) {
			CultureInfo result;
			// An unknown or out-of-range identifier falls back to the invariant culture rather
			// than returning null.
			if (!TryGetCultureInfo(culture, out result)) return CultureInfo.InvariantCulture;
			return result;
		}
	}
}
