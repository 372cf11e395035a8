/*
 * Describes a selectable UI language by LCID and display name. SystemDefault uses LCID 0 and
 * builds a new instance on each access.
 */
using System.Globalization;
using Dash.Common.Localization.Resources;

namespace Dash.Common.Localization {
	public sealed class SupportedLocalization {
		public string DisplayName { get; }
		public int LCID { get; }

		public SupportedLocalization(int lcid, string displayName) {
			LCID = lcid;
			DisplayName = displayName;
		}

		public SupportedLocalization(CultureInfo cultureInfo) : this(cultureInfo.LCID, GetDisplayName(cultureInfo)) { }

		private static string GetDisplayName(CultureInfo cultureInfo) {
			// Both Chinese scripts get fixed display names, and every other culture shows its
			// NativeName.
			switch (cultureInfo.ThreeLetterWindowsLanguageName) {
				case "CHS":
					return "简体中文";
				case "CHT":
					return "繁體中文";
				default:
					return cultureInfo.NativeName;
			}
		}

		public static SupportedLocalization SystemDefault => new SupportedLocalization(0, LocalizedStrings.SystemDefault);
	}
}
