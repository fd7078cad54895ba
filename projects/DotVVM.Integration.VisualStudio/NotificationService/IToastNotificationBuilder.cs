using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    //Based on https://docs.microsoft.com/en-us/uwp/schemas/tiles/toastschema/schema-root
    public interface IToastNotificationBuilder
    {


        /// <summary>
        /// Shows the notification asynchronously.
        /// </summary>
        /// <param name="detail">Notification details.</param>
        /// <param name="title">Notification title.</param>
        /// <param name="context">Context, use it to get information from ToastAction in IUserNotificationService.ToastActivatedCallback </param>
        Task ShowAsync(string detail, string title = null, object context = null, params string[] actionArguments);

        /// <summary>
        /// Sets action(s) of the toast view.
        /// </summary>
        /// <param name="primary">Primary action (button).</param>
        /// <param name="secondary">Secondary action (button).</param>
        void SetToastActions(ToastAction primary, ToastAction secondary = null);
    }
}
