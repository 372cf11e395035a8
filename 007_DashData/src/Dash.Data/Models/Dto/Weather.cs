/*
 * Holds one day's forecast, read from JSON and stored through SQLite. The computed properties are
 * marked Ignore and JsonIgnore, so neither the table nor the JSON carries them. WeatherIcon turns
 * the API's icon name into an app image name, treating night names like day names.
 * GetFormattedTemperatures turns the stored Fahrenheit values into display text in the unit the
 * culture uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dash.Common.Localization;
using Dash.Common.Localization.Resources;
using Dash.Util.Helpers;
using Dash.Util.Values;
using Newtonsoft.Json;
using SQLite;

namespace Dash.Data.Models.Dto
{
    /// <summary>
    /// One day's forecast for the end of a segment, as the weather endpoint returns it
    /// (<c>{"date":"2024-05-01T00:00+00:00","icon":"partlycloudy","high":75,"low":58}</c>, degrees Fahrenheit).
    /// </summary>
    public class Weather : BaseDto
    {
        /// <summary>
        /// Keys ignore case, so "Sunny" and "SUNNY" both match. Several API names share one image:
        /// "clear" shows as sunny, "chancesleet" as sleet and "mostlycloudy" as cloudy.
        /// </summary>
        private static readonly Dictionary<string, string> _icons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "sunny", Images.Weather.Sunny },
            { "clear", Images.Weather.Sunny },
            { "mostlysunny", Images.Weather.MostlySunny },
            { "partlysunny", Images.Weather.PartlyCloudy },
            { "partlycloudy", Images.Weather.PartlyCloudy },
            { "mostlycloudy", Images.Weather.Cloudy },
            { "cloudy", Images.Weather.Cloudy },
            { "tstorms", Images.Weather.Thunderstorm },
            { "thunderstorm", Images.Weather.Thunderstorm },
            { "chancetstorms", Images.Weather.ChanceOfStorm },
            { "chanceofstorm", Images.Weather.ChanceOfStorm },
            { "rain", Images.Weather.Rain },
            { "chancerain", Images.Weather.ChanceOfRain },
            { "chanceofrain", Images.Weather.ChanceOfRain },
            { "snow", Images.Weather.Snow },
            { "flurries", Images.Weather.Snow },
            { "chancesnow", Images.Weather.ChanceOfSnow },
            { "chanceflurries", Images.Weather.ChanceOfSnow },
            { "chanceofsnow", Images.Weather.ChanceOfSnow },
            { "sleet", Images.Weather.Sleet },
            { "chancesleet", Images.Weather.Sleet },
            { "fog", Images.Weather.Fog },
            { "hazy", Images.Weather.Haze },
            { "haze", Images.Weather.Haze },
        };

        /// <summary>The place the forecast is cached for (DataLayer sets "{cityCode}:{isTrain}").</summary>
        [JsonIgnore]
        public string Location { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("high")]
        public double? High { get; set; }

        [JsonProperty("low")]
        public double? Low { get; set; }

        /// <summary>
        /// WeatherDate is recomputed from the Date string on every read.
        /// </summary>
        [Ignore, JsonIgnore]
        public DateTime WeatherDate => Date.DateTimeWithoutTimeZone();

        [Ignore, JsonIgnore]
        public string WeatherIcon
        {
            get
            {
                // A null icon becomes an empty string, which matches no key, so WeatherIcon then
                // returns an empty string.
                var icon = Icon?.Trim() ?? string.Empty;
                // Night icons use the day image: "nt_partlycloudy" becomes "partlycloudy". The
                // prefix check ignores case.
                if (icon.StartsWith("nt_", StringComparison.OrdinalIgnoreCase))
                {
                    icon = icon.Substring(3);
                }

                // An unknown name gives an empty string, not null.
                return _icons.TryGetValue(icon, out var image) ? image : string.Empty;
            }
        }

        /// <summary>"75°F / 58°F", or in Celsius where the culture's region uses Celsius.</summary>
        public string GetFormattedTemperatures(CultureInfo culture)
        {
            // A null culture falls back to the current culture.
            culture = culture ?? CultureInfo.CurrentCulture;
            bool celsius = culture.GetTemperatureScale() == TemperatureScale.Celsius;
            string unit = celsius ? LocalizedStrings.DegreesCelsius : LocalizedStrings.DegreesFahrenheit;

            string Format(double? fahrenheit)
            {
                if (fahrenheit == null)
                {
                    return null;
                }

                // Stored values are Fahrenheit. For Celsius, 75 gives (75−32)×5/9 = 23.9, shown as
                // 24, and 58 gives 14.4, shown as 14.
                var degrees = celsius ? (fahrenheit.Value - 32d) * 5d / 9d : fahrenheit.Value;
                // AwayFromZero sends 0.5 to 1 and −0.5 to −1 instead of to the even number, and
                // the "0" format drops the decimals.
                return Math.Round(degrees, MidpointRounding.AwayFromZero).ToString("0", culture) + unit;
            }

            var temperatures = new List<string> { Format(High), Format(Low) };
            // A missing high or low is dropped, so one value shows without the slash, and with
            // neither the result is an empty string.
            temperatures.RemoveAll(string.IsNullOrEmpty);
            return string.Join(" / ", temperatures);
        }
    }
}
