/*
 * Drives the installer's final screen: it reports the outcome, optionally runs the follow-up
 * actions collected from the executors, and then ends the process. Setting InstallationResult
 * raises change notification for the derived flags and message so a bound view re-reads them.
 * ShowFailedInfo opens a popup for the same result through a window manager and a factory
 * delegate, both assigned from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using DotVVM.Integration.VisualStudio.Installer.Base;
using DotVVM.Integration.VisualStudio.Installer.Data;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using DotVVM.Integration.VisualStudio.Installer.Logging;
using DotVVM.Integration.VisualStudio.Installer.Resources;
using DotVVM.Integration.VisualStudio.Installer.ViewModels.Popups;

namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    public class FinishedViewModel : ViewModelBase, ISequenceStepView
    {
        private InstallationResult installationResult;

        public InstallationResult InstallationResult
        {
            get { return installationResult; }
            set
            {
                installationResult = value;
                NotifyOfPropertyChange(nameof(IsRestartRequired));
                NotifyOfPropertyChange(nameof(ResultMessage));
                NotifyOfPropertyChange(nameof(HasFailed));
            }
        }

        public IWindowManager WindowManager { get; set; }

        public Func<FailedInfoViewModel> FailedInfoViewModelFunc { get; set; }

        public Visibility LaunchVisualStudioVisibility { get; set; }

        public bool LaunchVisualStudio { get; set; } = true;

        public bool HasFailed { get; set; }

        /// <summary>
        /// True only when the result lists at least one succeeded item and running instances are
        /// still reported. A null result or a null or empty list gives false.
        /// </summary>
        public bool IsRestartRequired =>
            InstallationResult?.Succeeded?.Any() == true &&
            InstallationProcessHelper.GetRunningInstances().Any();

        public List<Action> AfterInstallTasks { get; set; }

        public string ResultMessage { get; set; } = Texts.InstallationSucceeded;

        /// <summary>
        /// Tasks run only when LaunchVisualStudio is checked. One try block wraps the whole loop,
        /// so the first task that throws skips the rest, and its exception is wrapped and tracked.
        /// The process then exits with code 0 in every case.
        /// </summary>
        public void Exit()
        {
            if (LaunchVisualStudio)
            {
                try
                {
                    foreach (var afterTask in AfterInstallTasks)
                    {
                        afterTask();
                    }
                }
                catch (Exception ex)
                {
                    ex = new Exception("Could not execute after install task!", ex);
                    Diagnostics.TrackException(ex);
                }
            }
            Environment.Exit(0);
        }

        public void ShowFailedInfo()
        {
            var model = FailedInfoViewModelFunc();
            model.InstallationResult = InstallationResult;
            WindowManager.ShowDialog(model, null, PopupsHelper.GetDialogSettings(Texts.InstallationFailed));
        }
    }
}
