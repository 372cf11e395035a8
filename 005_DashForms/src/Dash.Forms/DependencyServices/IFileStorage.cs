namespace Dash.Forms.DependencyServices
{
	/// <summary>
	/// Platform file reader returning the whole file content as a string.
	/// </summary>
	public interface IFileStorage
	{
		/// <summary>
		/// Reads the file from provided relative file path.
		/// </summary>
		/// <param name="filename">File with path relative to Build Action source</param>
		string ReadAsString(string filename);
	}
}
