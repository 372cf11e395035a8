/*
 * Checks that AsyncSemaphore lets one holder in at a time, that a waiting LockAsync can be
 * cancelled, and that a wait gives up after about five seconds. A lock is released by disposing
 * the object that LockAsync returns.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Dash.Util;
using Xunit;

namespace Dash.Tests.Util
{
    public class AsyncSemaphoreTests
    {
        [Fact]
        public async Task ASecondTakerWaitsUntilTheFirstReleases()
        {
            var semaphore = new AsyncSemaphore();
            var first = await semaphore.LockAsync(CancellationToken.None);

            var second = semaphore.LockAsync(CancellationToken.None);
            // The pause gives the second taker time to get through if the lock were not exclusive.
            await Task.Delay(300);
            Assert.False(second.IsCompleted);

            // Disposing the first holder's lock is what lets the second taker complete; WaitAsync
            // caps the wait at two seconds.
            first.Dispose();
            (await second.WaitAsync(TimeSpan.FromSeconds(2))).Dispose();

            // With both locks released, the next LockAsync completes at once.
            Assert.True(semaphore.LockAsync(CancellationToken.None).IsCompleted);
        }

        [Fact]
        public async Task AWaitingTakerCanBeCancelled()
        {
            var semaphore = new AsyncSemaphore();
            // This lock is never released, so any later taker has to wait.
            await semaphore.LockAsync(CancellationToken.None);
            using var cancellation = new CancellationTokenSource();

            var second = semaphore.LockAsync(cancellation.Token);
            cancellation.Cancel();

            // ThrowsAny also accepts derived exceptions such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => second.WaitAsync(TimeSpan.FromSeconds(2)));
        }

        [Fact]
        public async Task AWaitingTakerStopsWaitingAfterTheFiveSecondTimeout()
        {
            var semaphore = new AsyncSemaphore();
            await semaphore.LockAsync(CancellationToken.None);
            var clock = Stopwatch.StartNew();

            // The lock is still held, yet this call completes without throwing, so it stops
            // waiting on its own and does not hit the 15-second cap.
            await semaphore.LockAsync(CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(15));

            // The lower bound of 4.5 seconds allows for timer slack around the five-second
            // timeout.
            Assert.InRange(clock.Elapsed.TotalSeconds, 4.5, 15);
        }
    }
}
