/*
 * Bundles what markup analysis of one file needs: its names, the Roslyn project with its solution
 * and workspace, the DotVVM configuration, a control resolver, a design-time tree and the
 * processed-files cache. The syntax tree, tokens and node list are not held here but fetched from
 * the cache by file name on each access.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense
{
    public class DothtmlFileContext
    {
        public DothtmlFileContext(string fileName, string projectFileName, Project project, DotvvmConfiguration configuration,
            DesignTimeControlResolver controlResolver, DesignTimeTree controlTree, IProcessedFilesCache processedFilesCache)
        {
            FileName = fileName;
            ProjectFileName = projectFileName;
            RoslynProject = project;
            // The null-conditional chain makes a null project give a null solution and workspace
            // instead of throwing.
            RoslynSolution = project?.Solution;
            RoslynWorkspace = project?.Solution?.Workspace;
            Configuration = configuration;
            ProcessedFilesCache = processedFilesCache;
            ControlResolver = controlResolver;
            DesignTimeTree = controlTree;
        }

        /// <summary>
        /// ControlResolver must be non-null, since it is dereferenced once the first three checks
        /// pass.
        /// </summary>
        public bool IsEverythingOk =>
         RoslynProject != null &&
         Configuration != null &&
         DesignTimeTree != null &&
         ControlResolver.IsDotvvmReferenced();

        public string FileName { get; }
        public string ProjectFileName { get; }

        public IProcessedFilesCache ProcessedFilesCache { get;  }

        public Workspace RoslynWorkspace { get;  }
        public Solution RoslynSolution { get;  }
        public Project RoslynProject { get;  }
        public DotvvmConfiguration Configuration { get;  }

        public DesignTimeControlResolver ControlResolver { get;  }
        public DesignTimeTree DesignTimeTree { get; }

        public DothtmlRootNode SyntaxTree => ProcessedFilesCache.GetSyntaxTree(FileName);

        /// <summary>
        /// The cast throws InvalidCastException if the cache returns an object that does not
        /// implement IList.
        /// </summary>
        public IList<DothtmlToken> Tokens => (IList<DothtmlToken>)ProcessedFilesCache.GetTokens(FileName);

        public IList<DothtmlNode> SyntaxTreeNodes => ProcessedFilesCache.GetSyntaxTreeNodes(FileName);
    }
}
