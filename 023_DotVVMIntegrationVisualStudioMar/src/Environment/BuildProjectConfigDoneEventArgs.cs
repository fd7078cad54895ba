/*
 * A plain data holder for a project name, the project and solution configurations, the platform
 * and a success flag, all settable after construction.
 */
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
