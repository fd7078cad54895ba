/*
 * Keeps, for one embedded language, a list of language blocks that mirrors the editor tree's code
 * artifacts of one artifact type, and builds its projection buffer through DotvvmBufferGenerator.
 * The provider creates one handler for bindings and one for directives for each tree, each with
 * its own content type. The block list is cleared and rebuilt whenever the artifacts change or a
 * new tree arrives, so no block survives a rebuild.
 */
using DotVVM.Integration.VisualStudio.ContentTypes;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Editor.ContainedLanguage.Def;
using Microsoft.Html.Editor.ContainedLanguage.Generators;
using Microsoft.Html.Editor.ContainedLanguage.Handlers;
using Microsoft.Html.Editor.ContentType;
using Microsoft.Html.Editor.Projection;
using Microsoft.Html.Editor.Tree;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Core.Text;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ContainedLanguage
{
    public class DothtmlLangageBlockHandler<TArtifact> : LanguageBlockHandler where TArtifact : Artifact
    {
        public DothtmlLangageBlockHandler(HtmlEditorTree editorTree, string contentType) :
            base(editorTree, ContentTypeManager.GetContentType(contentType))
        {

        }

        protected override BufferGenerator CreateBufferGenerator()
        {
            return new DotvvmBufferGenerator<TArtifact>(base.EditorTree, base.LanguageBlocks, base.ContentType);
        }

        protected override void BuildLanguageBlockCollection()
        {
            LanguageBlocks.Clear();
            foreach (var item in EditorTree.RootNode.Tree.ArtifactCollection)
            {
                // Only artifacts that are treated as code and are of the handler's own type become
                // blocks, so the binding handler ignores directives and comments, and the
                // directive handler ignores bindings.
                if (item.TreatAs == ArtifactTreatAs.Code && item is TArtifact)
                {
                    LanguageBlocks.AddBlock(new ArtifactLanguageBlock<TArtifact>(item as TArtifact));
                }
            }
            // Blocks are sorted by start position after they are added, so their order does not
            // depend on the order the artifact collection yields them.
            base.LanguageBlocks.SortByPosition();
        }

        protected override void OnArtifactsChanged(object sender, System.EventArgs e)
        {
            BuildLanguageBlockCollection();
        }

        protected override void OnNewTree(object sender, System.EventArgs e)
        {
            BuildLanguageBlockCollection();
        }

        public override void UpdateBuffer(bool force)
        {
            if (base.RegenPending || force)
            {
                // The list is cleared and rebuilt only when a regeneration is pending or forced.
                BuildLanguageBlockCollection();
            }
            base.UpdateBuffer(force);
        }
    }

    [Export(typeof(ILanguageBlockHandlerProvider))]
    public class BindingLanguageBlockHandlerProvider : ILanguageBlockHandlerProvider
    {
        public IEnumerable<LanguageBlockHandler> GetLanguageBlockHandlers(HtmlEditorTree tree)
        {
            yield return new DothtmlLangageBlockHandler<BindingArtifact>(tree, "DothtmlBinding");
            yield return new DothtmlLangageBlockHandler<DirectiveArtifact>(tree, "DothtmlDirective");
        }
    }
}
