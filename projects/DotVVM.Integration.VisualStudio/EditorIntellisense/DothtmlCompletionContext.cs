/*
 * Gives completion requests a context type of their own, with every argument passed unchanged to
 * DothtmlEditorContext.
 */
using DotVVM.Integration.VisualStudio.Common.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Framework.Configuration;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.LanguageServices;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    public class DothtmlCompletionContext : DothtmlEditorContext
    {
        /// <summary>
        /// Position is the caret offset in the markup where completion was requested. Project,
        /// configuration, resolver and type finder should describe the same project so that
        /// suggestions match.
        /// </summary>
        public DothtmlCompletionContext(string markupFileName, string projectFileName, int position, Microsoft.CodeAnalysis.Project project, DotvvmConfiguration configuration, DesignTimeControlResolver controlResolver, CompilationTypeFinder typeFinder, DesignTimeTree designTimeTree, IProcessedFilesCache cache)
            : base(markupFileName, projectFileName, position, project, configuration, controlResolver, typeFinder, designTimeTree, cache)
        { }
    }
}
