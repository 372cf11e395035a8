using System.Threading.Tasks;
// ReSharper disable once CheckNamespace
namespace Dash.Forms.DependencyServices
{
	/// <summary>
	/// Platform push-notification token registration and an alerts-enabled check.
	/// </summary>
	public interface IPushNotifications
	{
		Task ExtractTokenAndRegister();
		bool GetAlertsEnabled();
	}
}
