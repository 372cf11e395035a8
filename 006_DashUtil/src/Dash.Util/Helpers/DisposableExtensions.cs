using System;

namespace Dash.Util.Helpers
{
    /// <summary>
    /// Extensions for dealing with <see cref="IDisposable"/> values.
    /// </summary>
    public static class DisposableExtensions
    {
        /// <summary>
        /// Disposes of the disposable argument, catching and ignoring any ObjectDisposedException.
        /// </summary>
        /// <returns>
        /// Returns true if the disposable argument was disposed otherwise false.
        /// </returns>
        public static bool TryDispose(this IDisposable disposable)
        {
            try
            {
                // A null disposable counts as disposed and returns true.
                disposable?.Dispose();
                return true;
            }
            catch (ObjectDisposedException e)
            {
                Console.WriteLine(e.Message);
            }

            return false;
        }
    }
}
