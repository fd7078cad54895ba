/*
 * Root of the design-time tree for a whole view. It adds the page's directives, grouped by name,
 * to the content node it extends. Directives are parented to the root, visited before the content,
 * and listed after the content children.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimeTreeRoot : DesignTimeContentNode, IAbstractTreeRoot
    {
        public Dictionary<string, List<IAbstractDirective>> Directives { get; }

        public DesignTimeTreeRoot(DothtmlRootNode node, IControlResolverMetadata metadata, IDataContextStack dataContext, IReadOnlyDictionary<string, IReadOnlyList<IAbstractDirective>> directives) : base(node, metadata, dataContext)
        {
            // Builds a new dictionary and new lists, so later changes to the source collections do
            // not reach the root.
            Directives = directives.ToDictionary(d => d.Key, d => d.Value.ToList());
            // Every directive must be a DesignTimeDirective, or the cast throws.
            Directives.Values.SelectMany(d => d).ToList().ForEach(d => { ((DesignTimeDirective)d).Parent = this; });
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitView(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            foreach (var directive in Directives.Values)
            {
                // Entries that are not DesignTimeDirective are skipped by the visitor.
                directive.ForEach(d => (d as DesignTimeDirective)?.Accept(visitor));
            }
            base.AcceptChildren(visitor);
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            // Content children come first, then every directive in group order.
            return base.GetChildren().Concat(Directives.Values.SelectMany(d => d).Cast<DesignTimeDirective>());
        }
    }
}
