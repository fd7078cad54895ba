/*
 * Supplies DotVVM's control tree resolver with the design-time node types: each Build method wraps
 * the given syntax node, descriptor and data context in the matching DesignTime node. The resolver
 * then hands these objects back through AddChildControl, AddProperty and the property builders.
 * Those methods cast them straight to the DesignTime types, so they expect every node and setter
 * to come from this builder. Property descriptors pass through the shared control resolver's
 * EnsureDesignTime before they are stored. Bindings also receive an expected result type,
 * depending on the property they are assigned to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeTreeBuilder : IAbstractTreeBuilder
    {
        /// <summary>
        /// Shared resolver used to turn framework property and type descriptors into design-time
        /// ones.
        /// </summary>
        private readonly DesignTimeControlResolver controlResolver;

        public DesignTimeTreeBuilder(DesignTimeControlResolver designTimeControlResolver)
        {
            this.controlResolver = designTimeControlResolver;
        }

        /// <summary>
        /// The resolver argument is not used; the root keeps only the syntax node, metadata, data
        /// context and directives.
        /// </summary>
        public IAbstractTreeRoot BuildTreeRoot(IControlTreeResolver controlTreeResolver, IControlResolverMetadata metadata, DothtmlRootNode node, IDataContextStack dataContext, IReadOnlyDictionary<string, IReadOnlyList<IAbstractDirective>> directives)
        {
            return new DesignTimeTreeRoot(node, metadata, dataContext, directives);
        }

        public IAbstractControl BuildControl(IControlResolverMetadata metadata, DothtmlNode node, IDataContextStack dataContext)
        {
            return new DesignTimeControl(node, metadata, dataContext);
        }

        public IAbstractBinding BuildBinding(BindingParserOptions bindingOptions, IDataContextStack dataContext, DothtmlBindingNode node, IPropertyDescriptor property)
        {
            // The property is ignored here; the expected type is assigned later in
            // BuildPropertyBinding.
            return new DesignTimeBinding(node, bindingOptions.BindingType, dataContext.CastTo<DesignTimeDataContextStack>());
        }

        public IAbstractBinding BuildBinding(BindingParserOptions bindingOptions, IDataContextStack dataContext, DothtmlBindingNode node, ITypeDescriptor resultType = null, Exception parsingError = null, object customData = null)
        {
            // Result type, parsing error and custom data are all ignored, so this produces the
            // same binding as the other overload.
            return new DesignTimeBinding(node, bindingOptions.BindingType, dataContext.CastTo<DesignTimeDataContextStack>());
        }

        public IAbstractPropertyBinding BuildPropertyBinding(IPropertyDescriptor property, IAbstractBinding binding, DothtmlAttributeNode sourceAttribute)
        {
            // ExpectedType is set only for a non-binding property whose type is not string, when
            // the binding is not a command binding.
            if (!property.IsBindingProperty)
            {
                // For example, a value binding on an int property receives an int expected type.
                // On a string property, or as a command binding, it keeps no expected type. The
                // string check compares full type names.
                if (property.PropertyType.FullName != typeof(string).FullName && !typeof(ICommandBinding).IsAssignableFrom(binding.BindingType))
                {
                    binding.CastTo<DesignTimeBinding>().ExpectedType = controlResolver.EnsureDesignTime(property.PropertyType);
                }
            }

            // The direct cast throws InvalidCastException if the binding was not created by this
            // builder.
            return new DesignTimePropertyBinding(
                    sourceAttribute,
                    controlResolver.EnsureDesignTime(property),
                    (DesignTimeBinding)binding);
        }

        public IAbstractPropertyControl BuildPropertyControl(IPropertyDescriptor property, IAbstractControl control,
            DothtmlElementNode wrapperElementNode)
        {
            return new DesignTimePropertyControl(
                    wrapperElementNode,
                    controlResolver.EnsureDesignTime(property),
                    (DesignTimeControl)control);
        }

        public IAbstractPropertyControlCollection BuildPropertyControlCollection(IPropertyDescriptor property,
            IEnumerable<IAbstractControl> controls, DothtmlElementNode wrapperElementNode)
        {
            // Cast<DesignTimeControl> is enumerated by ToList here, so a control of another type
            // fails while the collection is being built.
            return new DesignTimePropertyControlCollection(
                    wrapperElementNode,
                    controlResolver.EnsureDesignTime(property),
                    controls.Cast<DesignTimeControl>().ToList());
        }

        public IAbstractPropertyTemplate BuildPropertyTemplate(IPropertyDescriptor property,
            IEnumerable<IAbstractControl> templateControls, DothtmlElementNode wrapperElementNode)
        {
            return new DesignTimePropertyTemplate(
                wrapperElementNode,
                controlResolver.EnsureDesignTime(property),
                templateControls.Cast<DesignTimeControl>().ToList());
        }

        public IAbstractPropertyValue BuildPropertyValue(IPropertyDescriptor property, object value, DothtmlNode node)
        {
            return new DesignTimePropertyValue(
                node,
                controlResolver.EnsureDesignTime(property),
                value);
        }

        public IAbstractDirective BuildDirective(DothtmlDirectiveNode node)
        {
            return new DesignTimeDirective(node);
        }

        /// <summary>
        /// The content node and child must both be design-time types, otherwise the casts throw.
        /// </summary>
        public void AddChildControl(IAbstractContentNode control, IAbstractControl child)
        {
            ((DesignTimeContentNode)control).AddChildControl((DesignTimeControl)child);
        }

        public IAbstractImportDirective BuildImportDirective(DothtmlDirectiveNode node, BindingParserNode aliasSyntax,  BindingParserNode nameSyntax)
        {
            return new DesignTimeImportDirective(node, aliasSyntax, nameSyntax);
        }

        public IAbstractServiceInjectDirective BuildServiceInjectDirective(DothtmlDirectiveNode node, SimpleNameBindingParserNode nameSyntax, BindingParserNode typeSyntax)
        {
            return new DesignTimeServiceInjectDirective(node, nameSyntax, typeSyntax);
        }

        /// <summary>
        /// Every setter is recorded and success is reported with an empty error, so no property
        /// conflict is ever reported from here.
        /// </summary>
        public bool AddProperty(IAbstractControl control, IAbstractPropertySetter setter, out string error)
        {
            ((DesignTimeControl)control).SetProperty((DesignTimePropertySetter)setter);
            error = string.Empty;
            return true;
        }


        public IAbstractViewModelDirective BuildViewModelDirective(DothtmlDirectiveNode directive, BindingParserNode nameSyntax)
        {
            return new DesignTimeViewModelDirective(directive, nameSyntax);
        }
        public IAbstractBaseTypeDirective BuildBaseTypeDirective(DothtmlDirectiveNode directive, BindingParserNode nameSyntax)
        {
            return new DesignTimeBaseTypeDirective(directive, nameSyntax);
        }
    }
}
