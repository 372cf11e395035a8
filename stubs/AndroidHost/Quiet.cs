// Stand-in for the phone: tells when the app has settled after an input, the way a person waits until the screen
// stops changing: the main thread idle, none of the app's work running on other threads, none of its HTTP requests
// under way, and no short timer (a Task.Delay) pending, for a little while. The app's work is told apart from the
// rest of the process by a mark in its execution context, which flows into every task, timer and await it starts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AndroidHost
{
    internal sealed class Quiet : IDisposable
    {
        static readonly TimeSpan Step = TimeSpan.FromMilliseconds(20);
        static readonly TimeSpan QuietFor = TimeSpan.FromMilliseconds(250);

        // A timer still pending after this long is a periodic or long one (sync loops, keep-alives), not a pause.
        static readonly TimeSpan LongTimer = TimeSpan.FromSeconds(3);

        static readonly AsyncLocal<Quiet> mark = new AsyncLocal<Quiet>(OnContextChanged);

        readonly MainLooper looper;
        readonly ActivityListener http;
        readonly HashSet<Activity> requests = new HashSet<Activity>();
        int working;
        long timersAtRest;

        public Quiet(MainLooper looper)
        {
            this.looper = looper;
            timersAtRest = Timer.ActiveCount;
            http = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.PropagationData,
                ActivityStarted = activity =>
                {
                    if (mark.Value == this)
                        lock (requests) requests.Add(activity);
                },
                ActivityStopped = activity =>
                {
                    lock (requests) requests.Remove(activity);
                },
            };
            ActivitySource.AddActivityListener(http);
        }

        // Marks the current thread's work, and all it starts, as the app's (the main thread, the service threads).
        public void MarkAppWork() => mark.Value = this;

        int RequestsUnderWay
        {
            get { lock (requests) return requests.Count; }
        }

        // Threads other than the main one count the app's work while they run it.
        static void OnContextChanged(AsyncLocalValueChangedArgs<Quiet> change)
        {
            if (!change.ThreadContextChanged)
                return;
            if (change.PreviousValue != null && !change.PreviousValue.looper.IsCurrent)
                Interlocked.Decrement(ref change.PreviousValue.working);
            if (change.CurrentValue != null && !change.CurrentValue.looper.IsCurrent)
                Interlocked.Increment(ref change.CurrentValue.working);
        }

        // Waits until the app is quiet; false when it is still busy at the end of the time given.
        public bool Wait(TimeSpan most)
        {
            var clock = Stopwatch.StartNew();
            var quietSince = TimeSpan.Zero;
            var steps = looper.Steps;
            var timers = Timer.ActiveCount;
            var timersSince = TimeSpan.Zero;
            while (clock.Elapsed < most)
            {
                Thread.Sleep(Step);
                var now = clock.Elapsed;
                var nowSteps = looper.Steps;
                var nowTimers = Timer.ActiveCount;
                if (nowTimers != timers)
                {
                    timers = nowTimers;
                    timersSince = now;
                }
                if (nowSteps != steps || looper.Busy || Volatile.Read(ref working) > 0 || RequestsUnderWay > 0)
                {
                    steps = nowSteps;
                    quietSince = now;
                    continue;
                }
                if (now - quietSince < QuietFor)
                    continue;
                if (timers <= timersAtRest || now - timersSince >= LongTimer)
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
