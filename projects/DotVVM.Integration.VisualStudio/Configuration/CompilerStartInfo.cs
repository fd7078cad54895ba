/*
 * Settable holder for a compiler path, dependency paths, a .NET Core flag and a working directory.
 */
namespace DotVVM.Integration.VisualStudio.Configuration
{
    public class CompilerStartInfo
    {
        public string CompilerPath { get; set; }
        public string[] DependencyPaths { get; set; }
        public bool IsDotnetCore { get; set; }
        public string WorkingDirectory { get; set; }

    }
}
