/*
 * Lists two temperature scales; Celsius, declared first, is the enum's default value zero.
 */
namespace Dash.Common.Localization
{
    public enum TemperatureScale
    {
        Celsius,
        Fahrenheit,
    }
}
