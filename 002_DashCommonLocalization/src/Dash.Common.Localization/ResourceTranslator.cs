/*
 * Translates user-visible text between two cultures using the LocalizedStrings resources. The text
 * is matched against source-culture values to find its key, and then that key's value is read from
 * the target culture. A swapped translator reuses the same two dictionaries with their roles
 * reversed, so no resources are reloaded.
 */
using System;
using System.Globalization;
using System.Linq;
using Dash.Common.Localization.Resources;

namespace Dash.Common.Localization {
	public sealed class ResourceTranslator {
		private readonly ResourceDictionary _sourceDictionary;
		private readonly ResourceDictionary _targetDictionary;
		private ResourceTranslator _swapped;

		public ResourceTranslator(CultureInfo sourceCulture, CultureInfo targetCulture) {
			_sourceCulture = sourceCulture;
			_targetCulture = targetCulture;
			_sourceDictionary = new ResourceDictionary(typeof(LocalizedStrings), _sourceCulture);
			_targetDictionary = new ResourceDictionary(typeof(LocalizedStrings), _targetCulture);
		}

		private readonly CultureInfo _targetCulture;
		private readonly CultureInfo _sourceCulture;

		private ResourceTranslator(CultureInfo sourceCulture, CultureInfo targetCulture, ResourceDictionary sourceDictionary, ResourceDictionary targetDictionary) {
			_targetCulture = targetCulture;
			_sourceCulture = sourceCulture;
			_sourceDictionary = sourceDictionary;
			_targetDictionary = targetDictionary;
		}

		private string GetValue(string key) {
			string value = null;
			// The target value wins, and the source value is the fallback when the target set
			// lacks the key.
			if (_targetDictionary.ContainsKey(key)) {
				value = _targetDictionary[key];
			} else if (_sourceDictionary.ContainsKey(key)) {
				value = _sourceDictionary[key];
			}
			return value;
		}

		public string Translate(string text) {
			string translated = text;
			// Reverse lookup by value, case-insensitive, taking the first match. When nothing
			// matches, the default pair has a null key and the text is returned unchanged.
			string key = _sourceDictionary.FirstOrDefault(v => string.Equals(v.Value, text, StringComparison.OrdinalIgnoreCase)).Key;
			if (!string.IsNullOrEmpty(key)) {
				translated = GetValue(key);
			}
			return translated;
		}

		public ResourceTranslator GetSwappedCultureTranslator() {
			// Built once on the first call and cached after that.
			return _swapped ?? (_swapped = new ResourceTranslator(_targetCulture, _sourceCulture, _targetDictionary, _sourceDictionary));
		}

		public override int GetHashCode() {
			return _sourceCulture.GetHashCode()*17 + _targetCulture.GetHashCode();
		}
	}
}
