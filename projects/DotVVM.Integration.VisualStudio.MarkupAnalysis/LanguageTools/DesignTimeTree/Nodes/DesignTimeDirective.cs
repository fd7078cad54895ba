/*
 * Base node for a page directive: it wraps a directive markup node and exposes its value text. It
 * is a leaf, since visitors get only VisitDirective and no children are visited or enumerated.
 */
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimeDirective: DesignTimeTreeNode, IAbstractDirective
    {
        /// <summary>
        /// Typed view of the wrapped node. The constructor only accepts a directive node, so the
        /// cast matches what was passed in.
        /// </summary>
        public DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlDirectiveNode DirectiveNode => DothtmlNode.CastTo<DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlDirectiveNode>();
        public string Value => DirectiveNode.Value;

        public DesignTimeDirective(DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlDirectiveNode node) : base(node)
        {
        }


        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitDirective(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {

        }

        public override System.Collections.Generic.IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            return Enumerable.Empty<DesignTimeTreeNode>();
        }
    }
}
