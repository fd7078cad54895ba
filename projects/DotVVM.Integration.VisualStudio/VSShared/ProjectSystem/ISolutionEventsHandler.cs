/*
 * Declares Task-returning events for document activation, solution load and project hierarchy
 * changes. It also declares registration against an async service provider and a check for whether
 * the solution is already loaded.
 */
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.VSShared.ProjectSystem
{
    public interface ISolutionEventsHandler
    {
        delegate Task OnDocumentActivatedDelegate(string path);
        delegate Task OnSolutionLoadedDelegate(IVsSolution solution);
        /// <summary>
        /// Receives two hierarchies, named real and temp, together with the kind of change.
        /// </summary>
        delegate Task OnProjectHierarchyChangedDelegate(IVsHierarchy real, IVsHierarchy temp, HierarchyEventType type);

        event OnDocumentActivatedDelegate OnDocumentActivated;
        event OnSolutionLoadedDelegate OnSolutionLoaded;
        event OnProjectHierarchyChangedDelegate OnProjectHierarchyChanged;

        /// <summary>
        /// Takes an async service provider and returns a Task, so callers can await registration.
        /// </summary>
        Task RegisterEvents(IAsyncServiceProvider serviceProvider);
        bool IsSolutionAlreadyLoaded();
    }
}
