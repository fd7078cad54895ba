/*
 * Exception whose message names the file path that already exists; the path is not kept as a
 * separate property.
 */
using Newtonsoft.Json;
using System;

namespace DotVVM.Integration.VisualStudio.ProjectSystem.Exceptions
{
    [Serializable]
    public class FileAlreadyExistsException : Exception
    {
        public FileAlreadyExistsException(string filePath)
            : base($"File: {filePath} already exists.")
        {
        }
    }
}
