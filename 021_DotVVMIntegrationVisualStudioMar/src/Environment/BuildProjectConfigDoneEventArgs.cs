using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    /// <summary>
    /// Event args for the Project config building event.
    /// </summary>
    public class BuildProjectConfigDoneEventArgs
    {
        /// <summary>
        /// Gets or sets the project name.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// Build configuration of the project that was built.
        /// </summary>
        public string ProjectConfig { get; set; }
        
        /// <summary>
        /// Target platform used for the build.
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Solution-level configuration the build ran under.
        /// </summary>
        public string SolutionConfig { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the project config was built successfully.
        /// </summary>
        public bool Success { get; set; }
    }
}
