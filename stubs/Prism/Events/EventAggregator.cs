// Stand-in for Prism.Events (Prism.Core): event aggregator, events, subscription tokens, thread options.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Guid _token = Guid.NewGuid();
        private Action<SubscriptionToken> _unsubscribeAction;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            _unsubscribeAction = unsubscribeAction;
        }

        public bool Equals(SubscriptionToken other) => other != null && _token == other._token;

        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);

        public override int GetHashCode() => _token.GetHashCode();

        public void Dispose()
        {
            _unsubscribeAction?.Invoke(this);
            _unsubscribeAction = null;
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        // Captured where the aggregator is made (the UI thread), for ThreadOption.UIThread.
        private readonly SynchronizationContext _syncContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = _syncContext };
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        protected List<Subscription> Subscriptions { get; } = new List<Subscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Action;
            public WeakReference WeakTarget;
            public System.Reflection.MethodInfo Method;
            public Delegate Filter;
            public ThreadOption ThreadOption;

            public Delegate GetAction()
            {
                if (Action != null) return Action;
                var target = WeakTarget?.Target;
                if (target == null && WeakTarget != null) return null;
                return Method.CreateDelegate(typeof(Action<>).MakeGenericType(Method.GetParameters()[0].ParameterType), target);
            }
        }

        protected SubscriptionToken InternalSubscribe(Delegate action, Delegate filter, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            var subscription = new Subscription { Filter = filter, ThreadOption = threadOption };
            if (keepSubscriberReferenceAlive || action.Target == null)
                subscription.Action = action;
            else
            {
                subscription.WeakTarget = new WeakReference(action.Target);
                subscription.Method = action.Method;
            }
            subscription.Token = new SubscriptionToken(Unsubscribe);
            lock (Subscriptions) Subscriptions.Add(subscription);
            return subscription.Token;
        }

        protected void InternalPublish(object payload)
        {
            List<Subscription> subscriptions;
            lock (Subscriptions)
            {
                // Subscribers whose target has been collected drop out.
                Subscriptions.RemoveAll(s => s.Action == null && s.WeakTarget.Target == null);
                subscriptions = Subscriptions.ToList();
            }
            foreach (var subscription in subscriptions)
            {
                var action = subscription.GetAction();
                if (action == null) continue;
                if (subscription.Filter != null && !(bool)subscription.Filter.DynamicInvoke(payload)) continue;
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => action.DynamicInvoke(payload));
                        break;
                    // Prism throws InvalidOperationException at subscribe time when UIThread is
                    // asked for and no SynchronizationContext was captured, and it always posts
                    // UIThread handlers. Here a missing context makes the handler run on the
                    // publisher thread, and a publish already on the captured context runs the
                    // handler inline.
                    case ThreadOption.UIThread when SynchronizationContext != null && SynchronizationContext.Current != SynchronizationContext:
                        SynchronizationContext.Post(_ => action.DynamicInvoke(payload), null);
                        break;
                    default:
                        // DynamicInvoke wraps an exception thrown by a handler in
                        // TargetInvocationException, so the publisher sees that wrapper rather
                        // than the handler's own exception as it would with Prism.
                        action.DynamicInvoke(payload);
                        break;
                }
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (Subscriptions) Subscriptions.RemoveAll(s => s.Token.Equals(token));
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (Subscriptions) return Subscriptions.Any(s => s.Token.Equals(token));
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        /// <summary>
        /// keepSubscriberReferenceAlive is ignored: the wrapper is always held strongly. Prism
        /// keeps only a weak reference to the subscriber when the flag is false.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
            => InternalSubscribe(new Action<object>(_ => action()), null, threadOption, true);

        public virtual void Publish() => InternalPublish(null);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) => Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
            => InternalSubscribe(action, filter, threadOption, keepSubscriberReferenceAlive);

        public virtual void Publish(TPayload payload) => InternalPublish(payload);

        /// <summary>
        /// Prism removes only the first subscription that matches the handler, not all of them.
        /// </summary>
        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            // Drops every subscription made with this handler.
            lock (Subscriptions) Subscriptions.RemoveAll(s => Equals(s.GetAction(), subscriber));
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (Subscriptions) return Subscriptions.Any(s => Equals(s.GetAction(), subscriber));
        }
    }
}
