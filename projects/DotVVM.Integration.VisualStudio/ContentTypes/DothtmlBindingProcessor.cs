/*
 * Builds binding artifacts for the editor from the nodes that the injected delegate yields for a
 * text snapshot. Comment separators are the server-comment tokens, and fragment separators are
 * empty.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Parser.Def;
using Microsoft.WebTools.Languages.Shared.Parser;
using Microsoft.WebTools.Languages.Shared.Text;
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DothtmlBindingProcessor : IArtifactProcessor, ISensitiveFragmentSeparatorsInfo, ICommentSeparatorInfo
    {
        /// <summary>
        /// Called once per GetArtifacts call to get the parsed nodes for that text.
        /// </summary>
        private readonly Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes;

        public bool IsReady => true;

        public string LeftCommentSeparator => "<%--";

        /// <summary>
        /// An empty left separator and an empty right separator mark no extra sensitive fragments.
        /// </summary>
        public string LeftSeparator => "";

        public string RightCommentSeparator => "--%>";

        public string RightSeparator => "";

        public DothtmlBindingProcessor(Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes)
        {
            this.documentNodes = documentNodes;
        }

        public void GetArtifacts(ITextProvider text, ArtifactCollection artifactCollection)
        {
            // Only binding nodes are kept; every other node type is skipped.
            foreach (DothtmlNode node in documentNodes(text))
            {
                if (node is DothtmlBindingNode)
                {
                    // Passing text.Length keeps the artifact range inside the snapshot even when a
                    // node ends past it.
                    BindingArtifact artifact = new BindingArtifact(node as DothtmlBindingNode, text.Length);
                    artifactCollection.Add(artifact);
                }
            }
        }
    }
}
