/*
 * Marks a server-side comment node as a comment artifact clipped to maxLen, with separator lengths
 * taken from its start and end tokens. It counts as well-formed only when the end token is longer
 * than one character, so an empty end token gives false.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.Web.Core.Text;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class ServerCommentArtifact : Microsoft.Html.Core.Artifacts.Artifact
    {
        public DotHtmlCommentNode Node { get; internal set; }

        public ServerCommentArtifact(DotHtmlCommentNode node, int maxLen)
            : base(Microsoft.Html.Core.Artifacts.ArtifactTreatAs.Comment,
            DothtmlArtifactCollection.GetNodeTextRange(node, maxLen),
            node.StartToken.Length,
            node.EndToken.Length,
            "Comment",
            node.EndToken.Length > 1)
        {
            Node = node;
        }
    }
}
