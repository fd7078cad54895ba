/*
 * Builds the context objects that DotVVM editor features work from, for a whole file, an editor
 * view or a single snapshot point. Each public GetContextAsync overload follows the same path. It
 * updates the processed-files cache from the buffer, finds the containing project and awaits the
 * control resolver for the file name. It then packs the Roslyn project, the DotVVM configuration,
 * the resolver's type finder, a design-time tree and the shared cache into a new context.
 * GetContextUncachedAsync works from a file name alone, and GetDotvvmSyntexContext reads the
 * token, binding and directive at a position straight from the cache.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using ProjectInfo = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.ProjectInfo;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    /// <summary>
    /// Exported under its own type as well as under both interface contracts, so importers can ask
    /// for the concrete class or for either interface.
    /// </summary>
    [Export]
    [Export(typeof(IDothtmlFileContextProvider))]
    [Export(typeof(IDothtmlCompletionContextProvider))]
    public class DothtmlCompletionContextProvider : IDothtmlCompletionContextProvider, IDothtmlFileContextProvider
    {
        public DesignTimeResolverProvider DesignTimeResolverProvider { get; }
        public IGlyphService GlyphService { get; }
        public IProjectSystemService ProjectSystemService { get; }

        [ImportingConstructor]
        public DothtmlCompletionContextProvider(DesignTimeResolverProvider resolverProvider, IGlyphService glyphService, IProjectSystemService projectSystemService)
        {
            DesignTimeResolverProvider = resolverProvider;
            GlyphService = glyphService;
            this.ProjectSystemService = projectSystemService;
        }

        /// <summary>
        /// Builds a file-level context for a buffer; unlike the view overload it carries no cursor
        /// position, and it finds the project by file path rather than from the buffer.
        /// </summary>
        public async Task<DothtmlFileContext> GetContextAsync(ITextBuffer textBuffer)
        {
            var fileName = textBuffer.GetFileName();
            // The buffer's cache entry is updated first, and the same cache is passed into the
            // context; GetDotvvmSyntexContext never updates it and reads from this same cache.
            DesignTimeResolverProvider.ProcessedFilesCache.AddOrUpdateFileCache(textBuffer);
            var project = await ProjectSystemService.GetProjectByContainedFilePathAsync(fileName);
            var resolver = await DesignTimeResolverProvider.GetControlResolverAsync(fileName);

            // When no project is found, the project file name and the Roslyn project are null,
            // while the configuration is still requested for ProjectInfo.Empty, so a context is
            // still built.
            return new DothtmlFileContext(fileName, project?.FileName, GetRoslynProjectOrDefault(project), await this.DesignTimeResolverProvider.ConfigurationProvider.GetConfigurationAsync(project ?? ProjectInfo.Empty), resolver,
                typeFinder: resolver?.TypeFinder,
                designTimeTree: DesignTimeResolverProvider.ControlTreeFromTextBuffer(textBuffer),
                cache: DesignTimeResolverProvider.ProcessedFilesCache
            );
        }

        /// <summary>
        /// Takes only a file name, so no buffer is read and the cache is not updated; the
        /// design-time tree is built directly over the file name with the shared cache and the
        /// resolver provider.
        /// </summary>
        public async Task<DothtmlFileContext> GetContextUncachedAsync(string fileName)
        {
            var designTimeTree = new DesignTimeTree(fileName, DesignTimeResolverProvider.ProcessedFilesCache, this.DesignTimeResolverProvider);
            var project = await ProjectSystemService.GetProjectByContainedFilePathAsync(fileName);
            var resolver = await DesignTimeResolverProvider.GetControlResolverAsync(fileName);

            return new DothtmlFileContext(fileName, project?.FileName, GetRoslynProjectOrDefault(project),
                await this.DesignTimeResolverProvider.ConfigurationProvider.GetConfigurationAsync(project ?? ProjectInfo.Empty), resolver,
                typeFinder: resolver?.TypeFinder,
                designTimeTree: designTimeTree,
                cache: DesignTimeResolverProvider.ProcessedFilesCache
            );
        }

        /// <summary>
        /// Interface callers get the defaults: the cursor position comes from the view and the
        /// buffer is the view's own buffer.
        /// </summary>
        Task<DothtmlEditorContext> IDothtmlCompletionContextProvider.GetContextAsync(ITextView textView) => GetContextAsync(textView);

        public async Task<DothtmlEditorContext> GetContextAsync(ITextView textView, int? cursorPosition = null, ITextBuffer textBuffer = null)
        {
            // A buffer passed in only affects the cache update and the project lookup; the file
            // name and the design-time tree below still come from textView.
            if (textBuffer == null)
            {
                textBuffer = textView.TextBuffer;
            }

            var fileName = textView.GetFileName();

            DesignTimeResolverProvider.ProcessedFilesCache.AddOrUpdateFileCache(textBuffer);

            // The fallback to ProjectInfo.Empty happens here rather than at the configuration
            // call, so project always has a value and project.Value can be used below.
            ProjectInfo? project = await ProjectSystemService.GetContainingFileProject(textBuffer) ?? ProjectInfo.Empty;
            var resolver = await DesignTimeResolverProvider.GetControlResolverAsync(fileName);

            // An explicit cursorPosition takes precedence; otherwise the view's current caret
            // position is used.
            return new DothtmlEditorContext(fileName, project?.FileName, cursorPosition ?? textView.GetCursorPosition(), GetRoslynProjectOrDefault(project), 
                await this.DesignTimeResolverProvider.ConfigurationProvider.GetConfigurationAsync(project.Value), resolver,
                typeFinder: resolver?.TypeFinder,
                designTimeTree: DesignTimeResolverProvider.ControlTreeFromTextView(textView),
                cache: DesignTimeResolverProvider.ProcessedFilesCache
            );
        }

        /// <summary>
        /// Builds a completion context at a snapshot point: the buffer, file name and position all
        /// come from the point and its snapshot.
        /// </summary>
        public async Task<DothtmlCompletionContext> GetContextAsync(SnapshotPoint snapshotPoint)
        {
            var textBuffer = snapshotPoint.Snapshot.TextBuffer;
            var fileName = textBuffer.GetFileName();

            DesignTimeResolverProvider.ProcessedFilesCache.AddOrUpdateFileCache(textBuffer);
            var project = await ProjectSystemService.GetContainingFileProject(textBuffer);
            var resolver = await DesignTimeResolverProvider.GetControlResolverAsync(fileName);

            return new DothtmlCompletionContext(fileName, project?.FileName, snapshotPoint.Position, GetRoslynProjectOrDefault(project),
                await this.DesignTimeResolverProvider.ConfigurationProvider.GetConfigurationAsync(project ?? ProjectInfo.Empty), resolver,
                typeFinder: resolver?.TypeFinder,
                designTimeTree: DesignTimeResolverProvider.ControlTreeFromTextBuffer(textBuffer),
                cache: DesignTimeResolverProvider.ProcessedFilesCache
            );
        }

        /// <summary>
        /// Gets dothtml context in the given position
        /// </summary>
        /// <returns>Dothtml highlighting context</returns>
        public DotvvmSyntaxContext GetDotvvmSyntexContext(SnapshotPoint triggerLocation)
        {
            // No cache update happens here, so the syntax tree and token are whatever the cache
            // last stored for this file name, for example from an earlier GetContextAsync call.
            var fileCache = DesignTimeResolverProvider.ProcessedFilesCache;
            var fileName = triggerLocation.Snapshot.TextBuffer.GetFileName();
            var position = triggerLocation.Position;
            
            var parserNode = fileCache.GetSyntaxTree(fileName);
            var currentBinding = parserNode.GetCurrentBinding(position);
            var directive = parserNode.GetCurrentDirective(position);
            return new DotvvmSyntaxContext(position, fileName, fileCache.GetCurrentToken(fileName, position), currentBinding, directive);
        }

        /// <summary>
        /// Returns null when no project was found; otherwise the Roslyn project is looked up in the
        /// workspace by the project's full name.
        /// </summary>
        private Project GetRoslynProjectOrDefault(ProjectInfo? project) => 
            project == null ? null : DesignTimeResolverProvider.Workspace.GetRoslynProject(project?.FullName);
    }

    /// <summary>
    /// Holds the DotVVM syntax found at one position: the file, the cached token there, and the
    /// binding and directive that GetDotvvmSyntexContext found for that position.
    /// </summary>
    public class DotvvmSyntaxContext
    {
        public int Position { get; }
        public string FileName { get; }
        public DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer.DothtmlToken Token { get; }
        public DothtmlBindingNode Binding { get; }
        public DothtmlDirectiveNode Directive { get; }

        public DotvvmSyntaxContext(int position, string fileName, DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer.DothtmlToken dothtmlToken, DothtmlBindingNode dothtmlBindingNode, DothtmlDirectiveNode dothtmlDirectiveNode)
        {
            Position = position;
            FileName = fileName;
            Token = dothtmlToken;
            Binding = dothtmlBindingNode;
            Directive = dothtmlDirectiveNode;
        }
    }
}
