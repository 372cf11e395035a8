// ReSharper disable once CheckNamespace
using System.Threading.Tasks;

namespace Dash.Forms.DependencyServices
{
	/// <summary>
	/// Opens app URLs, web URLs or an app store page; only LaunchApp is synchronous.
	/// </summary>
	public interface ILauncher
	{
		bool LaunchApp(string appUrl);
		Task<bool> OpenUrlAsync(string url);
		Task<bool> OpenAppStorePageAsync(string appId);
	}
}
