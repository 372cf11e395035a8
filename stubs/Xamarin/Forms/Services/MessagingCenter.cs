// Stand-in for Xamarin.Forms.MessagingCenter: messages go, synchronously and in subscription order, to every
// subscription for that sender type and message (a subscriber that subscribed twice hears it twice). Subscribers
// are held weakly, as in Forms; Unsubscribe removes all of the subscriber's subscriptions to that message.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber;
            public object Source;
            public bool CallsSubscriber;            // the callback is the subscriber's own method: call it on the weak subscriber
            public Action<object, object> Call;     // (subscriber, sender)

            public bool IsAlive => Subscriber.IsAlive;

            public void Deliver(object sender)
            {
                if (Source != null && !ReferenceEquals(Source, sender))
                    return;
                var target = Subscriber.Target;
                if (CallsSubscriber && target == null)
                    return;
                Call(target, sender);
            }
        }

        static readonly Dictionary<(string Message, Type Sender), List<Subscription>> subscriptions =
            new Dictionary<(string, Type), List<Subscription>>();

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            List<Subscription> list;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue((message, typeof(TSender)), out var found))
                    return;
                found.RemoveAll(s => !s.IsAlive);
                list = found.ToList();
            }
            foreach (var subscription in list)
            {
                bool stillSubscribed;
                lock (subscriptions)
                    stillSubscribed = subscriptions.TryGetValue((message, typeof(TSender)), out var current) && current.Contains(subscription);
                if (stillSubscribed)
                    subscription.Deliver(sender);
            }
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            var ownMethod = ReferenceEquals(callback.Target, subscriber) && callback.GetInvocationList().Length == 1;
            var method = callback.Method;
            var subscription = new Subscription
            {
                Subscriber = new WeakReference(subscriber),
                Source = source,
                CallsSubscriber = ownMethod,
                Call = ownMethod
                    ? (target, sender) => ((Action<TSender>)Delegate.CreateDelegate(typeof(Action<TSender>), target, method))((TSender)sender)
                    : new Action<object, object>((target, sender) => callback((TSender)sender)),
            };
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue((message, typeof(TSender)), out var list))
                    subscriptions[(message, typeof(TSender))] = list = new List<Subscription>();
                list.Add(subscription);
            }
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue((message, typeof(TSender)), out var list))
                {
                    list.RemoveAll(s => !s.IsAlive || ReferenceEquals(s.Subscriber.Target, subscriber));
                    if (list.Count == 0)
                        subscriptions.Remove((message, typeof(TSender)));
                }
            }
        }
    }
}
