/*
 * Wraps a parsed directive node as a code artifact over its source range, clamped to the text
 * length.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.WebTools.Languages.Html.Artifacts;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DirectiveArtifact : Artifact
    {
        public DothtmlDirectiveNode Node
        {
            get;
            internal set;
        }

        /// <summary>
        /// The right separator length is 0 because only the directive's start token delimits the
        /// artifact; nothing closes it.
        /// </summary>
        public DirectiveArtifact(DothtmlDirectiveNode node, int maxLen) : base(ArtifactTreatAs.Code,
            DothtmlArtifactCollection.GetNodeTextRange(node, maxLen),
            node.DirectiveStartToken.Length,
            0,
            "Dothtml_DirectiveContent", true)
        {
            this.Node = node;
        }
    }
}
