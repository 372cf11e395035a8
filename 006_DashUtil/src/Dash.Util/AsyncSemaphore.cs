using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dash.Util
{
    /// <summary>
    /// Asynchronous semaphore designed to limit access from multiple threads to a critical section.
    /// Instead of providing an foreach loop to perform work immediately after the lock is aquired, <see cref="LockAsync"/> returns a <see cref="Task"/> with a dispose-able <see cref="Releaser"/>.
    /// This dispose-able value can then be used in a using statement, with its dispose being the explicit release of the lock.
    /// </summary>
    public sealed class AsyncSemaphore
    {
        /// <summary>
        /// Defines the default number of concurrent flows allowed when the constructor is called without specifying a limit.
        /// </summary>
        private const int DEFAULT_INITIAL_COUNT = 1;

        /// <summary>
        /// Time that the lock attempt will wait before giving up.
        /// </summary>
        private const double DEFAULT_TIMEOUT_IN_MS = 5000;

        /// <summary>
        /// Internal <see cref="SemaphoreSlim"/> used to provide the lock via <see cref="SemaphoreSlim.WaitAsync(TimeSpan, CancellationToken)"/>.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        /// <summary>
        /// Internal object to dispose of to allow the lock to be released.
        /// </summary>
        private readonly Releaser _releaser;

        /// <summary>
        /// Time that the lock attempt will wait before giving up.
        /// </summary>
        private readonly TimeSpan _timeout;

        /// <summary>
        /// Constructs a completely independent asynchronous semaphore.
        /// <see cref="LockAsync"/> will cause a lock attempt that times out after 5 seconds.
        /// </summary>
        public AsyncSemaphore() : this(TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT_IN_MS), DEFAULT_INITIAL_COUNT)
        { }

        /// <summary>
        /// Constructs an asynchronous semaphore with the specified timeout and initial count.
        /// <see cref="LockAsync"/> will cause a lock attempt that times out after the specified timeout.
        /// </summary>
        /// <param name="timeout">How long to wait before the lock attempt times out.</param>
        /// <param name="initialCount">Number of concurrent flows allowed.</param>
        private AsyncSemaphore(TimeSpan timeout, int initialCount)
        {
            _timeout = timeout;
            // Only the initial count is set, which leaves the maximum unbounded. Each Release adds
            // one even beyond the initial count.
            _semaphore = new SemaphoreSlim(initialCount: initialCount);
            // One Releaser is reused for every acquire that completes at once, which avoids
            // allocating. Because it is a struct, each returned copy still points at this
            // semaphore.
            _releaser = new Releaser(this);
        }

        /// <summary>
        /// Acquires an asynchronous lock that can be used in a using block.
        /// For example, <c>using (await semaphore.LockAsync()) { /* critical section */ }</c> allows the system to know that with the code inside the using block, no other flows can access.
        /// </summary>
        /// <param name="cancellationToken">Provides the ability for the lock to informed by an external source when to throw an exception instead of timing out.</param>
        /// <returns>A struct to use with a using statement that represents the acquired lock spawning a new asynchronous flow.</returns>
        public Task<Releaser> LockAsync(CancellationToken cancellationToken)
        {
            // Completes with false when the timeout passes. A cancelled token cancels the wait
            // instead.
            var waitTask = _semaphore.WaitAsync(_timeout, cancellationToken);

            // Fast path: if the lock was taken synchronously, a completed task is returned with no
            // continuation.
            return !(waitTask.Status == TaskStatus.RanToCompletion && waitTask.Result) ?

                waitTask.ContinueWith((t, state) => t.GetAwaiter().GetResult() ? new Releaser((AsyncSemaphore)state) : default(Releaser), this, CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default) :

               Task.FromResult(_releaser);
        }

        /// <summary>
        /// Dispose-able object allowing a using statement to be provided that, on dispose, it will release the lock.
        /// </summary>
        public struct Releaser : IDisposable
        {
            /// <summary>
            /// Reference to the owner <see cref="AsyncSemaphore"/> to release the lock.
            /// </summary>
            private readonly AsyncSemaphore _semaphoreToRelease;

            /// <summary>
            /// Constructs a dispose-able object allowing a using statement to be provided that, on dispose, it will release the lock.
            /// Constructor is internal to prevent it from being constructed in other assemblies.
            /// </summary>
            internal Releaser(AsyncSemaphore semaphoreToRelease)
            {
                // A null owner is allowed and is what default(Releaser) holds.
                _semaphoreToRelease = semaphoreToRelease;
            }

            /// <summary>
            /// Dispose method allowing the lock to be released.
            /// </summary>
            public void Dispose()
            {
                // Every Dispose call releases once, so disposing the same Releaser twice releases
                // twice. The null checks make a default Releaser a no-op.
                _semaphoreToRelease?._semaphore?.Release();
            }
        }
    }
}
