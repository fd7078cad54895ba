/*
 * Exception types for the preference and file layers: one records which storage kind and file path
 * failed to save, and the other reports that a file already exists.
 */
using System;
using DotVVM.Integration.VisualStudio.ProjectSystem.SolutionStorage;

namespace DotVVM.Integration.VisualStudio.ProjectSystem.Exceptions
{
    public class PreferenceSavingFailedException : Exception
    {
        /// <summary>
        /// Both constructors set FilePath and PreferencesStorageType, so a handler can tell which
        /// storage kind and which path failed.
        /// </summary>
        public string FilePath { get; }
        public PreferencesStorageType PreferencesStorageType { get; }

        public PreferenceSavingFailedException(PreferencesStorageType type, string path, string message) : base(message)
        {
            PreferencesStorageType = type;
            FilePath = path;
        }

        public PreferenceSavingFailedException(PreferencesStorageType type, string path, string message, Exception innerException) : base(message, innerException)
        {
            PreferencesStorageType = type;
            FilePath = path;
        }
    }

    [Serializable]
    public class FileAlreadyExistsException : Exception
    {
        /// <summary>
        /// The path is written into the message, so callers get it only as text.
        /// </summary>
        public FileAlreadyExistsException(string filePath) : base($"File: {filePath} already exists.")
        {
        }
    }
}
