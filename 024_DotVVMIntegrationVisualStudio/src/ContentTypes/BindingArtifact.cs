/*
 * Marks a binding node as an embedded-code artifact that spans the node clipped to maxLen, takes
 * its separator lengths from the start and end tokens, and is always reported as well-formed. Node
 * can be replaced internally after an edit.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.Web.Core.Text;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class BindingArtifact : Microsoft.Html.Core.Artifacts.Artifact
    {
        public DothtmlBindingNode Node { get; internal set; }

        public BindingArtifact(DothtmlBindingNode node, int maxLen)
            : base(Microsoft.Html.Core.Artifacts.ArtifactTreatAs.Code,
            DothtmlArtifactCollection.GetNodeTextRange(node, maxLen),
            node.StartToken.Length,
            node.EndToken.Length,
            "Dothtml_BindingBrace",
            true)
        {
            Node = node;
        }
    }
}
