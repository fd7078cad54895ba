/*
 * MEF-exported notification service that returns a new ToastNotificationBuilder on every call, so
 * actions set on one builder never affect another.
 */
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.ProjectSystem.NotificationService;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    [Export(typeof(IUserNotificationService))]
    public class UserNotificationService : IUserNotificationService
    {
        public IToastNotificationBuilder CreateToastNotificationBuilder()
        {
            return new ToastNotificationBuilder();
        }
    }
}
