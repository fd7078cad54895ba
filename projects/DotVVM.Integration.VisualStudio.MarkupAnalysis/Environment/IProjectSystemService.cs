/*
 * Declares solution and project operations keyed by project unique name, project GUID or file
 * path. File lists, the active document and file existence are synchronous members.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    /// <summary>
    /// Queries and edits the open solution; most methods return tasks because they go through the
    /// IDE's project system.
    /// </summary>
    public interface IProjectSystemService
    {
        string[] GetDotvvmFileFullPaths();
        /// <summary>
        /// Its result type admits a missing project. GetProjectInfoByUniqueNameAsync takes the same
        /// input but declares a non-nullable ProjectInfo.
        /// </summary>
        Task<ProjectInfo?> GetProjectInfoByUniqueName(string projectUniqueName);
        Task<ProjectInfo> GetProjectInfoByUniqueNameAsync(string projectUniqueName);
        Task<ProjectInfo> GetProjectInfoByGuidId(Guid projectGuidId);
        Task<ProjectInfo> GetCurrentProject();
        Task<string[]> GetAllDotvvmFileRelativePaths();
        /// <summary>
        /// Looks up an item by full path. throwOnError stays off unless the caller passes true.
        /// </summary>
        Task<ProjectItemInfo> GetProjectItemInfoByFullPath(string projectFullPath, bool throwOnError = false);
        Task<string> GetCurrentSolutionFileName();
        Task<string> GetCurrentSolutionDirectory();
        bool FileExists(string path);
        Task<ProjectItemInfo[]> GetAllCurentProjectResxFilesAsync();
        Task<ReferenceInfo[]> GetAllProjectReferences(ProjectInfo projectInfo);
        Task<string> TryGetFullPathAsync(ProjectInfo projectInfo);
        DocumentInfo? GetActiveDocument();
        Task<ProjectInfo?> GetProjectByContainedFilePathAsync(string containedFilePath);
        Task ChangeActiveWindowToAsync(string filePath, string viewKind = null);
        ProjectItemInfo[] GetAllDotvvmProjectItems();
        Task EnsureDocumentClosedAsync(string fileFullPath);
        Task<ProjectItemInfo> AddFileToCurrentProjectAsync(string fileFullPath);
        /// <summary>
        /// content and overwrite default to null and false.
        /// </summary>
        Task<ProjectItemInfo> AddFileToProjectAsync(Guid projectGuidId, string fileName, string content = null, bool overwrite = false);
        /// <summary>
        /// Folder names are params, so one call may pass several names or none.
        /// </summary>
        Task<AddFolderResult> AddFoldersToProjectAsync(Guid projectGuidId, params string[] folderNames);
        Task AddDotvvmProjectTypeGuidToProjectFileAsync(Guid projectGuidId);
    }
}
