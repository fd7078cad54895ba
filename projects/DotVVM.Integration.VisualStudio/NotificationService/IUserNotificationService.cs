/*
 * Exposes one factory method that returns a toast notification builder.
 */
namespace DotVVM.Integration.VisualStudio.NotificationService
{
    public interface IUserNotificationService
    {
        IToastNotificationBuilder CreateToastNotificationBuilder();
    }
}
