/*
 * Declares a single internal operation that upgrades DotVVM projects within an open Visual Studio
 * solution, which is passed in as an IVsSolution.
 */
using EnvDTE;
using EnvDTE80;
using DotVVM.Integration.VisualStudio.Common.Api;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Configuration.Environment.Api;
using DotVVM.Integration.VisualStudio.Dialogs;
using DotVVM.Integration.VisualStudio.Dialogs.ViewModels;
using DotVVM.Integration.VisualStudio.Dialogs.Views;
using DotVVM.Integration.VisualStudio.Misc.Extesions;
using Microsoft.VisualStudio.Shell.Interop;
using PropertySheets.Misc.PropertyPages;
using ThreadHelper = Microsoft.VisualStudio.Shell.ThreadHelper;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    internal interface IUpgradeDotvvmProjectService {
        /// <summary>
        /// Takes the solution as a whole rather than one project, so an implementation handles
        /// every qualifying project it finds there.
        /// </summary>
        void UpgradeDotvvmProjects(IVsSolution solution);
    }
}
