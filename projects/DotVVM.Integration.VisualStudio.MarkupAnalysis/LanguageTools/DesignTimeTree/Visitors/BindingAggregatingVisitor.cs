/*
 * Gathers every DesignTimeBinding met while walking the design-time tree into Bindings, in visit
 * order.
 */
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
    public class BindingAggregatingVisitor: DesignTimeTreeVisitor
    {
        public override void VisitBinding(DesignTimeBinding binding)
        {
            Bindings.Add(binding);
            // Calling the base keeps the walk going, so bindings inside this binding's subtree are
            // also collected.
            base.VisitBinding(binding);
        }

        public List<DesignTimeBinding> Bindings { get; } = new List<DesignTimeBinding>();
    }
}
