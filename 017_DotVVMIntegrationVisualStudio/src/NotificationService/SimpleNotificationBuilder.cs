/*
 * Shows a plain Visual Studio user notification instead of a toast with buttons. ShowAsync
 * resolves the user notification service, gets its notification manager, and adds one notification
 * with a fixed provider id, a fresh notification id, the title and the detail.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ProjectSystem.NotificationService;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.Internal.VisualStudio.UserNotifications;
using Microsoft.VisualStudio.Shell;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    public class SimpleNotificationBuilder : IToastNotificationBuilder
    {
        private static readonly Guid vsDiagnosticNotificationProviderId = new Guid("0c0e7aeb-d236-4871-a3f5-c2809a87f36d");

        /// <summary>
        /// Actions are discarded, so notifications from this builder never carry buttons.
        /// </summary>
        public void SetToastActions(ToastAction primary, ToastAction secondary = null)
        {
        }

        public async Task ShowAsync(string detail, string title = null, object context = null, params string[] actionArguments)
        {


            IVsUserNotificationService userNotificationService = (IVsUserNotificationService)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsUserNotificationService));
            var manager = await userNotificationService.GetNotificationManagerAsync();
            
            // The payload is the first action argument if any was given, otherwise the context;
            // with no arguments and a null context it is null.
            manager.AddNotification(vsDiagnosticNotificationProviderId, 
                System.Guid.NewGuid(), 
                title, 
                detail,
            actionArguments.FirstOrDefault() ?? context,false);
        }
    }
}
