/*
 * Produces a ServerCommentArtifact for each server-side comment node that the supplied function
 * returns for the current text, clipped to the text length. Both its sensitive-fragment separators
 * and its comment separators are "<%--" and "--%>", and it always reports itself ready.
 */
using System;
using System.Collections.Generic;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Core.Parser.Def;
using Microsoft.Web.Core.Text;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class ServerCommentArtifactProcessor : IArtifactProcessor, ISensitiveFragmentSeparatorsInfo, ICommentSeparatorInfo
    {
        private readonly Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes;
        public string LeftSeparator => "<%--";
        public string RightSeparator => "--%>";
        public string LeftCommentSeparator => "<%--";
        public string RightCommentSeparator => "--%>";
        public bool IsReady => true;

        public ServerCommentArtifactProcessor(Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes)
        {
            this.documentNodes = documentNodes;
        }

        public void GetArtifacts(ITextProvider text, ArtifactCollection artifactCollection)
        {
            foreach (var node in documentNodes(text))
            {
                // Comment nodes without IsServerSide set are skipped, along with all other node
                // types.
                if (node is DotHtmlCommentNode && (node as DotHtmlCommentNode).IsServerSide)
                {
                    ServerCommentArtifact artifact = new ServerCommentArtifact(node as DotHtmlCommentNode, text.Length);
                    artifactCollection.Add(artifact);
                }
            }
        }
    }
}
