// Stand-in for the phone: the app's main thread (Android's main Looper). It runs Phone.MainQueue, so that
// Device.BeginInvokeOnMainThread work and awaits begun on the main thread go on there; the host's inputs are
// posted to it like touch events. An exception that escapes the main thread is a crash of the app.
using System;
using System.Threading;
using Phone;

namespace AndroidHost
{
    internal sealed class MainLooper
    {
        static readonly TimeSpan NotResponding = TimeSpan.FromSeconds(30);

        readonly Thread thread;
        readonly Action idle;
        readonly Action<Exception> crashed;
        readonly ManualResetEventSlim started = new ManualResetEventSlim();
        long steps;
        volatile bool busy;
        volatile bool stopped;
        bool ranSinceIdle;

        // idle runs on the main thread whenever the queue runs dry after some work (the host lays out what is shown).
        public MainLooper(Action idle, Action<Exception> crashed)
        {
            this.idle = idle;
            this.crashed = crashed;
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
            started.Wait();
        }

        // Work done so far on the main thread: it changes while the main thread is working.
        public long Steps => Interlocked.Read(ref steps);

        public bool Busy => busy;

        public bool IsCurrent => Thread.CurrentThread == thread;

        void Loop()
        {
            MainQueue.MainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(MainQueue.Context);
            started.Set();
            while (!stopped)
            {
                try
                {
                    busy = true;
                    if (MainQueue.RunOne(TimeSpan.Zero))
                    {
                        Interlocked.Increment(ref steps);
                        ranSinceIdle = true;
                        continue;
                    }
                    if (ranSinceIdle)
                    {
                        ranSinceIdle = false;
                        idle();
                        Interlocked.Increment(ref steps);
                        continue;
                    }
                    busy = false;
                    if (MainQueue.RunOne(TimeSpan.FromMilliseconds(20)))
                    {
                        Interlocked.Increment(ref steps);
                        ranSinceIdle = true;
                    }
                }
                catch (Exception e)
                {
                    Interlocked.Increment(ref steps);
                    ranSinceIdle = true;
                    crashed(e);
                }
            }
        }

        // The process ends: the main thread stops taking work.
        public void Stop()
        {
            stopped = true;
            thread.Join(TimeSpan.FromSeconds(5));
        }

        // Runs work on the main thread and waits for it, as a touch event would be handled there.
        public T Invoke<T>(Func<T> work)
        {
            if (stopped)
                throw new InvalidOperationException("Dash's process has ended.");
            if (IsCurrent)
                return work();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                MainQueue.Post(() =>
                {
                    try { result = work(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(NotResponding))
                    throw new TimeoutException("Dash isn't responding: its main thread has been busy for " + NotResponding.TotalSeconds + " s.");
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Invoke(Action work) => Invoke<object>(() => { work(); return null; });
    }
}
