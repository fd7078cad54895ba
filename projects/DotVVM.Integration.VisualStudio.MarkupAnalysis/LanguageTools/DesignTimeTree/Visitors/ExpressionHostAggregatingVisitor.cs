/*
 * Collects into ExpressionHosts, in visit order, each binding and each import, view model, base
 * type, service injection and property directive found in the design-time tree. Directives reached
 * only through VisitDirective are not collected. Each override adds the node before calling the
 * base, so hosts nested below it follow it in the list.
 */
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
    public class ExpressionHostAggregatingVisitor: DesignTimeTreeVisitor
    {
        /// <summary>
        /// The list grows with every walk; a fresh instance per tree keeps results from mixing.
        /// </summary>
        public List<IDothtmlExpressionHost> ExpressionHosts { get; } = new List<IDothtmlExpressionHost>();

        public override void VisitBinding(DesignTimeBinding binding)
        {
            ExpressionHosts.Add(binding);
            base.VisitBinding(binding);
        }

        public override void VisitImportDirective(DesignTimeImportDirective directive)
        {
            ExpressionHosts.Add(directive);
            base.VisitImportDirective(directive);
        }

        public override void VisitViewModelDirective(DesignTimeViewModelDirective directive)
        {
            ExpressionHosts.Add(directive);
            base.VisitViewModelDirective(directive);
        }

        public override void VisitBaseTypeDirective(DesignTimeBaseTypeDirective directive)
        {
            ExpressionHosts.Add(directive);
            base.VisitBaseTypeDirective(directive);
        }

        public override void VisistServiceInjectDirective(DesignTimeServiceInjectDirective directive)
        {
            ExpressionHosts.Add(directive);
            base.VisistServiceInjectDirective(directive);
        }

        public override void VisitPropertyDirective(DesignTimePropertyDirective directive)
        {
            ExpressionHosts.Add(directive);
            base.VisitPropertyDirective(directive);
        }
    }
}
