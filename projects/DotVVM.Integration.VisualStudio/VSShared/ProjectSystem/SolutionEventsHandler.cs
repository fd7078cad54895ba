/*
 * Subscribes to the Visual Studio solution and selection services and turns their callbacks into
 * three events: solution opened, project hierarchy changed and document activated. RegisterEvents
 * fetches both services, switches to the main thread and advises each one only while its cookie is
 * still zero; before that call no callback arrives. Project callbacks become one of four
 * HierarchyEventType values, passing the real hierarchy first and the stub hierarchy second when
 * there is one. Every callback returns S_OK and none sets a cancel flag, so closing or unloading
 * is never blocked. MEF shares one instance among all importers.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IAsyncServiceProvider = Microsoft.VisualStudio.Shell.IAsyncServiceProvider;

namespace DotVVM.Integration.VisualStudio.VSShared.ProjectSystem
{
    /// <summary>
    /// Turns the shell's solution and selection events into the handler's events: solution opened,
    /// a project loaded, added, unloaded or removed, and a document window activated. Nothing is
    /// raised until RegisterEvents has advised the shell services.
    /// </summary>
    [Export(typeof(ISolutionEventsHandler))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SolutionEventsHandler : ISolutionEventsHandler, IVsSolutionEvents, IVsSelectionEvents
    {
        /// <summary>
        /// Stays null until RegisterEvents stores it. While it is null, OnAfterOpenSolution raises
        /// nothing and IsSolutionAlreadyLoaded asks the global provider instead.
        /// </summary>
        private IVsSolution solution;
        /// <summary>
        /// Zero means not advised yet; RegisterEvents checks it so that calling it again does not
        /// advise a second time.
        /// </summary>
        private uint solutionEventsCookie;
        private uint selectionEventsCookie;

        public event ISolutionEventsHandler.OnDocumentActivatedDelegate OnDocumentActivated;
        public event ISolutionEventsHandler.OnSolutionLoadedDelegate OnSolutionLoaded;
        public event ISolutionEventsHandler.OnProjectHierarchyChangedDelegate OnProjectHierarchyChanged;

        public async Task RegisterEvents(IAsyncServiceProvider serviceProvider)
        {
            solution = (IVsSolution)await serviceProvider.GetServiceAsync(typeof(SVsSolution));
            var selection = (IVsMonitorSelection)await serviceProvider.GetServiceAsync(typeof(SVsShellMonitorSelection));
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            if (solution != null && solutionEventsCookie == 0)
            {
                solution.AdviseSolutionEvents(this, out solutionEventsCookie);
            }
            if (selection != null && selectionEventsCookie == 0)
            {
                selection.AdviseSelectionEvents(this, out selectionEventsCookie);
            }
        }

        public bool IsSolutionAlreadyLoaded()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            var vsSolution = solution ?? (IVsSolution)ServiceProvider.GlobalProvider.GetService(typeof(SVsSolution));
            // True only when GetProperty succeeds and yields a boxed true. A failed call, a
            // non-bool value or no solution service gives false.
            return vsSolution != null
                && ErrorHandler.Succeeded(vsSolution.GetProperty((int)__VSPROPID.VSPROPID_IsSolutionOpen, out var isOpen))
                && isOpen is bool open && open;
        }

        private int RaiseHierarchyChanged(IVsHierarchy real, IVsHierarchy temp, HierarchyEventType type)
        {
            OnProjectHierarchyChanged?.Invoke(real, temp, type);
            return VSConstants.S_OK;
        }

        public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            if (solution != null)
            {
                OnSolutionLoaded?.Invoke(solution);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// fAdded is nonzero for a project added to an already open solution, giving Added; a
        /// project opened along with its solution gives Load.
        /// </summary>
        public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded) =>
            RaiseHierarchyChanged(pHierarchy, null, fAdded != 0 ? HierarchyEventType.Added : HierarchyEventType.Load);

        /// <summary>
        /// Likewise, a nonzero fRemoved gives Removed, while a project closed along with its
        /// solution gives Unload.
        /// </summary>
        public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved) =>
            RaiseHierarchyChanged(pHierarchy, null, fRemoved != 0 ? HierarchyEventType.Removed : HierarchyEventType.Unload);

        /// <summary>
        /// Also reports Load, but with the stub hierarchy as the second argument where
        /// OnAfterOpenProject passes null, which is how a handler can tell the two apart.
        /// </summary>
        public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy) =>
            RaiseHierarchyChanged(pRealHierarchy, pStubHierarchy, HierarchyEventType.Load);

        public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy) =>
            RaiseHierarchyChanged(pRealHierarchy, pStubHierarchy, HierarchyEventType.Unload);

        public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel) => VSConstants.S_OK;

        public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel) => VSConstants.S_OK;

        public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel) => VSConstants.S_OK;

        public int OnBeforeCloseSolution(object pUnkReserved) => VSConstants.S_OK;

        public int OnAfterCloseSolution(object pUnkReserved) => VSConstants.S_OK;

        /// <summary>
        /// A new active document frame reports the path of its document.
        /// </summary>
        public int OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
        {
            // Only the document-frame element counts. Other elements, a null new frame, a moniker
            // that cannot be read and an empty path all raise nothing.
            if (elementid == (uint)VSConstants.VSSELELEMID.SEID_DocumentFrame && varValueNew is IVsWindowFrame frame
                && ErrorHandler.Succeeded(frame.GetProperty((int)__VSFPROPID.VSFPROPID_pszMkDocument, out var document))
                && document is string path && !string.IsNullOrEmpty(path))
            {
                OnDocumentActivated?.Invoke(path);
            }
            return VSConstants.S_OK;
        }

        public int OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld, IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld,
            IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew) => VSConstants.S_OK;

        public int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive) => VSConstants.S_OK;
    }
}
