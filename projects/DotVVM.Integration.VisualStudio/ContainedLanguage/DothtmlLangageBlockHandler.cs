/*
 * Keeps a collection of language blocks in step with the HTML editor tree for one artifact type
 * and one content type, and gives that collection to a buffer generator that builds the projected
 * buffer. Every tree event overridden here rebuilds the whole collection before any base handling
 * runs. UpdateBuffer also rebuilds when a regeneration is pending or the caller forces it.
 */
using System;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Common;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Def;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Generators;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Handlers;
using Microsoft.WebTools.Languages.Html.Editor.ContentType;
using Microsoft.WebTools.Languages.Html.Editor.Projection;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using Microsoft.WebTools.Languages.Html.Parser.Def;
using Microsoft.WebTools.Languages.Shared.Text;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage;

namespace DotVVM.Integration.VisualStudio.ContainedLanguage
{
    public class DothtmlLangageBlockHandler<TArtifact> : LanguageBlockHandler where TArtifact : Artifact
    {
        
        /// <summary>
        /// contentType is a content type name resolved through ContentTypeManager. The result
        /// becomes the ContentType that is later passed to the buffer generator.
        /// </summary>
        public DothtmlLangageBlockHandler(HtmlEditorTree editorTree, string contentType) : base(editorTree, ContentTypeManager.GetContentType(contentType))
        {
        }


        protected override BufferGenerator CreateBufferGenerator()
        {
            // The generator gets the same tree, block collection and content type, and filters the
            // tree's artifacts by the same TArtifact.
            return new DotvvmBufferGenerator<TArtifact>(EditorTree, this.LanguageBlocks, ContentType);
        }

        /// <summary>
        /// Rebuilds from scratch. Only artifacts that are treated as code and are of type TArtifact
        /// become blocks, so a code artifact of another kind is skipped. Sorting at the end orders
        /// the blocks by position, whatever order the artifact collection had.
        /// </summary>
        protected override void BuildLanguageBlockCollection()
        {
            LanguageBlocks.Clear();
            foreach (var artifact in EditorTree.RootNode.Tree.ArtifactCollection)
            {
                if (artifact.TreatAs != ArtifactTreatAs.Code)
                {
                    continue;
                }

                if (artifact is TArtifact t)
                {
                    LanguageBlocks.AddBlock(new ArtifactLanguageBlock<TArtifact>(t));
                }
            }

            LanguageBlocks.SortByPosition();
        }

        /// <summary>
        /// Artifact changes and a new tree replace the base handling entirely with a rebuild.
        /// </summary>
        protected override void OnArtifactsChanged(object sender, EventArgs e)
        {
            BuildLanguageBlockCollection();
        }

        protected override void OnNewTree(object sender, EventArgs e)
        {
            BuildLanguageBlockCollection();
        }

        /// <summary>
        /// The rebuild runs first, so the base call runs only after the collection matches the
        /// updated tree.
        /// </summary>
        protected override void OnUpdateCompletedHighPriority(object sender, HtmlTreeUpdatedEventArgs e)
        {
            BuildLanguageBlockCollection();
            base.OnUpdateCompletedHighPriority(sender, e);
        }

        protected override void OnAttributesChanged(object sender, HtmlTreeAttributesChangedEventArgs e)
        {
            BuildLanguageBlockCollection();
            base.OnAttributesChanged(sender, e);
        }

        protected override void OnPositionsOnlyChanged(object sender, HtmlTreePositionsOnlyChangedEventArgs e)
        {
            BuildLanguageBlockCollection();
            base.OnPositionsOnlyChanged(sender, e);
        }


        public override void UpdateBuffer(bool force)
        {
            // Rebuilds when the base has a regeneration pending or the caller forces one.
            // base.UpdateBuffer runs in either case.
            if (this.RegenPending | force)
            {
                BuildLanguageBlockCollection();
            }
            base.UpdateBuffer(force);
        }

    }
}
