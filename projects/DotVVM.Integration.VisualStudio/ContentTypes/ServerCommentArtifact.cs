/*
 * Wraps a parsed comment node as a comment artifact classified as "Comment", with its start and
 * end tokens as separators.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.WebTools.Languages.Html.Artifacts;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Parser.Def;
using Microsoft.WebTools.Languages.Shared.Parser;
using Microsoft.WebTools.Languages.Shared.Text;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class ServerCommentArtifact : Artifact
    {
        public DotHtmlCommentNode Node
        {
            get;
            internal set;
        }

        /// <summary>
        /// The final flag is true only when the end token is longer than one character.
        /// </summary>
        public ServerCommentArtifact(DotHtmlCommentNode node, int maxLen) : base(ArtifactTreatAs.Comment, DothtmlArtifactCollection.GetNodeTextRange(node, maxLen),
            node.StartToken.Length,
            node.EndToken.Length,
            "Comment", node.EndToken.Length > 1)
        {
            this.Node = node;
        }
    }
}
