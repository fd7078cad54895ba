/*
 * Holds the state for one completion request: the shared editor context built from file names,
 * project, configuration, resolver, tree and cache. The cursor position passed to it is read from
 * the session at construction. The completion session and glyph service are kept alongside.
 */
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    public class DothtmlCompletionContext : DothtmlEditorContext
    {
        public DothtmlCompletionContext(string markupFileName, string projectFileName, ICompletionSession session, Project project,
            DotvvmConfiguration configuration, DesignTimeControlResolver controlResolver, DesignTimeTree controlTree,
            IProcessedFilesCache processedFilesCache, IGlyphService glyphService)
            : base(markupFileName, projectFileName, session.GetCurrentCursorPosition(), project, configuration, controlResolver, controlTree, processedFilesCache)
        {
            CompletionSession = session;
            GlyphService = glyphService;
        }

        public IGlyphService GlyphService { get; private set; }

        /// <summary>
        /// Unlike GlyphService, the session has a public setter. Assigning a new session does not
        /// re-send any cursor position to the base constructor.
        /// </summary>
        public ICompletionSession CompletionSession { get; set; }
    }
}
