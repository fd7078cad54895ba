using System.Collections.Generic;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    /// <summary>
    /// Queries and edits the open solution; the methods return tasks because they go through the
    /// IDE's project system.
    /// </summary>
    public interface IProjectSystemService
    {
        Task<IReadOnlyList<string>> GetDotvvmFileFullPathsAsync();
        Task<ProjectInfo> GetProjectInfoByUniqueNameAsync(string projectUniqueName);
        Task<ProjectInfo> GetCurrentProjectAsync();
        Task<IEnumerable<string>> GetAllDotvvmFileRelativePathsAsync();
        /// <summary>
        /// With throwOnError left false, a missing item is reported by the return value rather than
        /// by an exception.
        /// </summary>
        Task<ProjectItemInfo> GetProjectItemInfoByFullPathAsync(string projectFullPath, bool throwOnError = false);
        /// <summary>
        /// Matching by plain name is ambiguous when projects share a name or sit in solution
        /// folders; look projects up by unique name instead.
        /// </summary>
        [System.Obsolete("This method does not work if project is in folder or there are multiple projects of the same name in one solution. Use GetProjectInfoByUniqueNameAsync")]
        Task<ProjectInfo> GetProjectInfoByNameAsync(string projectName, bool throwOnError = false);
        Task<IEnumerable<ProjectInfo>> GetAllCurrentProjectInfosAsync();
        Task<string> GetCurrentSolutionFileNameAsync();
        Task<string> GetCurrentSolutionDirectoryAsync();
        /// <summary>
        /// The only synchronous member, so it can be called without awaiting.
        /// </summary>
        bool FileExists(string path);
        Task<IEnumerable<ProjectItemInfo>> GetAllCurentProjectResxFilesAsync();
        Task<IEnumerable<ReferenceInfo>> GetAllProjectReferencesAsync(ProjectInfo projectInfo);
        Task<string> TryGetFullPathAsync(ProjectInfo projectInfo);
        Task<DocumentInfo> GetActiveDocumentAsync();
        Task<ProjectInfo> GetProjectByContainedFilePathAsync(string containedFilePath);
        Task ChangeActiveWindowToAsync(string filePath, string viewKind = null);
        Task<IEnumerable<ProjectItemInfo>> GetAllDotvvmProjectItemsAsync();
        Task EnsureDocumentClosedAsync(string fileFullPath);
        Task<ProjectItemInfo> AddFileToCurrentProjectAsync(string fileName);
        Task AddCSharpFileToCurrectProjectAsync(string fileName);
        /// <summary>
        /// content defaults to null and overwrite to false, so an existing file is not replaced
        /// unless overwrite is asked for.
        /// </summary>
        Task<ProjectItemInfo> AddFileToProjectAsync(string projectUniqueName, string fileName, string content = null, bool overwrite = false);
        Task<ProjectInfo> GetSelectedProjectInfoAsync();
        /// <summary>
        /// Takes any number of folders in one call and reports the outcome as one combined result.
        /// </summary>
        Task<AddFolderResult> AddFoldersToProjectAsync(string projectUniqueName, params string[] folderNames);
        Task<IEnumerable<ProjectItemInfo>> GetAllProjectItemsAsync(string projectUniqueName);
        Task AddDotvvmProjectTypeGuidToProjectFileAsync(string projectUniqueName);
    }
}
