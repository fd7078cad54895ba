using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    /// <summary>
    /// Cached view of the loaded solution: projects, their items and the active document.
    /// </summary>
    public interface IProjectSystemInfoSource
    {
        Task<ProjectInfo> GetProjectByUniqueName(string uniqueName);

        Task<ProjectInfo> GetProjectByGuidId(Guid projectGuidId);

        ProjectItemInfo? GetProjectItemByFullPath(string fullFilePath);

        IEnumerable<ProjectItemInfo> GetAllProjectItems();

        DocumentInfo? GetActiveDocument();

        SolutionInfo? GetSolution();
    }
}
