/*
 * Root node of the design-time tree for one markup file. It extends the content node with the
 * file's directives grouped by name, a file name and a master page. The constructor copies the
 * immutable directive map into mutable lists and makes the root the parent of every directive.
 * AcceptChildren visits the directives before the inherited content children, while GetChildren
 * lists the inherited children first and the directives after them.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.ViewCompiler;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimeTreeRoot : DesignTimeContentNode, IAbstractTreeRoot
    {
        public Dictionary<string, List<IAbstractDirective>> Directives { get; }

        public string FileName { get; set; }

        public IAbstractControlBuilderDescriptor MasterPage { get; }

        public IEnumerable<IPropertyDescriptor> PropertyNames => Properties.Keys;

        /// <summary>
        /// Builds an interface-typed pair for each entry of the inherited Properties map, again on
        /// every enumeration.
        /// </summary>
        IEnumerable<KeyValuePair<IPropertyDescriptor, IAbstractPropertySetter>> IAbstractControl.Properties => Properties.Select(p => new KeyValuePair<IPropertyDescriptor, IAbstractPropertySetter>(p.Key, p.Value));

        public object[] ConstructorParameters { get => throw new NotImplementedDotvvmFunctionException(); set => throw new NotImplementedDotvvmFunctionException(); }

        public DesignTimeTreeRoot(DothtmlRootNode node, IControlResolverMetadata metadata, IDataContextStack dataContext, ImmutableDictionary<string, ImmutableList<IAbstractDirective>> directives, IAbstractControlBuilderDescriptor masterPage) : base(node, metadata, dataContext)
        {
            this.Directives = directives.ToDictionary(d => d.Key, d => d.Value.ToList());
            // The direct cast requires every directive to be a DesignTimeDirective; any other
            // implementation throws InvalidCastException during construction.
            directives.SelectMany(d => d.Value).ToList().ForEach(d => ((DesignTimeDirective)d).Parent = this);
            MasterPage = masterPage;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitView(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            foreach (var d in Directives.Values)
            {
                // The as-cast here skips a directive of any other type instead of throwing.
                d.ForEach(directive => (directive as DesignTimeDirective)?.Accept(visitor));
            }

            base.AcceptChildren(visitor);
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            // Cast is deferred, so a directive that is not a DesignTimeDirective throws only when
            // enumeration reaches it.
            return base.GetChildren().Concat(Directives.Values.SelectMany(d => d.Cast<DesignTimeDirective>()));
        }

        public bool TryGetProperty(IPropertyDescriptor property, out IAbstractPropertySetter value)
        {
            throw new NotImplementedDotvvmFunctionException();
        }
    }
}
