/*
 * Searches the design-time tree for the DesignTimeBinding built from a given parser node: set
 * BindingNode, visit the tree, then read Binding, which stays unchanged if nothing matches.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
    public class BindingFindingVisitor: DesignTimeTreeVisitor
    {
        public DesignTimeBinding Binding { get; set; }

        public DothtmlBindingNode BindingNode { get; set; }

        public override void VisitBinding(DesignTimeBinding binding)
        {
            if (binding.BindingNode == BindingNode)
            {
                // The walk does not stop on a match; a later match would replace this one.
                Binding = binding;
            }
            base.VisitBinding(binding);
        }
    }
}
