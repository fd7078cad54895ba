/*
 * Marks a directive node as an embedded-code artifact that spans the node clipped to maxLen. Its
 * left separator is as long as the directive start token, it has no right separator, and it is
 * always reported as well-formed.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.Web.Core.Text;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DirectiveArtifact : Microsoft.Html.Core.Artifacts.Artifact
    {
        public DothtmlDirectiveNode Node { get; internal set; }

        public DirectiveArtifact(DothtmlDirectiveNode node, int maxLen)
            : base(Microsoft.Html.Core.Artifacts.ArtifactTreatAs.Code,
            DothtmlArtifactCollection.GetNodeTextRange(node, maxLen),
            node.DirectiveStartToken.Length,
            0,
            "Dothtml_DirectiveContent",
            true)
        {
            Node = node;
        }
    }
}
