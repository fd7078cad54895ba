/*
 * Carries the outcome of building one project configuration: project name, project and solution
 * configuration, platform, and whether it succeeded.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class BuildProjectConfigDoneEventArgs
    {
        public string ProjectName { get; set; }
        public string ProjectConfig { get; set; }
        public string Platform { get; set; }
        public string SolutionConfig { get; set; }
        public bool Success { get; set; }
    }

}
