using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense
{
    /// <summary>
    /// Contains contextual information about the dothtml file.
    /// </summary>
    public class DothtmlFileContext
    {
        /// <summary>
        /// Gets whether all the features needed by features have been computed.
        /// </summary>
        public bool IsEverythingOk => this.RoslynProject != null && this.Configuration != null && this.DesignTimeTree != null && (this.TypeFinder?.IsDotvvmReferenced() ?? false);

        /// <summary>
        /// Get the name of the DotHTML file.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Get the name of the CSPROJ of the DotHTML file.
        /// </summary>
        public string ProjectFileName { get; }

        /// <summary>
        /// Get the dothtml compilation cache.
        /// </summary>
        public IProcessedFilesCache ProcessedFilesCache { get; }

        /// <summary>
        /// Get the roslyn workspace.
        /// </summary>
        public Workspace RoslynWorkspace { get; }

        /// <summary>
        /// Get the roslyn solution.
        /// </summary>
        public Solution RoslynSolution { get; }

        /// <summary>
        /// Get the roslyn project.
        /// </summary>
        public Project RoslynProject { get; }

        /// <summary>
        /// Get the DotVVM configuration.
        /// </summary>
        public DotvvmConfiguration Configuration { get; }

        /// <summary>
        /// Get the design time control resolver.
        /// </summary>
        public DesignTimeControlResolver ControlResolver { get; }

        /// <summary>
        /// Provides convenient functions for working with CompilationService code.
        /// </summary>
        public CompilationTypeFinder TypeFinder { get; }

        /// <summary>
        /// Contains the DotVVM control tree.
        /// </summary>
        public DesignTimeTree? DesignTimeTree { get; }

        /// <summary>
        /// Get the syntax tree of the DotHTML file.
        /// </summary>
        public DothtmlRootNode SyntaxTree => this.ProcessedFilesCache.GetSyntaxTree(FileName);

        /// <summary>
        /// Get the tokens inside the DotHTML file.
        /// </summary>
        public IList<DothtmlToken> Tokens => this.ProcessedFilesCache.GetTokens(FileName);

        /// <summary>
        /// Get the syntax tree nodes inside the DotHTML file.
        /// </summary>
        public IList<DothtmlNode> SyntaxTreeNodes => this.ProcessedFilesCache.GetSyntaxTreeNodes(FileName);

        /// <summary>
        /// Constructs a contextual information about the dothtml file.
        /// </summary>
        public DothtmlFileContext(string fileName, string projectFileName, Project? project, DotvvmConfiguration? configuration, DesignTimeControlResolver controlResolver, CompilationTypeFinder typeFinder, DesignTimeTree? designTimeTree, IProcessedFilesCache cache)
        {
            // FileName is the key for every cache lookup. SyntaxTree, Tokens and SyntaxTreeNodes
            // are read from the cache on each access and are not stored.
            this.FileName = fileName;
            this.ProjectFileName = projectFileName;
            // A null project leaves RoslynSolution and RoslynWorkspace null as well, through the
            // null-conditional chain, and makes IsEverythingOk false.
            this.RoslynProject = project;
            this.RoslynSolution = project?.Solution;
            this.RoslynWorkspace = project?.Solution?.Workspace;
            // A null configuration also makes IsEverythingOk false.
            this.Configuration = configuration;
            // Tokens casts this cache's GetTokens result to IList, so that result must be a list
            // or the property throws InvalidCastException.
            this.ProcessedFilesCache = cache;
            this.ControlResolver = controlResolver;
            this.TypeFinder = typeFinder;
            // IsEverythingOk requires this tree to be non-null and TypeFinder to report that
            // DotVVM is referenced.
            this.DesignTimeTree = designTimeTree;
        }
    }
}
