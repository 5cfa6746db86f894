/*
 * Disposable publish-subscribe hub. Subscribe returns a Guid token that Unsubscribe and
 * IsSubscribed later take, and global handlers receive a message's type and value or an error's
 * Guid and exception.
 */
using System;

namespace QuameLix.Infrastructure.Wpf
{
    public interface IMessageHub : IDisposable
    {
        void RegisterGlobalHandler(Action<Type, object> onMessage);

        void RegisterGlobalErrorHandler(Action<Guid, Exception> onError);

        void Publish<T>(T message);

        Guid Subscribe<T>(Action<T> action);

        void Unsubscribe(Guid token);

        bool IsSubscribed(Guid token);

        void ClearSubscriptions();
    }
}
