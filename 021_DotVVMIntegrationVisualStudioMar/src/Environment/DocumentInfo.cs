/*
 * Immutable pair of a document's path and full name, both fixed by the constructor.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class DocumentInfo
    {
        public DocumentInfo(string path, string fullName)
        {
            Path = path;
            FullName = fullName;
        }

        public string Path { get; }
        public string FullName { get; }
    }
}
