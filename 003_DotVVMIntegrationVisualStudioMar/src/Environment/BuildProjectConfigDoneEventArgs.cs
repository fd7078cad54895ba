/*
 * Carries a build's solution configuration, project configuration, project name, platform and
 * success flag; every property is settable and SolutionConfig starts null.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class BuildProjectConfigDoneEventArgs
    {
        public string SolutionConfig { get; set; } = null;
        public string ProjectConfig { get; set; }
        public string ProjectName { get; set; }
        public string Platform { get; set; }
        public bool Success { get; set; }
    }
}
