/*
 * MEF-exported factory that hands out a CompilationRunner per project, giving each the same
 * imported temporary-compiler provider, compiler path resolver and logger. Because a runner fixes
 * its project at construction, callers come back here for each project they compile.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.BindingRedirects;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.Compiler
{
    [Export(typeof(ICompilationRunnerProvider))]
    public class CompilationRunnerProvider : ICompilationRunnerProvider
    {
        private readonly ITemporaryCompilerProvider temporaryCompilerProvider;
        private readonly IDotvvmCompilerPathResolver dotvvmCompilerPathResolver;
        private readonly ICompilerLogger logger;

        [ImportingConstructor]
        public CompilationRunnerProvider(
            ITemporaryCompilerProvider temporaryCompilerProvider,
            IDotvvmCompilerPathResolver dotvvmCompilerPathResolver, ICompilerLogger logger)
        {
            this.temporaryCompilerProvider = temporaryCompilerProvider;
            this.dotvvmCompilerPathResolver = dotvvmCompilerPathResolver;
            this.logger = logger;
        }

        public ICompilationRunner CreateCompilationRunner(ProjectInfo project)
        {            
            // Logged at debug level; nothing is cached, so every call returns a new runner
            // instance.
            logger.LogDebug("Creating compilation runner for project " + project.Name);
            return new CompilationRunner(temporaryCompilerProvider, dotvvmCompilerPathResolver, logger, project);
        }
    }
}
