/*
 * Declares Dash.Files as a namespace containing an empty public class DashFiles.
 */
namespace Dash.Files
{
    public class DashFiles
    {
    }
}
