// Stand-in for Prism 6's event aggregator (Prism is not served here): events that really deliver,
// on the publisher's thread or on the UI thread, holding subscribers weakly unless asked to keep them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public class SubscriptionToken
    {
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext syncContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase existing;
                if (!events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType { SynchronizationContext = syncContext };
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Strong;
            public WeakReference Target;
            public MethodInfo Method;
            public ThreadOption Thread;

            public Delegate GetAction(Type delegateType)
            {
                if (Strong != null) return Strong;
                if (Target == null) return Delegate.CreateDelegate(delegateType, Method);
                object target = Target.Target;
                return target == null ? null : Delegate.CreateDelegate(delegateType, target, Method);
            }

            public bool Matches(Delegate action)
            {
                if (Strong != null) return Strong.Equals(action);
                return Method == action.Method && (Target == null ? action.Target == null : Target.Target == action.Target);
            }
        }

        protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var subscription = new Subscription { Token = new SubscriptionToken(), Thread = threadOption };
            if (keepSubscriberReferenceAlive)
                subscription.Strong = action;
            else
            {
                subscription.Method = action.Method;
                subscription.Target = action.Target == null ? null : new WeakReference(action.Target);
            }
            lock (subscriptions) subscriptions.Add(subscription);
            return subscription.Token;
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (subscriptions) subscriptions.RemoveAll(s => s.Matches(action));
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (subscriptions) subscriptions.RemoveAll(s => s.Token == token);
        }

        protected void InternalPublish(Type delegateType, Action<Delegate> invoke)
        {
            List<Tuple<Delegate, ThreadOption>> targets = new List<Tuple<Delegate, ThreadOption>>();
            lock (subscriptions)
            {
                foreach (var subscription in subscriptions.ToList())
                {
                    Delegate action = subscription.GetAction(delegateType);
                    if (action == null)
                        subscriptions.Remove(subscription);
                    else
                        targets.Add(Tuple.Create(action, subscription.Thread));
                }
            }

            foreach (var target in targets)
            {
                Delegate action = target.Item1;
                switch (target.Item2)
                {
                    case ThreadOption.UIThread:
                        // For UI-thread subscribers this stub calls the handler directly when the
                        // event has no context or is already on that context. Prism instead throws
                        // InvalidOperationException at subscribe time when the aggregator was not
                        // built on the UI thread, and it always posts the call to the context, so
                        // the handler never runs inline.
                        if (SynchronizationContext != null && SynchronizationContext.Current != SynchronizationContext)
                            SynchronizationContext.Post(o => invoke(action), null);
                        else
                            invoke(action);
                        break;
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(o => invoke(action));
                        break;
                    default:
                        invoke(action);
                        break;
                }
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false);
        }

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false);
        }

        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive);
        }

        public void Unsubscribe(Action subscriber)
        {
            InternalUnsubscribe(subscriber);
        }

        public void Publish()
        {
            InternalPublish(typeof(Action), a => ((Action)a)());
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive);
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            InternalUnsubscribe(subscriber);
        }

        public void Publish(TPayload payload)
        {
            InternalPublish(typeof(Action<TPayload>), a => ((Action<TPayload>)a)(payload));
        }
    }
}
