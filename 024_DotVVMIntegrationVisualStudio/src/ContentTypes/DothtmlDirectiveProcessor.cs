/*
 * Produces a DirectiveArtifact for every directive node that the supplied function returns for the
 * current text, using the text length as the clipping limit. It declares empty sensitive-fragment
 * separators and "<%--" and "--%>" as comment separators, and it always reports itself ready.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Core.Parser.Def;
using Microsoft.Web.Core.Text;
using System;
using System.Collections.Generic;
namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DothtmlDirectiveProcessor : IArtifactProcessor, ISensitiveFragmentSeparatorsInfo, ICommentSeparatorInfo
    {
        private readonly Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes;
        public string LeftSeparator => "";
        public string RightSeparator => "";
        public string LeftCommentSeparator => "<%--";
        public string RightCommentSeparator => "--%>";
        public bool IsReady => true;

        public DothtmlDirectiveProcessor(Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes)
        {
            this.documentNodes = documentNodes;
        }

        public void GetArtifacts(ITextProvider text, ArtifactCollection artifactCollection)
        {
            // The function is called again on every call, and each node that is not a directive is
            // skipped.
            foreach (var node in documentNodes(text))
            {
                if (node is DothtmlDirectiveNode)
                {
                    DirectiveArtifact artifact = new DirectiveArtifact(node as DothtmlDirectiveNode, text.Length);
                    artifactCollection.Add(artifact);
                }
            }
        }
    }
}
