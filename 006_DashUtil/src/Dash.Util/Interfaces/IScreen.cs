/*
 * Exposes the device's display size, density and status-bar details, plus status-bar styling, so
 * shared code can size and theme views without platform calls.
 */
namespace Dash.Util.Interfaces
{
    public interface IScreen
    {
        string Scale { get; }
        double StatusBarHeight { get; }
        double Height { get; }
        double Width { get; }
        bool HasNavigationBar { get; }
        double Density { get; }

        void SetLightStatusBarStyle();
        void SetDarkStatusBarStyle();
    }
}
