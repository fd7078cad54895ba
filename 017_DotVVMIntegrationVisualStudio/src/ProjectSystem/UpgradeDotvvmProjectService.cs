/*
 * Walks every project in the open solution and compares its aggregate project type GUID list
 * against one fixed GUID. Type GUIDs are read and written through the IVsSolution hierarchy on the
 * UI thread. Project enumeration, saving and the unload/reload cycle go through the DTE automation
 * object. A project that passes IsDotvvmProjectAsync is skipped if a case-insensitive search finds
 * the GUID without braces; otherwise the braced GUID is prepended, the project is saved, and it is
 * then unloaded and reloaded.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IUpgradeDotvvmProjectService))]
    public class UpgradeDotvvmProjectService : IUpgradeDotvvmProjectService
    {
        private readonly IThreadingService threadingService;

        public IRawDTEProvider dteProvider { get; }

        [ImportingConstructor]
        public UpgradeDotvvmProjectService(IRawDTEProvider dteProvider, IThreadingService threadingService)
        {
            this.dteProvider = dteProvider;
            this.threadingService = threadingService;
        }

        public async Task UpgradeDotvvmProjectsAsync(IVsSolution solution)
        {
            DTE2 dte = await dteProvider.DteService.GetValueAsync();
            foreach (Project project in dte.Solution.Projects.ToEnumerable())
            {
                if (await IsDotvvmProjectAsync(project, solution))
                {
                    string projectTypeGuids = await GetProjectTypeGuidsAsync(project, solution);
                    if (projectTypeGuids.IndexOf("94EE71E2-EE2A-480B-8704-AF46D2E58D94", System.StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        // dotvvm project is already upgraded
                        continue;
                    }

                    // For a list "{A};{B}" the new value is the braced GUID, a semicolon, then
                    // "{A};{B}".
                    await SetProjectTypeGuidsAsync(project, "{94EE71E2-EE2A-480B-8704-AF46D2E58D94};" + projectTypeGuids, solution);
                    project.Save();

                    await ReloadProjectAsync(project);
                }
            }
        }

        private async Task<bool> IsDotvvmProjectAsync(Project project, IVsSolution solution)
        {
            // Case-sensitive match on the braced GUID; a null type list, from a hierarchy that is
            // not aggregatable, counts as no match.
            return (await GetProjectTypeGuidsAsync(project, solution))?.Contains("{94EE71E2-EE2A-480B-8704-AF46D2E58D94}") ?? false;
        }

        private async Task<string> GetProjectTypeGuidsAsync(Project project, IVsSolution solution)
        {
            // The IVsSolution and hierarchy calls below run only after switching to the UI thread.
            await threadingService.SwitchToUiThreadAsync();
            solution.GetProjectOfUniqueName(project.UniqueName, out IVsHierarchy vsHierarchy);
            string projectTypeGuids = null;
            (vsHierarchy as IVsAggregatableProject)?.GetAggregateProjectTypeGuids(out projectTypeGuids);
            return projectTypeGuids;
        }

        private async Task SetProjectTypeGuidsAsync(Project project, string projectTypeGuids, IVsSolution solution)
        {
            // Same UI thread switch as the read, so the hierarchy is updated on the UI thread.
            await threadingService.SwitchToUiThreadAsync();
            solution.GetProjectOfUniqueName(project.UniqueName, out var projectOfUniqueName);
            (projectOfUniqueName as IVsAggregatableProject)?.SetAggregateProjectTypeGuids(projectTypeGuids);
        }

        private async Task ReloadProjectAsync(Project project)
        {
            var dte = await dteProvider.DteService.GetValueAsync();
            string solutionName = Path.GetFileNameWithoutExtension(dte.Solution.FullName);
            string projectName = project.Name;

            // Activates the tool window with this fixed id and selects the project's node at
            // solution-name\project-name (App\Web for App.sln and project Web). The unload and
            // reload commands then act on that selected project.
            dte.Windows.Item("{3AE79031-E1BC-11D0-8F78-00A0C9110057}").Activate();
            dte.ToolWindows.SolutionExplorer.GetItem(solutionName + "\\" + projectName).Select(vsUISelectionType.vsUISelectionTypeSelect);
            dte.ExecuteCommand("Project.UnloadProject", string.Empty);
            dte.ExecuteCommand("Project.ReloadProject", string.Empty);
        }
    }
}
