/*
 * Read-only API key strings for two services, supplied per platform.
 */
namespace Dash.Util.Configuration
{
    public interface IApiKeys
    {
        string Raygun { get; }
        string Google { get; }
    }
}
