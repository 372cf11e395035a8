/*
 * Normalizes a platform culture string to the hyphen form .NET expects, and splits off the
 * language part before the last hyphen.
 */
using System;

namespace Dash.Common.Localization {
	public sealed class PlatformCulture {
		private readonly string _platformString;

		public string LanguageCode { get; }

		public PlatformCulture(string platformCultureString) {
			if (string.IsNullOrEmpty(platformCultureString)) {
				throw new ArgumentException("Expected culture identifier", nameof(platformCultureString));
			}

			_platformString = platformCultureString.Replace("_", "-"); // .NET expects dash, not underscore
			int hyphen = _platformString.LastIndexOf("-", StringComparison.Ordinal);

			// For "zh_Hans_CN" the language code is "zh-Hans". With no hyphen, or one only at the
			// start, the whole string is used.
			if (hyphen > 0) {
				LanguageCode = _platformString.Substring(0, hyphen);
			} else {
				LanguageCode = _platformString;
			}
		}

		public override string ToString() {
			return _platformString;
		}
	}
}
