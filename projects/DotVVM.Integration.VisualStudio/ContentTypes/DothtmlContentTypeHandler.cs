/*
 * Connects dothtml files to the Visual Studio HTML editor and keeps a shared processed-files cache
 * in step with the text buffer. A MEF-exported provider fills its imports and creates the handler,
 * which subscribes to buffer changes in Init. For each change it tries an incremental update of
 * the cached syntax tree and falls back to re-caching the whole buffer. The directive, binding and
 * server-comment artifact processors all read nodes through GetNodes, which re-parses whenever the
 * cache version differs from the text version. FindChangedNode lets callers find an old syntax
 * node's counterpart in the tree after an edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.Caching;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Editor;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor;
using Microsoft.WebTools.Languages.Html.Editor.ContentType.Def;
using Microsoft.WebTools.Languages.Html.Editor.ContentType.Handlers;
using Microsoft.WebTools.Languages.Html.Editor.SelectionUtilities;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using Microsoft.WebTools.Languages.Html.Editor.Validation;
using Microsoft.WebTools.Languages.Html.Editor.Validation.AggregateValidators;
using Microsoft.WebTools.Languages.Html.Editor.Validation.Def;
using Microsoft.WebTools.Languages.Shared.Text;
using TextRange = DotVVM.Framework.Compilation.Parser.TextRange;
using ITextRange = DotVVM.Framework.Compilation.Parser.ITextRange;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DothtmlContentTypeHandler : HtmlContentTypeHandler
    {
        /// <summary>
        /// Cache shared by this handler, its artifact processors and the tree handler; entries are
        /// keyed by the buffer's file name.
        /// </summary>
        private readonly IProcessedFilesCache processedFileCache;
        private readonly IThreadingService threadingService;
        private readonly IEnumerable<IElementInfoSourceProvider> elementInfoSourceProviders;
        private ITextView lastView;

        /// <summary>
        /// Hides the base member with a public property that returns the same tree, so outside
        /// callers can reach it.
        /// </summary>
        public new HtmlEditorTree EditorTree => base.EditorTree;
        private HtmlTreeHandler htmlTreeHandler;

        public DothtmlContentTypeHandler(IProcessedFilesCache processedFileCache, IEnumerable<IElementInfoSourceProvider> elementInfoSourceProviders, IThreadingService threadingService)
        {
            this.processedFileCache = processedFileCache;
            this.elementInfoSourceProviders = elementInfoSourceProviders;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Reports the cache's version for this buffer's file, so callers can tell whether the
        /// cached tree matches the text they hold.
        /// </summary>
        public int GetCacheVersion()
        {
            var textBuffer = EditorTree.TextBuffer.GetDothtmlBuffer();
            return this.processedFileCache.GetVersion(textBuffer.GetFileName());
        }

        /// <summary>
        /// Returns true when the cache could not apply the edit incrementally and the whole buffer
        /// was re-cached instead; false means the incremental update succeeded. Both ranges begin
        /// at start, and only their lengths differ.
        /// </summary>
        public bool UpdateFileCache(int start, int oldLength, int newLength, ITextProvider oldText, ITextProvider newText)
        {
            var textBuffer = EditorTree.TextBuffer.GetDothtmlBuffer();
            var oldTextProvider = new HtmlTextProviderShim(oldText);
            var newTextProvider = new HtmlTextProviderShim(newText);
            if (!this.processedFileCache.UpdateFileCache(textBuffer.GetFileName(), oldTextProvider, newTextProvider, new TextRange(start, oldLength), new TextRange(start, newLength)))
            {
                this.processedFileCache.AddOrUpdateFileCache(textBuffer);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary> Returns new syntax node at position of given node. The node is of type given by the type parameter.
        /// The oldLengh and newLengh parameters are used to determine new range of the node. </summary>
        /// <exception cref="InvalidOperationException">New node couldn't be found</exception>
        /// <exception cref="ArgumentException">The change overlaps the node partially.</exception>
        public TSyntaxNode FindChangedNode<TSyntaxNode>(TSyntaxNode oldNode, int start, int oldLenght, int newLenght) where TSyntaxNode : DothtmlNode
        {
            // The file name is the cache key.
            string tree = EditorTree.TextBuffer.GetDothtmlBuffer().GetFileName();
            var newNodeRange = GetNewNodeRange(oldNode, start, oldLenght, newLenght);
            // The node must match the shifted range exactly, with the same start and length, and
            // be of type TSyntaxNode; the first such node is returned.
            var node = this.processedFileCache.GetSyntaxTreeNodes(tree)
                .OfType<TSyntaxNode>()
                .FirstOrDefault(n => n.StartPosition == newNodeRange.StartPosition && n.Length == newNodeRange.Length);

            if (node == null)
            {
                throw new InvalidOperationException($"No new node was found when looking for {oldNode} affected by change ({start}, {oldLenght}, {newLenght}) in new syntax tree. Either there was a destructive change or the node is not of type {typeof(TSyntaxNode)}");
            }

            return node;
        }

        /// <summary>
        /// Example with a node at 10 of length 20 and an edit at 15 replacing 2 characters with 5,
        /// so diff is 3: the node contains 15 and becomes (10, 23). A node at 40 is shifted to 43.
        /// A node ending at or before 15 is returned unchanged. Any other overlap throws
        /// ArgumentException.
        /// </summary>
        private ITextRange GetNewNodeRange(ITextRange oldNode, int start, int oldLenght, int newLenght)
        {
            int diff = newLenght - oldLenght;
            var change = TextRange.FromBounds(start, diff);
            if (oldNode.ContainsPosition(start))
            {
                return new TextRange(oldNode.StartPosition, oldNode.Length + diff);
            }
            else if (oldNode.StartPosition > start)
            {
                return oldNode.Offset(diff);
            }
            else if (oldNode.EndPosition <= start)
            {
                return oldNode;
            }
            else
            {
                throw new ArgumentException($"Trying to quick-fix syntax node for change that overleaps with node partialy. This should have been labeled as detructive change! Change: {change} Old node: {oldNode}");
            }
        }

        /// <summary>
        /// The base method still runs, but the collection returned is the dothtml one, whose three
        /// processors share GetNodes as their node source.
        /// </summary>
        public override ArtifactCollection CreateArtifactCollection()
        {
            base.CreateArtifactCollection();
            return new DothtmlArtifactCollection(
                this,
                new IArtifactProcessor[]
                {
                    new DothtmlDirectiveProcessor(GetNodes),
                    new DothtmlBindingProcessor(GetNodes), 
                    new ServerCommentArtifactProcessor(GetNodes)
                });
        }

        /// <summary>
        /// When the cached version differs from the snapshot's version, the text is handed over
        /// lazily and the file is re-cached under that version. The nodes always come from the
        /// cache.
        /// </summary>
        private IEnumerable<DothtmlNode> GetNodes(ITextProvider text)
        {
            string filename = EditorTree.TextBuffer.GetFileName();
            if (this.processedFileCache.GetVersion(filename) != text.Version)
            {
                this.processedFileCache.AddOrUpdateFileCache(filename,
                    new Lazy<string>(() => text.GetTextSafe(0, text.Length)), text.Version);
            }

            return this.processedFileCache.GetSyntaxTreeNodes(filename);
        }

        public override void Init(HtmlEditorTree editorTree)
        {
            base.Init(editorTree);
            // The singleton property gives each text buffer one HtmlTreeHandler, which every
            // handler attached to that buffer shares.
            this.htmlTreeHandler = editorTree.TextBuffer.Properties.GetOrCreateSingletonProperty(() => new HtmlTreeHandler(editorTree, elementInfoSourceProviders, threadingService));
            // ChangedHighPriority is raised before the buffer's ordinary Changed event, so the
            // cache is refreshed before normal-priority listeners run.
            editorTree.TextBuffer.ChangedHighPriority += TextBuffer_Changed;
            RemoveInvalidHtmlValidators(editorTree);
        }

        /// <summary>
        /// Reaches the HTML validator's private aggregate validators by reflection.
        /// EnsureValidators is invoked first so that the validator list exists, and then every
        /// AttributeUniquenessValidator is removed from it. The manager is looked up as a property
        /// and, failing that, as a field.
        /// </summary>
        private void RemoveInvalidHtmlValidators(HtmlEditorTree tree)
        {
            // we don't support the combination understands_programming_model="false" and bindings (which don't start with "@")
            // so remove the HTML errors which spams the user with invalid problems
            var validatorManagers = ReflectionHelper.GetFieldValue<IEnumerable<BaseAggregateValidator>>(HtmlValidator.EnsureFromTextBuffer(tree.TextBuffer, tree), "_aggregateValidators");
            foreach (var val in validatorManagers)
            {
                var manager = ReflectionHelper.GetPropertyValue<object>(val, "ValidatorManager") ?? ReflectionHelper.GetFieldValue<object>(val, "_validatorManager");
                if (manager != null)
                {
                    ReflectionHelper.InvokeMethod(manager, "EnsureValidators");
                    ReflectionHelper.GetFieldValue<List<IHtmlElementValidator>>(manager, "_validators").RemoveAll(v => v is Microsoft.WebTools.Languages.Html.Editor.Validation.Validators.AttributeUniquenessValidator);
                }
            }
        }

        /// <summary>
        /// A failed incremental update falls back to re-caching the whole buffer after the edit.
        /// </summary>
        private void TextBuffer_Changed(object sender, TextContentChangedEventArgs e)
        {
            if (!TryUpdate(e))
            {
                this.processedFileCache.AddOrUpdateFileCache(e.AfterVersion.TextBuffer);
            }
        }

        /// <summary>
        /// Only an edit made of exactly one change is tried incrementally; any other count returns
        /// false, which makes the caller rebuild the cache. The snapshots before and after the edit
        /// are wrapped as text providers for the cache.
        /// </summary>
        private bool TryUpdate(TextContentChangedEventArgs args)
        {
            if (args.Changes.Count != 1)
            {
                return false;
            }

            var change = args.Changes.Single();
            return this.processedFileCache.UpdateFileCache(args.After.TextBuffer.GetFileName(), new DothtmlSnapshotTextProvider(args.Before), new DothtmlSnapshotTextProvider(args.After), change.OldSpan.ToRange(), change.NewSpan.ToRange());
        }

        public override ICommandTarget GetCommandTargetOverrideOfLocation(ITextView textView, int bufferPosition)
        {
            this.lastView = textView;
            return base.GetCommandTargetOverrideOfLocation(textView, bufferPosition);
        }

        public override void UpdateContainedLanguageBuffers()
        {
            base.UpdateContainedLanguageBuffers();
        }

        /// <summary>
        /// Every tree update counts as significant.
        /// </summary>
        protected override bool IsSignificantTreeUpdate(HtmlTreeUpdatedEventArgs treeUpdatedEventArgs)
        {
            return true;
        }

        protected override void CreateBlockHandlers()
        {
            base.CreateBlockHandlers();
        }
    }

    /// <summary>
    /// MEF exports this provider for the "dothtml" content type. The imports are set before the
    /// editor calls GetContentTypeHandler, and each call builds a new handler that receives the
    /// shared cache and services.
    /// </summary>
    [Export(typeof(IContentTypeHandlerProvider))]
    [ContentType("dothtml")]
    public class DothtmlContentTypeHandlerProvider : IContentTypeHandlerProvider
    {
        [Import]
        public IProcessedFilesCache ProcessedFileCache { get; set; }
        [Import]
        public IThreadingService ThreadingService { get; set; }

        [ImportMany]
        public IEnumerable<IElementInfoSourceProvider> ElementInfoSourceProviders { get; set; }

        public IContentTypeHandler GetContentTypeHandler()
        {
            return new DothtmlContentTypeHandler(ProcessedFileCache, ElementInfoSourceProviders, ThreadingService);
        }
    }
}
