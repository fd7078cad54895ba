/*
 * Immutable record of a reference's name, path and version strings, all set by the constructor and
 * never changed afterwards.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class ReferenceInfo
    {
        public ReferenceInfo(string name, string path, string version)
        {
            Name = name;
            Path = path;
            Version = version;
        }

        public string Name { get; }
        public string Path { get; }
        public string Version { get; }
    }
}
