/*
 * Checks that TryDispose returns false when Dispose throws and true for a null reference.
 */
using System;
using Dash.Util.Helpers;
using Xunit;

namespace Dash.Tests.Util
{
    public class DisposableExtensionsTests
    {
        /// <summary>
        /// Its Dispose always throws ObjectDisposedException, which acts like a second disposal.
        /// </summary>
        private sealed class AlreadyDisposed : IDisposable
        {
            public void Dispose() => throw new ObjectDisposedException(nameof(AlreadyDisposed));
        }

        [Fact]
        public void DisposingTwiceIsToleratedAndReported()
        {
            Assert.False(new AlreadyDisposed().TryDispose());
            Assert.True(((IDisposable)null).TryDispose());
        }
    }
}
