// Stand-in for Visual Studio's internal user-notification service (Microsoft.Internal.VisualStudio.UserNotifications):
// the IDE's notification list. This stand-in keeps the notifications it is given in memory.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Internal.VisualStudio.UserNotifications
{
    /// <summary>Service id of the user-notification service.</summary>
    public interface SVsUserNotificationService { }

    public interface IVsUserNotificationService
    {
        Task<IVsUserNotificationManager> GetNotificationManagerAsync();
    }

    public interface IVsUserNotificationManager
    {
        /// <summary>Adds a notification of a provider; returns it.</summary>
        object AddNotification(Guid providerId, Guid notificationId, string title, string description, object context, bool isPermanent);
    }

    /// <summary>A notification as it was added.</summary>
    public sealed class UserNotification
    {
        internal UserNotification(Guid providerId, Guid id, string title, string description, object context, bool isPermanent)
        {
            ProviderId = providerId; Id = id; Title = title; Description = description; Context = context; IsPermanent = isPermanent;
        }

        public Guid ProviderId { get; }
        public Guid Id { get; }
        public string Title { get; }
        public string Description { get; }
        public object Context { get; }
        public bool IsPermanent { get; }
    }

    /// <summary>The service and its manager in one: notifications are kept in a list the host can read.</summary>
    public class UserNotificationService : IVsUserNotificationService, IVsUserNotificationManager, SVsUserNotificationService
    {
        private readonly List<UserNotification> notifications = new List<UserNotification>();
        public IReadOnlyList<UserNotification> Notifications { get { lock (notifications) return notifications.ToArray(); } }
        public Task<IVsUserNotificationManager> GetNotificationManagerAsync() => Task.FromResult<IVsUserNotificationManager>(this);

        public object AddNotification(Guid providerId, Guid notificationId, string title, string description, object context, bool isPermanent)
        {
            var n = new UserNotification(providerId, notificationId, title, description, context, isPermanent);
            lock (notifications) notifications.Add(n);
            return n;
        }
    }
}
