/*
 * Builds directive artifacts for the editor from the nodes that the injected delegate yields for a
 * text snapshot. Other nodes are ignored, and the fragment separators are empty.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Parser.Def;
using Microsoft.WebTools.Languages.Shared.Text;
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DothtmlDirectiveProcessor : IArtifactProcessor, ISensitiveFragmentSeparatorsInfo, ICommentSeparatorInfo
    {
        /// <summary>
        /// Called anew on each GetArtifacts call, so no parse result is kept here.
        /// </summary>
        private readonly Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes;

        public bool IsReady => true;

        public string LeftCommentSeparator => "<%--";

        public string LeftSeparator => "";

        public string RightCommentSeparator => "--%>";

        public string RightSeparator => "";

        public DothtmlDirectiveProcessor(Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes)
        {
            this.documentNodes = documentNodes;
        }

        public void GetArtifacts(ITextProvider text, ArtifactCollection artifactCollection)
        {
            foreach (DothtmlNode node in documentNodes(text))
            {
                if (node is DothtmlDirectiveNode)
                {
                    // Bounding the range by text.Length keeps a directive that ends past the
                    // snapshot inside the text.
                    DirectiveArtifact artifact = new DirectiveArtifact(node as DothtmlDirectiveNode, text.Length);
                    artifactCollection.Add(artifact);
                }
            }
        }
    }
}
