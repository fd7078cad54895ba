/*
 * Defines a visitor over the design-time tree with one method per node kind: the view root,
 * controls, bindings, the property kinds and the directive kinds. The node type passed to each
 * method determines which callback an implementation handles.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
    /// <summary>
    /// Property callbacks cover bindings, plain values, single controls, control collections and
    /// templates.
    /// </summary>
    public interface IDesignTimeTreeVisitor
    {
        void VisitControl(DesignTimeControl designTimeControl);
        void VisitPropertyBinding(DesignTimePropertyBinding designTimePropertyBinding);
        void VisitPropertyControl(DesignTimePropertyControl designTimePropertyControl);
        void VisitPropertyValue(DesignTimePropertyValue designTimePropertyValue);
        void VisitPropertyControlCollection(DesignTimePropertyControlCollection designTimePropertyControlCollection);
        void VisitView(DesignTimeTreeRoot designTimeTreeRoot);
        void VisitPropertyTemplate(DesignTimePropertyTemplate designTimePropertyTemplate);
        void VisitBinding(DesignTimeBinding binding);

        /// <summary>
        /// Besides the general VisitDirective, there is one callback each for import, base type,
        /// view model, service inject and property directives.
        /// </summary>
        void VisitDirective(DesignTimeDirective directive);
        void VisitImportDirective(DesignTimeImportDirective directive);
        void VisitBaseTypeDirective(DesignTimeBaseTypeDirective directive);
        void VisitViewModelDirective(DesignTimeViewModelDirective directive);
        void VisistServiceInjectDirective(DesignTimeServiceInjectDirective directive);
        void VisitPropertyDirective(DesignTimePropertyDirective directive);
    }
}
