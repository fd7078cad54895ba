/*
 * Base visitor for the design-time tree in which every node-specific Visit method falls back to
 * DefaultVisit, and DefaultVisit hands this visitor to the node's children. A subclass overrides
 * one Visit method to act on one node kind, or DefaultVisit to act on all of them, and calls the
 * base to keep descending. Leaving out the base call stops the walk below that node.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
    public class DesignTimeTreeVisitor : IDesignTimeTreeVisitor
    {

        public virtual void VisitControl(DesignTimeControl designTimeControl)
        {
            DefaultVisit(designTimeControl);
        }

        public virtual void VisitPropertyBinding(DesignTimePropertyBinding designTimePropertyBinding)
        {
            DefaultVisit(designTimePropertyBinding);
        }

        public virtual void VisitPropertyControl(DesignTimePropertyControl designTimePropertyControl)
        {
            DefaultVisit(designTimePropertyControl);
        }

        public virtual void VisitPropertyControlCollection(DesignTimePropertyControlCollection designTimePropertyControlCollection)
        {
            DefaultVisit(designTimePropertyControlCollection);
        }

        public virtual void VisitPropertyTemplate(DesignTimePropertyTemplate designTimePropertyTemplate)
        {
            DefaultVisit(designTimePropertyTemplate);
        }

        public virtual void VisitPropertyValue(DesignTimePropertyValue designTimePropertyValue)
        {
            DefaultVisit(designTimePropertyValue);
        }

        public virtual void VisitView(DesignTimeTreeRoot designTimeTreeRoot)
        {
            DefaultVisit(designTimeTreeRoot);
        }

        public virtual void VisitBinding(DesignTimeBinding binding)
        {
            DefaultVisit(binding);
        }

        /// <summary>
        /// VisitDirective is separate from the specific directive methods below, so overriding it
        /// does not cover import, base type, view model, service or property directives.
        /// </summary>
        public virtual void VisitDirective(DesignTimeDirective directive)
        {
            DefaultVisit(directive);
        }

        public virtual void VisitImportDirective(DesignTimeImportDirective directive)
        {
            DefaultVisit(directive);
        }

        public virtual void VisitBaseTypeDirective(DesignTimeBaseTypeDirective directive)
        {
            DefaultVisit(directive);
        }

        public virtual void VisitViewModelDirective(DesignTimeViewModelDirective directive)
        {
            DefaultVisit(directive);
        }

        /// <summary>
        /// Subclasses must override this name as spelled to handle service injection directives.
        /// </summary>
        public virtual void VisistServiceInjectDirective(DesignTimeServiceInjectDirective directive)
        {
            DefaultVisit(directive);
        }

        /// <summary>
        /// The node's AcceptChildren decides which children are visited and in what order.
        /// </summary>
        public virtual void DefaultVisit(DesignTimeTreeNode node)
        {
            node.AcceptChildren(this);
        }

        public virtual void VisitPropertyDirective(DesignTimePropertyDirective directive)
        {
            DefaultVisit(directive);
        }
    }
}
