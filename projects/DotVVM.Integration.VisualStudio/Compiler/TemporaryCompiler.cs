/*
 * Owns a temporary compiler file, its config file and the folder holding them, and deletes all
 * three on Dispose.
 */
using System;
using DotVVM.Integration.VisualStudio.IO;

namespace DotVVM.Integration.VisualStudio.Compiler
{
    public class TemporaryCompiler : IDisposable
    {
        private readonly IFileSystemAccess fileSystemAccess;

        public TemporaryCompiler(IFileSystemAccess fileSystemAccess)
        {
            this.fileSystemAccess = fileSystemAccess;
        }
                
        /// <summary>
        /// These paths are set by the creator after construction; Dispose checks existence first,
        /// so a file that was never written, such as the config for a .NET Core project, is
        /// skipped.
        /// </summary>
        public string FolderParth { get; set; }
        public string CompilerPath { get; set; }
        public string AppConfigLocation { get; set; }

        /// <summary>
        /// Deletes the files before the folder, each in its own try block so a failure on one still
        /// lets the others run. Dispose itself never throws, and calling it again finds nothing
        /// left to delete.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (fileSystemAccess.FileExists(CompilerPath))
                {
                    fileSystemAccess.DeleteFile(CompilerPath);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (fileSystemAccess.FileExists(AppConfigLocation))
                {
                    fileSystemAccess.DeleteFile(AppConfigLocation);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (fileSystemAccess.DirectoryExists(FolderParth))
                {
                    fileSystemAccess.DeleteDirectory(FolderParth, recursive: true);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
