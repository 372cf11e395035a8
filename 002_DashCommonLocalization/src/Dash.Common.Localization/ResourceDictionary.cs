/*
 * Loads every string resource of a resource type for one culture into a dictionary at
 * construction, and serves read-only lookups from that copy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Dash.Common.Localization {
	public class ResourceDictionary : IReadOnlyDictionary<string, string> {
		private readonly ResourceManager _resourceManager;
		private readonly CultureInfo _cultureInfo;
		private readonly IDictionary<string, string> _resources = new Dictionary<string, string>();

		public ResourceDictionary(System.Type resourceType, CultureInfo cultureInfo) {
			_resourceManager = new ResourceManager(resourceType);
			_cultureInfo = cultureInfo;
			PopulateDictionary();
		}

		/// <summary>
		/// Throws KeyNotFoundException for an absent key, as Dictionary does, so callers that may
		/// miss should use TryGetValue.
		/// </summary>
		public string this[string key] => _resources[key];

		public IEnumerable<string> Keys => _resources.Keys;

		public IEnumerable<string> Values => _resources.Values;

		public int Count => _resources.Count;

		public bool ContainsKey(string key) => _resources.ContainsKey(key);

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _resources.GetEnumerator();

		public bool TryGetValue(string key, out string value) => _resources.TryGetValue(key, out value);


		IEnumerator IEnumerable.GetEnumerator() => _resources.GetEnumerator();

		private void PopulateDictionary() {
			_resources.Clear();
			// With tryParents set, if the requested culture has no resources of its own, the set
			// for the nearest parent culture is returned instead.
			var resourceSet = _resourceManager.GetResourceSet(_cultureInfo, createIfNotExists: true, tryParents: true);

			foreach (DictionaryEntry resource in resourceSet) {
				var key = resource.Key.ToString();
				// Values are stored as text via ToString, so a non-string resource becomes its
				// string form.
				var value = resource.Value.ToString();
				_resources.Add(key, value);
			}
		}
	}
}
