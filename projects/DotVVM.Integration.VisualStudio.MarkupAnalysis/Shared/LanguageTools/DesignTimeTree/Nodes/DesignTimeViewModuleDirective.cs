/*
 * Design-time node for a view module directive that keeps the imported module and resource name
 * given to its constructor, exposed read-only through the view module directive interface.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes
{
    public sealed class DesignTimeViewModuleDirective : DesignTimeDirective, IAbstractViewModuleDirective
    {
        /// <summary>
        /// Both values are stored as passed; nothing here checks or resolves them.
        /// </summary>
        public string ImportedModule { get; }
        public string ImportedResourceName { get; }

        public DesignTimeViewModuleDirective(DothtmlDirectiveNode node, string importedModule, string importedResourceName)
            : base(node)
        {
            ImportedModule = importedModule;
            ImportedResourceName = importedResourceName;
        }
    }
}
