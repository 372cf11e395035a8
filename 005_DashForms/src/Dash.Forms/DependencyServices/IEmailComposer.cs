// ReSharper disable once CheckNamespace
using Dash.Data.Models;

namespace Dash.Forms.DependencyServices
{
	/// <summary>
	/// Platform hook that composes the given Email for the user.
	/// </summary>
	public interface IEmailComposer
	{
		void ComposeEmail(Email email);
	}
}
