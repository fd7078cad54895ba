/*
 * Posts a toast as a plain Visual Studio user notification, fetched through the global service
 * provider, and drops any action buttons.
 */
using System;
using System.Linq;
using Microsoft.Internal.VisualStudio.UserNotifications;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    public class SimpleNotificationBuilder : IToastNotificationBuilder
    {
        public void SetToastActions(ToastAction primary, ToastAction secondary = null) { /* simple nofitications ignore buttons */ }

        /// <summary>
        /// A fixed provider id under which every notification from this builder is filed.
        /// </summary>
        static readonly Guid vsDiagnosticNotificationProviderId = new Guid("0c0e7aeb-d236-4871-a3f5-c2809a87f36d");
        public async System.Threading.Tasks.Task ShowAsync(string detail, string title = null, object context = null, params string[] actionArguments)
        {
            var userNotificationService = (IVsUserNotificationService)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsUserNotificationService));
            var userNotificationManager = await userNotificationService.GetNotificationManagerAsync();

            // Each call files a new notification under a fresh id. The first action argument, when
            // there is one, replaces context as the notification's payload.
            userNotificationManager.AddNotification(vsDiagnosticNotificationProviderId, Guid.NewGuid(), title, detail, actionArguments.FirstOrDefault() ?? context, false);
        }
    }
}
