// Stand-in for the phone: tells when the app has settled after an input, the way a person waits until the screen
// stops changing: the main thread idle, no HTTP request under way, no thread-pool work going on, and no short timer
// (a Task.Delay) still pending, for a little while.
using System;
using System.Diagnostics;
using System.Threading;

namespace AndroidHost
{
    internal sealed class Quiet : IDisposable
    {
        static readonly TimeSpan Step = TimeSpan.FromMilliseconds(20);
        static readonly TimeSpan QuietFor = TimeSpan.FromMilliseconds(300);

        // A timer still pending after this long is a periodic or long one (sync loops, keep-alives), not a pause.
        static readonly TimeSpan LongTimer = TimeSpan.FromSeconds(3);

        readonly MainLooper looper;
        readonly ActivityListener http;
        int requests;
        long timersAtRest;

        public Quiet(MainLooper looper)
        {
            this.looper = looper;
            timersAtRest = Timer.ActiveCount;
            http = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.PropagationData,
                ActivityStarted = activity => Interlocked.Increment(ref requests),
                ActivityStopped = activity => Interlocked.Decrement(ref requests),
            };
            ActivitySource.AddActivityListener(http);
        }

        public int RequestsUnderWay => Math.Max(0, Volatile.Read(ref requests));

        // Waits until the app is quiet; false when it is still busy at the end of the time given.
        public bool Wait(TimeSpan most)
        {
            var clock = Stopwatch.StartNew();
            var quietSince = TimeSpan.Zero;
            var steps = looper.Steps;
            var done = ThreadPool.CompletedWorkItemCount;
            var timers = Timer.ActiveCount;
            var timersSince = TimeSpan.Zero;
            while (clock.Elapsed < most)
            {
                Thread.Sleep(Step);
                var now = clock.Elapsed;
                var nowSteps = looper.Steps;
                var nowDone = ThreadPool.CompletedWorkItemCount;
                var nowTimers = Timer.ActiveCount;
                if (nowTimers != timers)
                {
                    timers = nowTimers;
                    timersSince = now;
                }
                if (nowSteps != steps || nowDone != done || looper.Busy || RequestsUnderWay > 0 || ThreadPool.PendingWorkItemCount > 0)
                {
                    steps = nowSteps;
                    done = nowDone;
                    quietSince = now;
                    continue;
                }
                if (now - quietSince < QuietFor)
                    continue;
                if (timers <= timersAtRest)
                {
                    timersAtRest = timers;
                    return true;
                }
                if (now - timersSince >= LongTimer)
                {
                    timersAtRest = timers;
                    return true;
                }
            }
            return false;
        }

        public void Dispose() => http.Dispose();
    }
}
