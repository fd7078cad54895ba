/*
 * Builds the context objects that DotHTML editor tooling works from: file name, containing
 * project, Roslyn project, DotVVM configuration, control resolver, control tree and the shared
 * processed-files cache. It can start from a text buffer, a bare file path, a text view or a
 * completion session. The buffer, view and session overloads first refresh the cache from the
 * buffer. Each overload then awaits the project, resolver and configuration in that order and
 * passes them into the matching context type. The path-only overload skips the cache refresh and
 * builds a new DesignTimeTree instead of taking the tree from an open editor.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    /// <summary>
    /// Exported three ways so a consumer can import the concrete class, as AttributeCompletion
    /// does, or one of the two interfaces, as AttributeValueCompletion does with
    /// IDothtmlCompletionContextProvider.
    /// </summary>
    [Export]
    [Export(typeof(IDothtmlFileContextProvider))]
    [Export(typeof(IDothtmlCompletionContextProvider))]
    public class DothtmlCompletionContextProvider : IDothtmlCompletionContextProvider, IDothtmlFileContextProvider
    {
        /// <summary>
        /// Every method reads several things through this provider: ProcessedFilesCache,
        /// ConfigurationProvider, Workspace, the resolver lookup and the control-tree builders.
        /// </summary>
        public DesignTimeResolverProvider DesignTimeResolverProvider { get; }
        /// <summary>
        /// Used only by the completion-session overload, which hands it on to
        /// DothtmlCompletionContext.
        /// </summary>
        public IGlyphService GlyphService { get; }
        
        public IProjectSystemService ProjectSystemService { get; }

        [ImportingConstructor]
        public DothtmlCompletionContextProvider(DesignTimeResolverProvider resolverProvider, IGlyphService glyphService, IProjectSystemService projectSystemService)
        {
            DesignTimeResolverProvider = resolverProvider;
            GlyphService = glyphService;
            ProjectSystemService = projectSystemService;
        }

        public async Task<DothtmlFileContext> GetContextAsync(ITextBuffer textBuffer)
        {
            using (var t = Profiler.Track() )
            {
                string fileName = textBuffer.GetFileName();
                // Refreshes the shared cache from the buffer before any lookup, and the same cache
                // instance is then stored in the returned context.
                DesignTimeResolverProvider.ProcessedFilesCache.AddOrUpdateFileCache(textBuffer);

                // The project can be null for a file outside any project. Both project?.FileName
                // and GetRoslynProjectOrDefault accept that and yield null in the context.
                ProjectInfo project = await ProjectSystemService.GetProjectByContainedFilePathAsync(fileName);
                DesignTimeControlResolver resolver = await DesignTimeResolverProvider.GetControlResolverAsync(fileName);
                DotvvmConfiguration config = await DesignTimeResolverProvider.ConfigurationProvider.GetConfigurationAsync(project);

                return new DothtmlFileContext(fileName, project?.FileName, GetRoslynProjectOrDefault(project), config, resolver,
                    DesignTimeResolverProvider.ControlTreeFromTextBuffer(textBuffer), DesignTimeResolverProvider.ProcessedFilesCache);
            }
        }

        /// <summary>
        /// Needs only a path, no buffer. The tree is a fresh DesignTimeTree over the cache and
        /// provider, and the cache is not refreshed for this file first.
        /// </summary>
        public async Task<DothtmlFileContext> GetContextUncachedAsync(string fileName)
        {
            using (var t = Profiler.Track())
            {
                DesignTimeTree tree = new DesignTimeTree(fileName, DesignTimeResolverProvider.ProcessedFilesCache, DesignTimeResolverProvider);
                ProjectInfo project = await ProjectSystemService.GetProjectByContainedFilePathAsync(fileName);
                DesignTimeControlResolver resolver = await DesignTimeResolverProvider.GetControlResolverAsync(fileName);
                DotvvmConfiguration config = await DesignTimeResolverProvider.ConfigurationProvider.GetConfigurationAsync(project);
                return new DothtmlFileContext(fileName, project?.FileName, GetRoslynProjectOrDefault(project), config, resolver,
                    tree, DesignTimeResolverProvider.ProcessedFilesCache);
            }
        }

        /// <summary>
        /// The interface method forwards with no cursor and no buffer, so the defaults below apply:
        /// the view's own buffer and its caret position.
        /// </summary>
        Task<DothtmlEditorContext> IDothtmlCompletionContextProvider.GetContextAsync(ITextView textView)
        {
            return GetContextAsync(textView, null, null);
        }
        /// <summary>
        /// When a separate buffer is passed, only the cache refresh and the project lookup use it.
        /// The file name, the control tree and the default cursor position still come from the
        /// view.
        /// </summary>
        public async Task<DothtmlEditorContext> GetContextAsync(ITextView textView, int? cursorPosition = null, ITextBuffer textBuffer = null)
        {
            using (var t = Profiler.Track())
            {
                if (textBuffer == null)
                    textBuffer = textView.TextBuffer;
                string fileName = textView.GetFileName();
                DesignTimeResolverProvider.ProcessedFilesCache.AddOrUpdateFileCache(textBuffer);

                // Here the project is found from the buffer, unlike the file-based overloads,
                // which look it up by contained file path.
                ProjectInfo project = await ProjectSystemService.GetContainingFileProjectAsync(textBuffer);
                DesignTimeControlResolver resolver = await DesignTimeResolverProvider.GetControlResolverAsync(fileName);
                DotvvmConfiguration config = await DesignTimeResolverProvider.ConfigurationProvider.GetConfigurationAsync(project);

                return new DothtmlEditorContext(fileName, project?.FileName, cursorPosition ?? textView.GetCursorPosition(), GetRoslynProjectOrDefault(project), 
                    config, resolver, DesignTimeResolverProvider.ControlTreeFromTextView(textView), DesignTimeResolverProvider.ProcessedFilesCache);
            }
        }

        /// <summary>
        /// The buffer and file name come from the session. The control tree is taken from the
        /// session's text view, and the glyph service is passed along so completion items can get
        /// icons.
        /// </summary>
        public async Task<DothtmlCompletionContext> GetContextAsync(ICompletionSession session)
        {
            using (var t = Profiler.Track())
            {
                var textBuffer = session.GetTextBuffer();
                var fileName = session.GetCurrentFileName();
                DesignTimeResolverProvider.ProcessedFilesCache.AddOrUpdateFileCache(textBuffer);

                ProjectInfo project = await ProjectSystemService.GetContainingFileProjectAsync(textBuffer);
                DesignTimeControlResolver resolver = await DesignTimeResolverProvider.GetControlResolverAsync(fileName);
                DotvvmConfiguration config = await DesignTimeResolverProvider.ConfigurationProvider.GetConfigurationAsync(project);

                return new DothtmlCompletionContext(fileName, project?.FileName, session, GetRoslynProjectOrDefault(project), config, resolver,
                    DesignTimeResolverProvider.ControlTreeFromTextView(session.TextView), DesignTimeResolverProvider.ProcessedFilesCache, GlyphService);
            }
        }
        /// <summary>
        /// Maps a project to its Roslyn project by FullName through the workspace, while the
        /// contexts themselves receive project.FileName. A null project short-circuits to null
        /// without touching the workspace.
        /// </summary>
        private Project GetRoslynProjectOrDefault(ProjectInfo project)
        {
            if (project == null) return null;
            return DesignTimeResolverProvider.Workspace.GetRoslynProject(project.FullName);
        }
    }
}
