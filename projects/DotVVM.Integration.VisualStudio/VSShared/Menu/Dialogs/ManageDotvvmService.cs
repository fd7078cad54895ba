/*
 * Carries out the Manage DotVVM dialog's work outside its view model: clearing the dialog's stored
 * project info, reading the IDE theme, activating product trials and adding calls to the DotVVM
 * startup class. MEF creates it through the importing constructor, which only stores the five
 * services. The three action methods hand their work to IThreadingService.RunNonBlocking and
 * return void, so a caller gets neither a result nor a task to await. Within this class only
 * TryActivateTrial catches failures.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Classification;
using DotVVM.Integration.VisualStudio.Common.Enums;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Dialogs;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.Services;

namespace DotVVM.Integration.VisualStudio.VSShared.Menu.Dialogs
{
    /// <summary>
    /// The actions of the Manage DotVVM dialog that reach outside it: the project it works on,
    /// the IDE theme, trial activation and the startup-class edits after a product is installed.
    /// </summary>
    [Export]
    public class ManageDotvvmService
    {
        private readonly ILicenseFacade licenseFacade;
        private readonly IVisualStudioThemeInfoProvider themeInfoProvider;
        private readonly IDialogsHelper dialogsHelper;
        private readonly StartupService startupService;
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public ManageDotvvmService(ILicenseFacade licenseFacade, IVisualStudioThemeInfoProvider themeInfoProvider, IDialogsHelper dialogsHelper,
            StartupService startupService, IThreadingService threadingService)
        {
            this.licenseFacade = licenseFacade;
            this.themeInfoProvider = themeInfoProvider;
            this.dialogsHelper = dialogsHelper;
            this.startupService = startupService;
            this.threadingService = threadingService;
        }

        public void ClearProjectInfo() => dialogsHelper.RemoveValue(DialogsGuid.ProjectInfoManageDotvvm);

        public VisualStudioTheme GetTheme() => themeInfoProvider.GetCurrentTheme();

        /// <summary>
        /// Signs in first when needed; a failure is shown to the user.
        /// </summary>
        public void TryActivateTrial(ProductId productId, Func<ILoginProvider> loginProvider)
        {
            threadingService.RunNonBlocking(async () =>
            {
                try
                {
                    // Licenses are rechecked only after activation succeeds. An exception from
                    // either call skips what follows and lands in the catch, where its message is
                    // appended to the dialog text.
                    await licenseFacade.ActivateTrial(productId, loginProvider, true);
                    await licenseFacade.CheckLicensesAsync(loginProvider);
                }
                catch (Exception e)
                {
                    // After the awaits the catch may be running on a background thread, so it
                    // switches to the UI thread before opening the message dialog.
                    await threadingService.SwitchToUiThreadAsync();
                    MessageDialog.ShowDialog("The trial could not be activated.\r\n" + e.Message, true, false, "OK", "Close", null);
                }
            });
        }

        public void AddConfigureCallToDotvvmStartup(string methodCallName, string[] parameters, params string[] usingDirectives)
        {
            // Arguments go through unchanged; a call with no using directives passes an empty
            // array, not null.
            threadingService.RunNonBlocking(() => startupService.AddConfigureCallToDotvvmStartupAsync(methodCallName, parameters, usingDirectives));
        }

        public void AddOptionsCallToDotvvmStartup(string optionName)
        {
            threadingService.RunNonBlocking(() => startupService.AddOptionsCallToDotvvmStartupAsync(optionName));
        }
    }
}
