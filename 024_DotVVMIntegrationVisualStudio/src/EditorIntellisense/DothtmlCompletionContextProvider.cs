/*
 * Builds the context objects that DotHTML editor features consume: a file context for a text
 * buffer or a file name, an editor context for a text view, and a completion context for an
 * IntelliSense session. Each variant follows the same path. It finds the containing project
 * through IProjectSystemService and maps it to a Roslyn project. It then gathers the DotVVM
 * configuration, control resolver, design-time control tree and ProcessedFilesCache from the
 * shared DesignTimeResolverProvider. The buffer, view and session variants first refresh the cache
 * entry for their buffer. The class can be imported under its own type or under either provider
 * interface.
 */
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.FileCache;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.Services;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using JetBrains.Annotations;
using Microsoft.Html.Core.Tree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using Microsoft.CodeAnalysis.Text;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.VisualStudio;
using ProjectInfo = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.ProjectInfo;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    [Export]
    [Export(typeof(IDothtmlCompletionContextProvider))]
    [Export(typeof(IDothtmlFileContextProvider))]
    public class DothtmlCompletionContextProvider : IDothtmlCompletionContextProvider, IDothtmlFileContextProvider
    {
        /// <summary>
        /// Set once by MEF through the importing constructor. The resolver provider supplies the
        /// configuration, resolvers, trees, Roslyn workspace and shared file cache.
        /// </summary>
        public DesignTimeResolverProvider DesignTimeResolverProvider { get; }
        public IGlyphService GlyphService { get; }
        public IProjectSystemService ProjectSystemService { get; }

        [ImportingConstructor]
        public DothtmlCompletionContextProvider(DesignTimeResolverProvider resolverProvider, IGlyphService glyphService, IProjectSystemService projectSystemService)
        {
            this.DesignTimeResolverProvider = resolverProvider;
            this.GlyphService = glyphService;
            this.ProjectSystemService = projectSystemService;
        }

        /// <summary>
        /// Context for a buffer with no view or cursor: the project is looked up by the buffer's
        /// file path, and the control tree is built from the buffer itself.
        /// </summary>
        public DothtmlFileContext GetContext(ITextBuffer textBuffer)
        {
            var fileName = textBuffer.GetFileName();

            // Registers or refreshes this buffer in the shared ProcessedFilesCache, and that same
            // cache instance is then passed into the context.
            DesignTimeResolverProvider.ProcessedFilesCache.AddOrUpdateFileCache(textBuffer);

            var projectInfo = ProjectSystemService.GetProjectByContainedFilePath(fileName);
            return new DothtmlFileContext(
                fileName,
                projectInfo?.FileName,
                GetRoslynProjectOrDefault(projectInfo),
                DesignTimeResolverProvider.ConfigurationProvider.GetConfiguration(projectInfo),
                DesignTimeResolverProvider.GetControlResolver(fileName),
                DesignTimeResolverProvider.ControlTreeFromTextBuffer(textBuffer),
                DesignTimeResolverProvider.ProcessedFilesCache);
        }

        /// <summary>
        /// Works from a file name alone: it needs no text buffer, skips AddOrUpdateFileCache, and
        /// creates a new DesignTimeTree over the shared cache instead of taking an open buffer's
        /// tree.
        /// </summary>
        public DothtmlFileContext GetContextUncached(string fileName)
        {
            var projectInfo = ProjectSystemService.GetProjectByContainedFilePath(fileName);
            return new DothtmlFileContext(
                fileName,
                projectInfo?.FileName,
                GetRoslynProjectOrDefault(projectInfo),
                DesignTimeResolverProvider.ConfigurationProvider.GetConfiguration(projectInfo),
                DesignTimeResolverProvider.GetControlResolver(fileName),
                new DesignTimeTree(fileName, DesignTimeResolverProvider.ProcessedFilesCache, DesignTimeResolverProvider),
                DesignTimeResolverProvider.ProcessedFilesCache);
        }

        /// <summary>
        /// The interface overload forwards with no cursor position and no buffer, so both fall back
        /// to the text view's own caret and buffer.
        /// </summary>
        DothtmlEditorContext IDothtmlCompletionContextProvider.GetContext(ITextView textView) => GetContext(textView);

        /// <summary>
        /// Passing textBuffer lets a caller refresh the cache and find the project through a buffer
        /// other than the view's, but the file name and control tree still come from textView.
        /// </summary>
        public DothtmlEditorContext GetContext(ITextView textView, int? cursorPosition = null, ITextBuffer textBuffer = null)
        {
            if (textBuffer == null)
                textBuffer = textView.TextBuffer;

            var fileName = textView.GetFileName();

            DesignTimeResolverProvider.ProcessedFilesCache.AddOrUpdateFileCache(textBuffer);

            // Unlike the buffer and file name variants, the project is found from the buffer
            // object rather than from its path.
            var projectInfo = ProjectSystemService.GetContainingFileProject(textBuffer);
            return new DothtmlEditorContext(
                fileName,
                projectInfo?.FileName,
                cursorPosition ?? textView.GetCursorPosition(),
                GetRoslynProjectOrDefault(projectInfo),
                DesignTimeResolverProvider.ConfigurationProvider.GetConfiguration(projectInfo),
                DesignTimeResolverProvider.GetControlResolver(fileName),
                DesignTimeResolverProvider.ControlTreeFromTextView(textView),
                DesignTimeResolverProvider.ProcessedFilesCache);
        }

        /// <summary>
        /// Completion variant: the buffer and file name come from the session and the tree from the
        /// session's text view, and the glyph service is also handed to the context.
        /// </summary>
        public DothtmlCompletionContext GetContext(ICompletionSession session)
        {
            var textBuffer = session.GetTextBuffer();
            var fileName = session.GetCurrentFileName();

            DesignTimeResolverProvider.ProcessedFilesCache.AddOrUpdateFileCache(textBuffer);

            var projectInfo = ProjectSystemService.GetContainingFileProject(textBuffer);
            return new DothtmlCompletionContext(
                fileName,
                projectInfo?.FileName,
                session,
                GetRoslynProjectOrDefault(projectInfo),
                DesignTimeResolverProvider.ConfigurationProvider.GetConfiguration(projectInfo),
                DesignTimeResolverProvider.GetControlResolver(fileName),
                DesignTimeResolverProvider.ControlTreeFromTextView(session.TextView),
                DesignTimeResolverProvider.ProcessedFilesCache,
                GlyphService);
        }

        /// <summary>
        /// Maps the project-system entry to the Roslyn project with the same full path in the
        /// resolver provider's workspace; a null entry short-circuits to null.
        /// </summary>
        Project GetRoslynProjectOrDefault([CanBeNull] ProjectInfo project)
        {
            if (project == null) return null;

            return DesignTimeResolverProvider.Workspace.GetRoslynProject(project.FullName);
        }
    }
}
