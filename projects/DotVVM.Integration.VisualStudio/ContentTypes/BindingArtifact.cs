/*
 * Wraps a parsed binding node as an editor artifact treated as code, covering the node's source
 * range, clamped to the text length, with the binding's opening and closing tokens as its
 * separators.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Shared.Text;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class BindingArtifact : Artifact
    {
        /// <summary>
        /// The setter is internal so that the artifact collection can repoint an existing artifact
        /// at the node re-parsed after an edit.
        /// </summary>
        public DothtmlBindingNode Node
        {
            get;
            internal set;
        }

        public BindingArtifact(DothtmlBindingNode node, int maxLen) : base(ArtifactTreatAs.Code,
            DothtmlArtifactCollection.GetNodeTextRange(node, maxLen),
            node.StartToken.Length,
            node.EndToken.Length,
            "Dothtml_BindingBrace", true)
        {
            this.Node = node;
        }

    }
}
