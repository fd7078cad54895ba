/*
 * Plain data shapes for what a view compilation yields: per-file results keyed by a string, the
 * generated assembly paths and the framework configuration. Per-file control info and error lists
 * start empty, so readers can enumerate them without null checks.
 */
using System.Collections.Generic;
using DotVVM.Framework.Configuration;

namespace DotVVM.Integration.VisualStudio.Compiler
{
    public class CompilationOutput
    {
        public Dictionary<string, FileCompilationOutput> Files { get; set; }

        public string GeneratedViewsAssemblyPath { get; set; }
        public string GeneratedBindingsAssemblyPath { get; set; }

        public DotvvmConfiguration Configuration { get; set; }
    }

    public class FileCompilationOutput
    {
        public Dictionary<int, ControlCompilationInfo> Controls { get; set; } = new Dictionary<int, ControlCompilationInfo>();
        public List<DotVVM.Framework.Compilation.DotvvmCompilationException> Errors { get; set; } = new List<DotVVM.Framework.Compilation.DotvvmCompilationException>();
    }

    public class ControlCompilationInfo
    {
        public string DataContext { get; set; }
    }
}
