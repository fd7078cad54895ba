/*
 * Defines a visitor over the design-time tree, with one Visit method per node kind: the view root,
 * controls, several property kinds, bindings and directives.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
	public interface IDesignTimeTreeVisitor
	{
		/// <summary>
		/// An implementation must supply all twelve methods, because none has a default body.
		/// </summary>
		void VisitControl(DesignTimeControl designTimeControl);
		void VisitPropertyBinding(DesignTimePropertyBinding designTimePropertyBinding);
		void VisitPropertyControl(DesignTimePropertyControl designTimePropertyControl);
		void VisitPropertyValue(DesignTimePropertyValue designTimePropertyValue);
		void VisitPropertyControlCollection(DesignTimePropertyControlCollection designTimePropertyControlCollection);
		void VisitView(DesignTimeTreeRoot designTimeTreeRoot);
		void VisitPropertyTemplate(DesignTimePropertyTemplate designTimePropertyTemplate);

		/// <summary>
		/// Import, base type and view model directives each have their own method besides the
		/// general VisitDirective.
		/// </summary>
		void VisitBinding(DesignTimeBinding binding);
		void VisitDirective(DesignTimeDirective directive);
		void VisitImportDirective(DesignTimeImportDirective directive);
		void VisitBaseTypeDirective(DesignTimeBaseTypeDirective directive);
		void VisitViewModelDirective(DesignTimeViewModelDirective directive);
	}
}
