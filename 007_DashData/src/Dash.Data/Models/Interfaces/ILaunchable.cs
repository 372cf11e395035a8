/*
 * Six read-only strings describing something that can be launched; ITools extends it with an icon
 * and nested tools.
 */
namespace Dash.Data.Models.Interfaces
{
    public interface ILaunchable
    {
        string Name { get; }
        string LocalizedTitle { get; }
        string Url { get; }
        string AppUrl { get; }
        string AppId { get; }
        string Javascript { get; }
    }
}
