/*
 * Exception for a failed preference write that records which storage type and file path were
 * involved.
 */
using System;
using DotVVM.Integration.VisualStudio.ProjectSystem.SolutionStorage;

namespace DotVVM.Integration.VisualStudio.ProjectSystem.Exceptions
{
    public class PreferenceSavingFailedException : Exception
    {
        public string FilePath { get; }
        public PreferencesStorageType PreferencesStorageType { get; }

        public PreferenceSavingFailedException(PreferencesStorageType type, string path, string message) : base(message)
        {
            PreferencesStorageType = type;
            FilePath = path;
        }
        /// <summary>
        /// PreferencesStorage uses this overload to keep the serialization or file write failure as
        /// the inner exception.
        /// </summary>
        public PreferenceSavingFailedException(PreferencesStorageType type, string path, string message, Exception innerException) : base(message, innerException)
        {
            PreferencesStorageType = type;
            FilePath = path;
        }
    }
}
