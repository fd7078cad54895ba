/*
 * Queries and changes the IDE project system. It finds projects, items, references and documents
 * by name or path, reports where the solution is, and can add files, close documents or switch the
 * active window.
 */
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public interface IProjectSystemService
    {
        IReadOnlyList<string> GetDotvvmFileFullPaths();
        ProjectInfo GetProjectInfoByUniqueName(string projectUniqueName);
        ProjectInfo GetCurrentProject();
        IEnumerable<string> GetAllDotvvmFileRelativePaths();
        /// <summary>
        /// throwOnError, here and on GetProjectInfoByName, is false unless the caller passes true.
        /// </summary>
        ProjectItemInfo GetProjectItemInfoByFullPath(string projectFullPath, bool throwOnError = false);
        ProjectInfo GetProjectInfoByName(string projectName, bool throwOnError = false);
        IEnumerable<ProjectInfo> GetAllCurrentProjectInfos();
        string GetCurrentSolutionFileName();
        string GetCurrentSolutionDirectory();
        bool FileExists(string path);
        IEnumerable<ProjectItemInfo> GetAllCurentProjectResxFiles();
        IEnumerable<ReferenceInfo> GetAllProjectReferences(ProjectInfo projectInfo);
        string TryGetFullPath(ProjectInfo projectInfo);
        DocumentInfo GetActiveDocument();
        ProjectInfo GetProjectByContainedFilePath(string containedFilePath);
        /// <summary>
        /// viewKind is optional and defaults to null.
        /// </summary>
        void ChangeActiveWindowTo(string filePath, string viewKind = null);
        IEnumerable<ProjectItemInfo> GetAllDotvvmProjectItems();
        void EnsureDocumentClosed(string fileFullPath);
        /// <summary>
        /// Unlike AddCSharpFileToCurrectProject, this returns the ProjectItemInfo of the added
        /// file.
        /// </summary>
        ProjectItemInfo AddFileToCurrentProject(string fileName);
        void AddCSharpFileToCurrectProject(string fileName);
    }
}
