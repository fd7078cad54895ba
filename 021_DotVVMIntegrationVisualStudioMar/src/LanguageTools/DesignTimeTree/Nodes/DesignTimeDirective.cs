/*
 * Leaf design-time node for a markup directive: it exposes the directive node and its value text
 * and has no children, so visitors only call VisitDirective on it.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimeDirective : DesignTimeTreeNode, IAbstractDirective
    {
        /// <summary>
        /// CastTo and the plain cast in Value both expect the wrapped node to be a
        /// DothtmlDirectiveNode, which the constructor's parameter type ensures.
        /// </summary>
        public DothtmlDirectiveNode DirectiveNode => DothtmlNode.CastTo<DothtmlDirectiveNode>();

        public string Value => ((DothtmlDirectiveNode)DothtmlNode).Value;

        public DesignTimeDirective(DothtmlDirectiveNode node) : base(node)
        {
        }

        public override void Accept(IDesignTimeTreeVisitor visitor) => visitor.VisitDirective(this);

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor) { }

        public override IEnumerable<DesignTimeTreeNode> GetChildren() => Enumerable.Empty<DesignTimeTreeNode>();
    }
}
