/*
 * Turns the parsed Dothtml nodes of a document into binding artifacts for the HTML editor. The
 * node source is a callback supplied by the owner, so this processor does no parsing itself. It
 * also reports empty fragment separators and <%-- and --%> as comment delimiters.
 */
using System;
using System.Collections.Generic;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Core.Parser.Def;
using Microsoft.Web.Core.Text;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DothtmlBindingProcessor : IArtifactProcessor, ISensitiveFragmentSeparatorsInfo, ICommentSeparatorInfo
    {
        private readonly Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes;

        public bool IsReady => true;
        public string LeftCommentSeparator => "<%--";
        public string LeftSeparator => "";
        public string RightCommentSeparator => "--%>";
        public string RightSeparator => "";

        public DothtmlBindingProcessor(Func<ITextProvider, IEnumerable<DothtmlNode>> documentNodes)
        {
            this.documentNodes = documentNodes;
        }

        public void GetArtifacts(ITextProvider text, ArtifactCollection artifactCollection)
        {
            // The callback runs once per GetArtifacts call; only DothtmlBindingNode instances
            // become artifacts, and each one is given the current text length.
            foreach(var node in documentNodes(text))
                if(node is DothtmlBindingNode)
                    artifactCollection.Add(new BindingArtifact(node as DothtmlBindingNode, text.Length));
        }
    }
}
