using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    /// <summary>
    /// Event sink advised on one project hierarchy. Added items are reported one by one; any other
    /// change of the items reloads the project in the info source. Dispose unadvises it.
    /// </summary>
    public class ProjectHierarchyEventHandler : IVsHierarchyEvents, IVsHierarchyEvents2, IDisposable
    {
        private readonly IVsHierarchy hierarchy;
        private readonly ProjectInfo projectInfo;
        private ProjectSystemInfoSource source;
        private uint cookie;

        public ProjectHierarchyEventHandler(IVsHierarchy hierarchy, ProjectInfo projectInfo)
        {
            this.hierarchy = hierarchy;
            this.projectInfo = projectInfo;
        }

        public void AdviseEvents(ProjectSystemInfoSource source)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            this.source = source;
            hierarchy.AdviseHierarchyEvents(this, out cookie);
        }

        public int OnItemAdded(uint itemidParent, uint itemidSiblingPrev, uint itemidAdded, bool ensureVisible)
        {
            source?.ProjectItemAdded(projectInfo, hierarchy, itemidParent, itemidSiblingPrev, itemidAdded, ensureVisible);
            return VSConstants.S_OK;
        }

        public int OnItemAdded(uint itemidParent, uint itemidSiblingPrev, uint itemidAdded)
        {
            return OnItemAdded(itemidParent, itemidSiblingPrev, itemidAdded, false);
        }

        public int OnItemsAppended(uint itemidParent)
        {
            source?.ProjectItemsChanged(projectInfo, hierarchy, itemidParent);
            return VSConstants.S_OK;
        }

        public int OnItemDeleted(uint itemid)
        {
            source?.ProjectItemsChanged(projectInfo, hierarchy, itemid);
            return VSConstants.S_OK;
        }

        public int OnPropertyChanged(uint itemid, int propid, uint flags) => VSConstants.S_OK;

        public int OnInvalidateItems(uint itemidParent)
        {
            source?.ProjectItemsChanged(projectInfo, hierarchy, itemidParent);
            return VSConstants.S_OK;
        }

        public int OnInvalidateIcon(IntPtr hicon) => VSConstants.S_OK;

        public void Dispose()
        {
            if (cookie != 0)
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                hierarchy.UnadviseHierarchyEvents(cookie);
                cookie = 0;
            }
        }
    }
}
