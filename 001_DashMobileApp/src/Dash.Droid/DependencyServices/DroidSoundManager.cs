using System.Threading.Tasks;
using Android.Media;
using Dash.Droid.DependencyServices;
using Dash.Forms.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(DroidSoundManager))]

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// Plays a downloaded phrase recording through the phone's media player.
    /// </summary>
    public class DroidSoundManager : ISoundManager
    {
        private MediaPlayer _player;

        public string FilePath { get; set; }

        /// <summary>
        /// Plays the file at <see cref="FilePath"/> from its start.
        /// </summary>
        public Task Play()
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                return Task.CompletedTask;
            }

            var player = new MediaPlayer();
            player.SetDataSource(FilePath);
            // Prepare blocks until the file is ready. The returned task completes at once and does
            // not wait for playback to end.
            player.Prepare();
            player.Start();
            _player = player;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops what is playing and frees the player.
        /// </summary>
        public Task Stop()
        {
            // The field is cleared first, so a second Stop finds nothing to release.
            var player = _player;
            _player = null;

            if (player != null)
            {
                if (player.IsPlaying)
                {
                    player.Stop();
                }

                // After Release the player cannot be used again.
                player.Release();
            }

            return Task.CompletedTask;
        }
    }
}
