/*
 * Holds the current culture through an optional ICultureInfoProvider and translates text between
 * cultures with cached ResourceTranslator objects. Until SetLocale attaches a provider,
 * CachedCulture and GetPhoneCulture fall back to DefaultCulture, and SetCulture and
 * RefreshCachedCulture do nothing. Translate resolves a translator for the source and target pair;
 * when only the reverse pair is cached, it derives a swapped translator from that one.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using Dash.Common.Localization;
using Dash.Common.Localization.Resources;

namespace Dash.Util.Helpers
{
    public class Localizer 
    {
        public const int DefaultCultureInfoLcid = 1033;

        public static readonly CultureInfo DefaultCulture = GlobalizationHelpers.SafelyGetCultureInfo(DefaultCultureInfoLcid);

        public CultureInfo CachedCulture => _cultureInfoProvider?.CachedCulture ?? DefaultCulture;

        static Localizer _instance;

        /// <summary>
        /// Created on first access and shared afterwards.
        /// </summary>
        public static Localizer Instance => _instance ?? (_instance = new Localizer());

        /// <summary>
        /// Keyed by a combined hash of the source and target cultures; see
        /// GetOrAddResourceTranslator.
        /// </summary>
        readonly ConcurrentDictionary<int, ResourceTranslator> _translators = new ConcurrentDictionary<int, ResourceTranslator>();

        ICultureInfoProvider _cultureInfoProvider;
        IList<CultureInfo> _supportedLocalizations;

        Localizer()
        {
        }

        public void RefreshCachedCulture()
        {
            _cultureInfoProvider?.RefreshCachedCulture();
        }

        public void SetCulture(CultureInfo cultureInfo)
        {
            _cultureInfoProvider?.SetCulture(cultureInfo);
        }

        public void SetLocale(ICultureInfoProvider cultureInfoProvider)
        {
            _cultureInfoProvider = cultureInfoProvider;
        }

        /// <summary>
        /// Retrieve all supported cultures by finding all cultures that our resource files can provide translations for.
        /// </summary>
        public IEnumerable<CultureInfo> GetSupportedCultures()
        {
            // Recomputed whenever the list is null or empty, otherwise reused.
            if (_supportedLocalizations == null || _supportedLocalizations.Count == 0)
            { 
                var resourceManager = new ResourceManager(typeof(LocalizedStrings));
                var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);

                // Keeps non-invariant cultures that have their own LocalizedStrings resource set;
                // tryParents is false, so a parent culture's resources do not count.
                _supportedLocalizations = cultures
                    .Where(culture => !Equals(culture.LCID, CultureInfo.InvariantCulture.LCID) && resourceManager.GetResourceSet(culture, true, false) != null)
                    .ToList();

                // Ensures the default culture is listed even without its own resource set.
                if (_supportedLocalizations.All(culture => culture.LCID != DefaultCultureInfoLcid))
                {
                    _supportedLocalizations.Add(DefaultCulture);
                }
            }

            // Sorted by native name on each call.
            return _supportedLocalizations.OrderBy(culture => culture.NativeName);
        }

        public string Translate(string text)
        {
            return Translate(text, CachedCulture);
        }

        string Translate(string text, CultureInfo targetCulture)
        {
            return Translate(text, targetCulture, DefaultCulture);
        }

        public string Translate(string text, CultureInfo targetCulture, CultureInfo sourceCulture)
        {
            // With no translator the input text is returned unchanged.
            var translatedText = text;
            var translator = GetOrAddResourceTranslator(targetCulture, sourceCulture);

            if (translator != null)
            {
                translatedText = translator.Translate(text);
            }

            return translatedText;
        }

        ResourceTranslator GetOrAddResourceTranslator(CultureInfo targetCulture, CultureInfo sourceCulture)
        {
            // The key is source × 17 + target; the reverse key swaps the roles so that a
            // translator cached for the opposite direction can be found.
            var key = sourceCulture.GetHashCode() * 17 + targetCulture.GetHashCode();
            var revKey = targetCulture.GetHashCode() * 17 + sourceCulture.GetHashCode();
            var translator = default(ResourceTranslator);

            if (!_translators.TryGetValue(key, out translator))
            {
                if (_translators.TryGetValue(revKey, out ResourceTranslator revTranslator))
                {
                    translator = revTranslator.GetSwappedCultureTranslator();
                }
                else
                {
                    translator = new ResourceTranslator(sourceCulture, targetCulture);
                    // TryAdd leaves an existing entry in place; this call still returns the
                    // translator it just built.
                    _translators.TryAdd(key, translator);
                }
            }

            return translator;
        }

        public CultureInfo GetPhoneCulture()
        {
            return _cultureInfoProvider?.GetPhoneCulture() ?? DefaultCulture;
        }
    }
}
