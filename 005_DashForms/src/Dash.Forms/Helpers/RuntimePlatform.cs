/*
 * Picks values by the running platform and marshals work onto the UI thread, returning tasks for
 * the results. The iOS and Android helpers build PlatformValue pairs that On compares against
 * Device.RuntimePlatform. The InvokeOnMainThreadAsync overloads bridge the fire-and-forget
 * BeginInvokeOnMainThread into awaitable tasks.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Dash.Forms.Helpers
{
    public static class RuntimePlatform
    {
        /// <summary>
        /// An immutable pair of a platform name and the value to use on that platform.
        /// </summary>
        public sealed class PlatformValue<T>
        {
            public string Platform { get; }
            public T Value { get; }

            public PlatformValue(string platform, T value)
            {
                Platform = platform;
                Value = value;
            }
        }

        /// <summary>
        /// Returns the first matching entry's value, or defaultValue when the array is null, empty
        /// or has no match. For example, On(10, iOS(20), Android(30)) gives 30 on Android and 10 on
        /// any other platform.
        /// </summary>
        public static T On<T>(T defaultValue, params PlatformValue<T>[] platformValues)
        {
            var returnValue = defaultValue;

            if (platformValues != null && platformValues.Length > 0)
            {
                foreach (var platformValue in platformValues)
                {
                    if (Device.RuntimePlatform == platformValue.Platform)
                    {
                        returnValue = platformValue.Value;
                        break;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Falls back to default(T), such as null or zero, when no entry matches.
        /// </summary>
        public static T On<T>(params PlatformValue<T>[] platformValues) => On(default(T), platformValues);

        /// <summary>
        /// The task completes only after the action has run on the main thread, and an exception
        /// thrown by the action faults the task.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var tcs = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });

            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> function)
        {
            var tcs = new TaskCompletionSource<T>();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    T returnValue = function();
                    tcs.TrySetResult(returnValue);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });

            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> function)
        {
            var tcs = new TaskCompletionSource<T>();

            // The async lambda awaits the inner task inside the try, so its result or exception is
            // passed to tcs rather than lost.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    T returnValue = await function();
                    tcs.TrySetResult(returnValue);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Pairs a value with the iOS platform name for use with On.
        /// </summary>
        public static PlatformValue<TElement> iOS<TElement>(TElement value)
            => new PlatformValue<TElement>(Device.iOS, value);

        public static PlatformValue<TElement> Android<TElement>(TElement value)
            => new PlatformValue<TElement>(Device.Android, value);

        /// <summary>
        /// Always RecycleElement, whatever the platform.
        /// </summary>
        public static ListViewCachingStrategy GetGroupedListViewCachingStrategy() =>
            ListViewCachingStrategy.RecycleElement;
    }
}
