// ReSharper disable once CheckNamespace

using System.Threading.Tasks;

namespace Dash.Forms.DependencyServices
{
	/// <summary>
	/// Both calls take a file name and a path and return an awaited bool.
	/// </summary>
	public interface IDocumentLauncher
	{
		Task<bool> OpenDocumentAsync(string fileName, string filePath);

		Task<bool> PreviewDocumentAsync(string fileName, string filePath);
	}
}
