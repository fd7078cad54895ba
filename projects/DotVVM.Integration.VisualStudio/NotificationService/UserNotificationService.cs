/*
 * A MEF export of IUserNotificationService that returns a new ToastNotificationBuilder on each
 * call.
 */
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
