/*
 * Extends the HTML editor's content-type handling for Dothtml documents by keeping a per-file
 * processed-files cache of parsed syntax nodes in step with buffer edits. Each buffer change first
 * tries an incremental cache update and falls back to reprocessing the whole buffer. The
 * directive, binding and server-comment artifact processors all read nodes through GetNodes, so
 * they share one cached syntax tree. After an edit, FindChangedNode shifts a known node's range to
 * locate its counterpart in the new tree. UpdateLanguageBlockArtifacts refreshes
 * contained-language buffers when the artifact count changes, using the view recorded by
 * GetCommandTargetOverrideOfLocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.Caching;
using DotVVM.Integration.VisualStudio.ContainedLanguage;
using DotVVM.Integration.VisualStudio.EditorCommands.LanguageBlocks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Editor.ContentType.Handlers;
using Microsoft.Html.Editor.Tree;
using Microsoft.Html.Editor.Validation;
using Microsoft.Html.Editor.Validation.AggregateValidators;
using Microsoft.Html.Editor.Validation.Def;
using Microsoft.Html.Editor.Validation.Validators;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Core.Text;
using Microsoft.Web.Editor;
using IProcessedFilesCache = DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching.IProcessedFilesCache;
using ITextBuffer = Microsoft.VisualStudio.Text.ITextBuffer;
using ITextView = Microsoft.VisualStudio.Text.Editor.ITextView;
using TextRange = DotVVM.Framework.Compilation.Parser.TextRange;
using ITextRange = DotVVM.Framework.Compilation.Parser.ITextRange;


namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DothtmlContentTypeHandler : HtmlContentTypeHandler
    {
        /// <summary>
        /// Last view seen by GetCommandTargetOverrideOfLocation; UpdateLanguageBlockArtifacts reads
        /// its caret and stays inactive until this is set.
        /// </summary>
        private ITextView lastView;
        /// <summary>
        /// Snapshot of the artifacts from the last refresh; its count is compared with each new
        /// artifact set to decide whether anything must be rebuilt.
        /// </summary>
        private TextRangeCollection<IArtifact> lastArtifacts;
        private HtmlTreeHandler htmlTreeHandler;

        public IProcessedFilesCache ProcessedFileCache { get; }


        public DothtmlLangageBlockHandler<BindingArtifact> BindingBlockHandler { get; set; }


        public DothtmlLangageBlockHandler<DirectiveArtifact> DirectiveBlockHandler { get; set; }

        /// <summary>
        /// Makes the base class's editor tree public; it is only valid after Init has run
        /// base.Init.
        /// </summary>
        public new HtmlEditorTree EditorTree => base.EditorTree;


        public DothtmlContentTypeHandler(IProcessedFilesCache processedFileCache)
        {
            ProcessedFileCache = processedFileCache;
        }

        /// <summary>
        /// Looks up the cache version under the file name of the Dothtml buffer behind the editor
        /// tree.
        /// </summary>
        public int GetCacheVersion()
        {
            var dothtmlBuffer = EditorTree.TextBuffer.GetDothtmlBuffer();
            return ProcessedFileCache.GetVersion(dothtmlBuffer.GetFileName());
        }

        public bool UpdateFileCache(int start, int oldLength, int newLength, ITextProvider oldText,
                                    ITextProvider newText)
        {
            var dothtmlBuffer = EditorTree.TextBuffer.GetDothtmlBuffer();

            // The edit is described as the same start with its old and new lengths. If the
            // incremental update is refused, the whole buffer is reprocessed and true is returned,
            // so true means a full rebuild and false means the incremental path succeeded.
            if(!ProcessedFileCache.UpdateFileCache(dothtmlBuffer.GetFileName(), new HtmlTextProviderShim(oldText),
                    new HtmlTextProviderShim(newText), new TextRange(start, oldLength), new TextRange(start, newLength)))
            {
                ProcessedFileCache.AddOrUpdateFileCache(dothtmlBuffer);
                return true;
            }

            return false;
        }
//O(n)
        public TSyntaxNode FindChangedNode<TSyntaxNode>(ITextRange oldNode, int start, int oldLenght, int newLenght)
            where TSyntaxNode : DothtmlNode
        {
            // Shifts the old node's range by the edit, then linearly scans the cached nodes for
            // the first one of the requested type with exactly that start and length. If none
            // matches, it throws InvalidOperationException rather than returning null.
            var fileName = EditorTree.TextBuffer.GetDothtmlBuffer().GetFileName();
            var newNodeRange = GetNewNodeRange(oldNode, start, oldLenght, newLenght);
            var result =
                ProcessedFileCache.GetSyntaxTreeNodes(fileName).OfType<TSyntaxNode>().FirstOrDefault(n => n.StartPosition == newNodeRange.StartPosition &&
                                                                                                          n.Length == newNodeRange.Length);
            if(result == null)
                throw new InvalidOperationException(
                    $"No new node was found when looking for {oldNode} affected by change ({start}, {oldLenght}, {newLenght}) " +
                    $"in new syntax tree. Either there was a destructive change or the node is not of type {typeof(TSyntaxNode)}");
            return result;
        }

        private ITextRange GetNewNodeRange(ITextRange oldNode, int start, int oldLenght, int newLenght)
        {
            // Worked case: a node at 10 with length 5 and an edit at 12 that replaces 2 characters
            // with 5 gives delta 3, so the node becomes start 10 with length 8. A node starting at
            // 20 moves to 23, and a node ending at or before 12 is unchanged. Any other relation
            // between node and edit throws ArgumentException; change is used only in that message.
            var delta = newLenght - oldLenght;
            var change = TextRange.FromBounds(start, delta);
            if(oldNode.ContainsPosition(start))
                return new TextRange(oldNode.StartPosition, oldNode.Length + delta);
            if(oldNode.StartPosition > start)
                return oldNode.Offset(delta);
            if(oldNode.EndPosition <= start)
                return oldNode;
            throw new ArgumentException(
                $"Trying to quick-fix syntax node for change that overleaps with node partialy. This should have been labeled as detructive change! Change: {change} Old node: {oldNode}");
        }

        public override ArtifactCollection CreateArtifactCollection()
        {
            // All three processors call back into the same GetNodes, so each artifact pass reuses
            // whatever syntax tree the cache holds for the file.
            return new DothtmlArtifactCollection(this, new IArtifactProcessor[] {
                new DothtmlDirectiveProcessor(v => GetNodes(v)),
                new DothtmlBindingProcessor(v => GetNodes(v)),
                new ServerCommentArtifactProcessor(v => GetNodes(v))
                });
        }

        private IEnumerable<DothtmlNode> GetNodes(ITextProvider text)
        {
            var fileName = EditorTree.TextBuffer.GetFileName();
            // The cache is refreshed only when its version differs from the text's version. The
            // full text is wrapped in a Lazy, so it is read only if the cache evaluates it.
            if(ProcessedFileCache.GetVersion(fileName) != text.Version)
            {
                ProcessedFileCache.AddOrUpdateFileCache(fileName, new Lazy<string>(() =>
                    text.GetText(new Microsoft.Web.Core.Text.TextRange(0, text.Length))), text.Version);
            }
            return ProcessedFileCache.GetSyntaxTreeNodes(fileName);
        }

        public override void Init(HtmlEditorTree editorTree)
        {
            // base.Init must run first because the lines below and the EditorTree property rely on
            // the tree it sets up.
            base.Init(editorTree);

            // Stored as a singleton property of the text buffer, so every handler on the same
            // buffer shares one HtmlTreeHandler.
            htmlTreeHandler =
                editorTree.TextBuffer.Properties.GetOrCreateSingletonProperty<HtmlTreeHandler>(
                    () => new HtmlTreeHandler(editorTree));

            // High-priority subscription, so the file cache is updated before ordinary Changed
            // handlers run for the same edit.
            editorTree.TextBuffer.ChangedHighPriority += TextBuffer_Changed;
            RemoveInvalidHtmlValidators(editorTree);
        }


        private void RemoveInvalidHtmlValidators(HtmlEditorTree tree)
        {
            // Each aggregate validator's private validator manager is reached by reflection.
            // EnsureValidators is invoked before its _validators list is edited, then every
            // AttributeUniquenessValidator is removed from that list.
            foreach(var x in HtmlValidator.EnsureFromTextBuffer(tree.TextBuffer, tree)
                .GetFieldValue<IEnumerable<BaseAggregateValidator>>("_aggregateValidators"))
            {
                var manager = x.GetFieldValue<object>("_validatorManager");
                manager.InvokeMethod("EnsureValidators");
                manager.GetFieldValue<List<IHtmlElementValidator>>("_validators").RemoveAll(v => v is AttributeUniquenessValidator);
            }
        }

        private void TextBuffer_Changed(object sender, TextContentChangedEventArgs e)
        {
            // If the incremental update fails, the cache is rebuilt from the buffer of the
            // post-edit snapshot.
            if(!TryUpdate(e))
                ProcessedFileCache.AddOrUpdateFileCache(e.AfterVersion.TextBuffer);
        }


        private bool TryUpdate(TextContentChangedEventArgs args)
        {
            // Only an edit with exactly one change is tried incrementally; multi-change edits
            // return false and trigger the full rebuild.
            if(args.Changes.Count != 1) return false;
            var change = args.Changes.Single();

            return ProcessedFileCache.UpdateFileCache(
                args.After.TextBuffer.GetFileName(), new DothtmlSnapshotTextProvider(args.Before),
                new DothtmlSnapshotTextProvider(args.After), change.OldSpan.ToRange(), change.NewSpan.ToRange());
        }


        public override ICommandTarget GetCommandTargetOverrideOfLocation(ITextView textView, int bufferPosition)
        {
            // The view is remembered so that later artifact updates, which receive no view, can
            // read the caret position.
            lastView = textView;
            return base.GetCommandTargetOverrideOfLocation(textView, bufferPosition);
        }


        public void UpdateLanguageBlockArtifacts(IEnumerable<IArtifact> artifacts)
        {
            var oldCount = lastArtifacts?.Count ?? 0;
            // Work happens only on the first call or when the artifact count differs, for example
            // when it goes from 3 to 4. Count() enumerates the incoming sequence each time.
            if(lastArtifacts == null || artifacts.Count() != lastArtifacts.Count)
            {
                // Reference comparison: only the editor tree's own artifact collection is
                // snapshotted, and any other sequence is ignored.
                if(artifacts == EditorTree.ArtifactCollection)
                {
                    lastArtifacts = new TextRangeCollection<IArtifact>(artifacts);
                    UpdateContainedLanguageBuffers();

                    //
                    // this is a bit of a hack, but it works:
                    // if we are typing directive or binding we block new server comment from being instaciated until
                    // server comment is closed by pressing hotkey (CTRL + /). idealy we would have some event from VS
                    // to tell us that a change has already been processed, but there is none so we have to check ourselves
                    //
                    if(oldCount < lastArtifacts.Count && lastView != null)
                    {
                        var position = lastView.Caret.Position.BufferPosition.Position;
                        // The session starts only when the count grew, the caret's command target
                        // is a SimpleBlockCommandHandler, and the caret sits in no enclosing
                        // block, which is shown by a zero length. This call also reassigns
                        // lastView to the same view.
                        if(GetCommandTargetOverrideOfLocation(lastView, position) is SimpleBlockCommandHandler command
                           && GetEnclosingBlock(position).Length == 0)
                        {
                            command.StartSession();
                        }
                    }
                }
            }
        }
    }
}
