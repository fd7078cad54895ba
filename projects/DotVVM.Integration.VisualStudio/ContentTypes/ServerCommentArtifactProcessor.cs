/*
 * Supplies a MEF-exported artifact processor for the "dothtml" content type that turns server-side
 * comment nodes into comment artifacts. The processor pulls nodes for a snapshot from an injected
 * delegate and keeps only comments flagged as server-side. Its fragment separators and comment
 * separators are both the server-comment tokens. The provider builds the processor with no
 * delegate.
 */
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Parser.Def;
using Microsoft.WebTools.Languages.Shared.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    [Export(typeof(IArtifactProcessorProvider))] // Need to export the processor so Editor can discover it.
    [Microsoft.VisualStudio.Utilities.ContentType("dothtml")]
    public class ServerCommentArtifactProcessorProvider : IArtifactProcessorProvider
    {
        public IArtifactProcessor GetProcessor()
        {
            // With a null node source, the processor returned here adds no artifacts from
            // GetArtifacts.
            return new ServerCommentArtifactProcessor(null) { Name = "WTF" };
        }
    }

    public class ServerCommentArtifactProcessor : IArtifactProcessor, ISensitiveFragmentSeparatorsInfo, ICommentSeparatorInfo
    {
        private readonly Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes;

        public string Name
        {
            get;
            set;
        }

        public bool IsReady => true;

        public string LeftCommentSeparator => "<%--";

        /// <summary>
        /// Unlike the binding and directive processors, these separators are the comment tokens
        /// themselves.
        /// </summary>
        public string LeftSeparator => "<%--";

        public string RightCommentSeparator => "--%>";

        public string RightSeparator => "--%>";

        public ServerCommentArtifactProcessor(Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes)
        {
            this.documentNodes = documentNodes;
        }

        public void GetArtifacts(ITextProvider text, ArtifactCollection artifactCollection)
        {
            // Guards the null delegate passed by the exported provider.
            if (documentNodes == null)
            {
                return;
            }

            foreach(DothtmlNode node in documentNodes(text))
            {
                if (node is DotHtmlCommentNode)
                {
                    var n = node as DotHtmlCommentNode;
                    // Client-side comments are skipped, so only server-side ones become artifacts.
                    if (n.IsServerSide)
                    {
                        ServerCommentArtifact artifact = new ServerCommentArtifact(n, text.Length);
                        artifactCollection.Add(artifact);
                    }
                }
            }
        }
    }
}
