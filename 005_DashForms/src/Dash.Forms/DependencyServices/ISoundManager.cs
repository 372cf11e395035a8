/*
 * Plays or stops the audio file named by FilePath, asynchronously.
 */
namespace Dash.Forms.DependencyServices
{
	using System.Threading.Tasks;

	public interface ISoundManager
	{
		Task Play();

		Task Stop();

		string FilePath { get; set; }
	}
}
