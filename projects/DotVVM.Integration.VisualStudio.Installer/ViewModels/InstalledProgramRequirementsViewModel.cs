/*
 * Lists requirement groups on a screen whose only action shuts the application down.
 * MainViewModel.CheckRequirements appends groups to the observable collection, so the bound view
 * updates as they arrive. InstalledProgramRequirement carries one entry's name, required version,
 * installed state and an action.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Castle.Core.Internal;
using DotVVM.Integration.VisualStudio.Installer.Base;
using DotVVM.Integration.VisualStudio.Installer.Resources;

namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    public class InstalledProgramRequirementsViewModel : ViewModelBase
    {
        public ObservableCollection<InstalledProgramRequirementCollection> Requirements { get; } =
            new ObservableCollection<InstalledProgramRequirementCollection>();

        protected override void OnViewAttached()
        {
            base.OnViewAttached();
        }

        public void Exit()
        {
            App.Current.Shutdown();
        }
    }
    public class InstalledProgramRequirement
    {
        public string Name { get; set; }
        public string RequiredVersionName { get; set; }
        public bool IsInstalled { get; set; }
        public Action InstallAction { get; set; }
    }
}
