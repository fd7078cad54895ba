/*
 * Conducts the installer window. It owns an ordered sequence of step screens, shows one at a time,
 * and lets steps move forward or back, show modal dialogs over the current step and start the
 * installation. On first activation it fills the sequence and takes the version to install from
 * the web API or, when offline, from the installer configuration. ExecuteInstallationTasks runs
 * the chosen executors in turn and feeds their progress to the loading screen. It then either
 * shows a failure dialog that ends the process or prepares the finish screen. The step view models
 * are settable properties that initialization reads, so they must be assigned before activation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Castle.Core.Internal;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Installer.Base;
using DotVVM.Integration.VisualStudio.Installer.Executors;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using DotVVM.Integration.VisualStudio.Installer.Logging;
using DotVVM.Integration.VisualStudio.Installer.Providers;
using DotVVM.Integration.VisualStudio.Installer.Resources;

namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    public class MainViewModel : Caliburn.Micro.Conductor<ViewModelBase>.Collection.OneActive, ISequenceManager
    {
        private readonly WebApiProvider webApiProvider;
        private readonly AppConfiguration appConfiguration;
        private string versionToInstall;
        private bool canExit;
        private bool isDoneActivating;

        public TimeSpan ActivationDuration { get; set; } = TimeSpan.FromSeconds(.5);

        public string VersionToInstall
        {
            get => versionToInstall;
            set
            {
                versionToInstall = value;
                NotifyOfPropertyChange(nameof(VersionToInstall));
            }
        }

        /// <summary>
        /// Gate checked by Exit. It is cleared while executors run, set again afterwards, and set
        /// just before exiting from the running-instances dialog.
        /// </summary>
        public bool CanExit
        {
            get => canExit;
            set
            {
                canExit = value;
                NotifyOfPropertyChange(nameof(CanExit));
            }
        }

        public bool IsDoneActivating
        {
            get => isDoneActivating;
            set
            {
                isDoneActivating = value;
                NotifyOfPropertyChange(nameof(IsDoneActivating));
            }
        }

        /// <summary>
        /// Steps in the order built at initialization. The collection activates a step through the
        /// delegate passed to its constructor and also shows and closes the views passed to
        /// ShowSpecialView.
        /// </summary>
        private SequenceStepViewCollection<ViewModelBase> CurrentSequence { get; set; }

        public ConfigurationViewModel ConfigurationViewModel { get; set; }

        public InstalledProgramRequirementsViewModel InstalledProgramRequirementsViewModel { get; set; }

        public LoadingViewModel LoadingViewModel { get; set; }

        public BlockingProcessesViewModel BlockingProcessesViewModel { get; set; }

        public FinishedViewModel FinishedViewModel { get; set; }

        public MainViewModel(WebApiProvider webApiProvider, AppConfiguration appConfiguration)
        {
            this.webApiProvider = webApiProvider;
            this.appConfiguration = appConfiguration;
        }

        /// <summary>
        /// On first activation the step sequence is built (the loading view while the version is determined, the
        /// configuration, the requirements, the loading view again for the progress, the finish) and the version is determined.
        /// </summary>
        protected override async Task OnInitializedAsync(System.Threading.CancellationToken cancellationToken)
        {
            await base.OnInitializedAsync(cancellationToken);
            // The configuration step receives this conductor as a back reference.
            ConfigurationViewModel.MainViewModel = this;
            LoadingViewModel.ProgressText = Texts.Loading;
            // Each sequence change activates the chosen view model through this conductor, making
            // it the active item.
            CurrentSequence = new SequenceStepViewCollection<ViewModelBase>(view => ActivateItemAsync(view));
            // The same LoadingViewModel instance fills both loading positions, so its caption and
            // progress carry over from the first position to the second.
            foreach (var step in new ViewModelBase[] { LoadingViewModel, ConfigurationViewModel, InstalledProgramRequirementsViewModel, LoadingViewModel, FinishedViewModel })
                CurrentSequence.Add(step);
            // The loading screen is activated directly, before the lookup, so it is visible while
            // the version request runs.
            await ActivateItemAsync(LoadingViewModel, cancellationToken);
            await DetermineVersionToInstall();
        }

        /// <summary>
        /// A failure in the version lookup or in detecting Visual Studio versions is tracked and
        /// shown in the failure dialog, which exits the process. On success the sequence moves to
        /// the next step.
        /// </summary>
        private async Task DetermineVersionToInstall()
        {
            try
            {
                var config = InstallerConfiguration.Get();
                // Offline installers take the version from the configuration instead of asking the
                // web API.
                if (!config.IsOffline)
                {
                    VersionToInstall = await webApiProvider.GetCurrentVersion();
                }
                else
                {
                    VersionToInstall = config.Version;
                }
                ConfigurationViewModel.DetermineVisualStudioVersions();
                ShowNextView();
            }
            catch (Exception ex)
            {
                Diagnostics.TrackException(ex);
                await ShowInstallationFailedDialog(ex);
            }
        }

        /// <summary>
        /// Returns a task that completes with the first button pressed, and both handlers also
        /// close the dialog view. Code that awaits the task resumes only after a click.
        /// </summary>
        public Task<DialogButton> ShowDialog(DialogViewModel dialogViewModel)
        {
            var taskCompletionSource = new TaskCompletionSource<DialogButton>();
            dialogViewModel.LeftButtonClick += () =>
                                               {
                                                   taskCompletionSource.SetResult(DialogButton.Left);
                                                   CurrentSequence.CloseSpecialView();
                                               };
            dialogViewModel.RightButtonClick += () =>
                                                {
                                                    taskCompletionSource.SetResult(DialogButton.Right);
                                                    CurrentSequence.CloseSpecialView();
                                                };
            CurrentSequence.ShowSpecialView(dialogViewModel);

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Does nothing while CanExit is false, so the window cannot be shut down through this call
        /// during installation.
        /// </summary>
        public void Exit()
        {
            if (CanExit)
            {
                App.Current.Shutdown();
            }
        }

        public void ShowNextView()
        {
            CurrentSequence.MoveNextView();
        }

        public void ShowPreviousView()
        {
            CurrentSequence.MovePreviousView();
        }

        /// <summary>
        /// Runs executors in order and continues past failures, so each executor still gets its
        /// turn. Every failure is tracked, logged locally and collected.
        /// </summary>
        public async Task ExecuteInstallationTasks(List<ExecutorBase> executors)
        {
            // Moves forward in the sequence before any work starts, so progress can be shown while
            // executors run.
            ShowNextView();
            CanExit = false;
            var errors = new List<ExecutorError>();

            var afterInstallTasks = new List<Action>();
            foreach (var executor in executors)
            {
                Diagnostics.LogLocally($"Entering executor {executor.GetType()} ({executor.Version})...");

                try
                {
                    // Copies each reported progress value and its text into the shared loading
                    // screen.
                    executor.ProgressChanged += (progress, progressInfo) =>
                    {
                        LoadingViewModel.ProgressText = progressInfo.GetText();
                        LoadingViewModel.Progress = progress;
                    };
                    await executor.Execute();
                    // Only executors whose Execute completed without throwing contribute
                    // after-install tasks.
                    afterInstallTasks.AddRange(executor.GetAfterInstallTasks());

                    Diagnostics.LogLocally($"Executor {executor.GetType()} ({executor.Version}) completed.");
                }
                catch (Exception e)
                {
                    Diagnostics.TrackException(e);
                    Diagnostics.LogLocally($"Executor {executor.GetType()} ({executor.Version}) failed.");

                    errors.Add(new ExecutorError()
                    {
                        Exception = e,
                        Executor = executor
                    });
                }
            }
            CanExit = true;

            // Only the first error's exception reaches the dialog, which exits with code 1, so the
            // finish screen never appears after a failure.
            if (errors.Any())
            {
                await ShowInstallationFailedDialog(errors.First().Exception);
            }
            else
            {
                FinishedViewModel.HasFailed = false;
                // The launch option shows only when at least one executor supplied after-install
                // tasks. Hidden keeps its layout space.
                FinishedViewModel.LaunchVisualStudioVisibility =
                    afterInstallTasks.Any() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                FinishedViewModel.AfterInstallTasks = afterInstallTasks;
                // The uninstall flag from the app configuration selects the success text.
                if (appConfiguration.Uninstall)
                {
                    FinishedViewModel.ResultMessage = "DotVVM for Visual Studio was successfully uninstalled.";
                }
                else
                {
                    FinishedViewModel.ResultMessage =
                        "DotVVM for Visual Studio was successfully installed.";
                }
                // Waits two seconds before moving to the finish step.
                await Task.Delay(2000);
                ShowNextView();
            }
            
        }

        /// <summary>
        /// Returns at once when the configuration says to ignore running instances. Otherwise it
        /// loops until none are reported: Retry rechecks and shows the dialog again, and Exit sets
        /// CanExit so that Exit actually shuts down. Once no instance is running, the MSBuild and
        /// PerfWatson2 processes are killed.
        /// </summary>
        public async Task EnsureVisualStudioNotRunning()
        {
            if (appConfiguration.IgnoreRunningInstances)
            {
                return;
            }

            while (InstallationProcessHelper.GetRunningInstances().Any())
            {
                var modal = new DialogViewModel
                {
                    Message = Texts.CloseRunningInstancesText,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DimGray)
                };

                modal.SetLeftButton("Retry");
                modal.SetRightButton("Exit");

                if (await ShowDialog(modal) == DialogButton.Right)
                {
                    // CanExit must be true first, because Exit ignores the call otherwise.
                    CanExit = true;
                    Exit();
                }
            }

            EnsureVsixBlockersNotRunning();
        }

        /// <summary>
        /// Kills each running MSBuild and PerfWatson2 process. A failure to kill one is logged, and
        /// the remaining processes are still attempted.
        /// </summary>
        private void EnsureVsixBlockersNotRunning()
        {
            InstallationProcessHelper.GetRunningMsBuildInstances().Concat(InstallationProcessHelper.GetRunningPerfWatson2Instances())
               .ForEach(s =>
               {
                   try
                   {
                       s.Kill();
                   }
                   catch (Exception e)
                   {
                       e.Log();
                   }

               });
        }

        /// <summary>
        /// "Yes" ends the process with exit code 1; "No" just closes the dialog and returns.
        /// </summary>
        public async Task ShowCancelInstallationDialog()
        {
            var modal = new DialogViewModel()
            {
                Message = "Do you really want to cancel the installation?",
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DimGray)
            };

            modal.SetLeftButton("Yes");
            modal.SetRightButton("No");
            var result = await ShowDialog(modal);
            if (result == DialogButton.Left)
            {
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// The empty right caption collapses the second button, leaving Exit as the only choice.
        /// ExceptionDetail carries the full exception text for the dialog's detail toggle. After
        /// the dialog closes, the process ends with exit code 1, so control never comes back to the
        /// caller.
        /// </summary>
        public async Task ShowInstallationFailedDialog(Exception ex)
        {
            var modal = new DialogViewModel
            {
                Message = TryResolveFailureMessage(ex),
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
                ExceptionDetail = ex.ToString()
            };

            modal.SetLeftButton("Exit");
            modal.SetRightButton("");

            await ShowDialog(modal);

           Environment.Exit(1);
        }

        /// <summary>
        /// Picks a user-facing message by mode and exception type. In uninstall mode it checks
        /// access denial and then I/O; in install mode it checks WebException and then I/O. For
        /// example, a FileNotFoundException during install is an IOException and yields the Visual
        /// Studio not-running message. An UnauthorizedAccessException during install falls through
        /// to the generic text.
        /// </summary>
        private string TryResolveFailureMessage(Exception exception)
        {
            if (appConfiguration.Uninstall)
            {
                if (exception is UnauthorizedAccessException)
                {
                    return "DotVVM couldn't be uninstalled. Please make sure you are running the installer with elevated permissions.";
                }
                if (exception is IOException)
                {
                    return "DotVVM couldn't be uninstalled. Please make sure the Visual Studio is not running.";
                }

                return "DotVVM couldn't be uninstalled due to an unexpected error.";

            }

            if (exception is WebException)
            {
                return "DotVVM couldn't be installed. Please check your Internet connection and try again.";
            }

            if (exception is IOException)
            {
                return "DotVVM couldn't be installed. Please make sure the Visual Studio is not running.";
            }

            return "DotVVM couldn't be installed due to an unexpected error.";
        }

        /// <summary>
        /// Appends every group to the requirements screen, so repeated calls accumulate, and then
        /// moves forward in the sequence. Returns true only if every requirement of every group is
        /// installed. An empty list, or groups with empty lists, give true.
        /// </summary>
        public bool CheckRequirements(List<InstalledProgramRequirementCollection> requirements)
        {
            foreach (var requirement in requirements)
            {
                InstalledProgramRequirementsViewModel.Requirements.Add(requirement);
            }

            ShowNextView();

            return requirements.SelectMany(r => r.Requirements)
                               .All(r => r.IsInstalled);
        }
    }
}
