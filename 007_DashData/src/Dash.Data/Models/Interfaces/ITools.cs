/*
 * A launchable item with an icon; Tools holds further ITools, so tools can nest.
 */
namespace Dash.Data.Models.Interfaces
{
    public interface ITools : ILaunchable
    {
        string Icon { get; }
        ITools[] Tools { get; }
    }
}
