using System;
using Newtonsoft.Json;

namespace Dash.Util.Configuration
{
    /// <summary>
    ///     Provides a singleton instance of the <see cref="IPlatformSettings"/> interface.
    /// </summary>
    /// <example>
    ///  <list type="bullet">
    ///    <item>
    ///      <description>PlatformSettings.<see cref="Init"/> should be called as early(ish) as possible.</description>
    ///    </item>
    ///    <item>
    ///      <description>All calls to [The singleton class].Instance should wait until the PlatformSettings.Instance has been initialized.</description>
    ///    </item>
    ///  </list>
    /// </example>
    public sealed class PlatformSettings : IPlatformSettings
    {
        /// <summary>
        /// A sentinel instance. Init compares against it by reference to tell whether a real
        /// instance has been set.
        /// </summary>
        static readonly IPlatformSettings _default = new PlatformSettings(new ApiKeys("", ""));

        public static IPlatformSettings Instance { get; private set; } = _default;

        public IApiKeys ApiKeys { get; }

        [JsonConstructor]
        public PlatformSettings(ApiKeys apiKeys)
        {
            ApiKeys = apiKeys;
        }

        public static void Init(Func<IPlatformSettings> factoryMethod)
        {
            // Only the first Init with a non-null factory takes effect. If that factory returns
            // null, Instance becomes null and later Init calls still do nothing.
            if (factoryMethod == null || Instance != _default)
                return;
            Instance = factoryMethod();
        }
    }

    public sealed class ApiKeys : IApiKeys
    {
        public string Raygun { get; }
        public string Google { get; }

        [JsonConstructor]
        public ApiKeys(string raygun, string google)
        {
            Raygun = raygun;
            Google = google;
        }
    }
}
