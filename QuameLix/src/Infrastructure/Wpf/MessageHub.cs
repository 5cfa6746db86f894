/*
 * Keeps a lock-guarded list of typed subscriptions, each with a GUID token that Subscribe returns
 * and that Unsubscribe and IsSubscribed look up. Publish first passes the message to the optional
 * global handler. It then copies the matching subscriptions under the lock and calls them outside
 * it, so a handler may subscribe or unsubscribe without deadlocking or changing the list being
 * walked. Matching is by exact type, so a subscriber to a base type does not receive messages
 * published as a derived T.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuameLix.Infrastructure.Wpf
{
    /// <summary>
    /// Delivers each published message, null included, to the subscribers of its published type T,
    /// on the publishing thread. A handler's exception goes to the global error handler.
    /// </summary>
    public class MessageHub : IMessageHub
    {
        private readonly object sync = new object();
        private readonly List<Subscription> subscriptions = new List<Subscription>();
        private Action<Type, object> globalHandler;
        private Action<Guid, Exception> globalErrorHandler;

        private class Subscription
        {
            public Guid Token;
            public Type Type;
            public Action<object> Handler;
        }

        public void RegisterGlobalHandler(Action<Type, object> onMessage)
        {
            globalHandler = onMessage;
        }

        public void RegisterGlobalErrorHandler(Action<Guid, Exception> onError)
        {
            globalErrorHandler = onError;
        }

        public void Publish<T>(T message)
        {
            // Called before any subscriber, with typeof(T), even when nobody has subscribed.
            globalHandler?.Invoke(typeof(T), message);

            List<Subscription> receivers;
            lock (sync)
            {
                receivers = subscriptions.Where(s => s.Type == typeof(T)).ToList();
            }

            foreach (var subscription in receivers)
            {
                try
                {
                    subscription.Handler(message);
                }
                catch (Exception e)
                {
                    // With no error handler the exception propagates and the remaining subscribers
                    // for this publish are skipped; with one, delivery goes on to the next
                    // subscriber.
                    if (globalErrorHandler == null)
                    {
                        throw;
                    }
                    globalErrorHandler(subscription.Token, e);
                }
            }
        }

        public Guid Subscribe<T>(Action<T> action)
        {
            // The wrapper casts back to T, and only messages published as T reach it.
            var subscription = new Subscription { Token = Guid.NewGuid(), Type = typeof(T), Handler = m => action((T)m) };
            lock (sync)
            {
                subscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        public void Unsubscribe(Guid token)
        {
            lock (sync)
            {
                subscriptions.RemoveAll(s => s.Token == token);
            }
        }

        public bool IsSubscribed(Guid token)
        {
            lock (sync)
            {
                return subscriptions.Any(s => s.Token == token);
            }
        }

        public void ClearSubscriptions()
        {
            lock (sync)
            {
                subscriptions.Clear();
            }
        }

        public void Dispose()
        {
            ClearSubscriptions();
        }
    }
}
