/*
 * Builds a design-time control tree from parsed dothtml: a control tree resolver calls these
 * factory methods as it walks the markup, and each one wraps the syntax node and its resolved
 * metadata in a matching DesignTime node. Property descriptors and types pass through the shared
 * DesignTimeControlResolver's EnsureDesignTime before they are stored. Controls, bindings and
 * setters handed back to this builder are cast to their DesignTime types, so anything else makes
 * the cast throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeTreeBuilder : IAbstractTreeBuilder
    {
        /// <summary>
        /// Shared resolver that turns property descriptors and types into their design-time form;
        /// it is assigned once in the constructor and used by most of the property builders.
        /// </summary>
        private readonly DesignTimeControlResolver controlResolver;

        public DesignTimeTreeBuilder(DesignTimeControlResolver designTimeControlResolver)
        {
            controlResolver = designTimeControlResolver;
        }

        public IAbstractTreeRoot BuildTreeRoot(
            IControlTreeResolver controlTreeResolver,
            IControlResolverMetadata metadata,
            DothtmlRootNode node,
            IDataContextStack dataContext,
            IReadOnlyDictionary<string, IReadOnlyList<IAbstractDirective>> directives
        )
        {
            return new DesignTimeTreeRoot(node, metadata, dataContext, directives);
        }

        public IAbstractControl BuildControl(IControlResolverMetadata metadata, DothtmlNode node, IDataContextStack dataContext)
        {
            return new DesignTimeControl(node, metadata, dataContext);
        }

        /// <summary>
        /// Only the node, the binding type from the options and the data context are kept; the
        /// result type, parsing error and custom data are ignored. The data context must be a
        /// DesignTimeDataContextStack for the cast to succeed.
        /// </summary>
        public IAbstractBinding BuildBinding(BindingParserOptions bindingOptions, IDataContextStack dataContext, DothtmlBindingNode node, ITypeDescriptor resultType = null, Exception parsingError = null, object customData = null)
        {
            return new DesignTimeBinding(node, bindingOptions.BindingType, dataContext.CastTo<DesignTimeDataContextStack>());
        }

        public IAbstractPropertyBinding BuildPropertyBinding(IPropertyDescriptor property, IAbstractBinding binding, DothtmlAttributeNode sourceAttribute)
        {
            // Sets an expected type only when the property does not itself hold a binding, is not
            // string-typed and is not given a command binding. For example, a bool property with a
            // value binding gets ExpectedType bool, while a string property or a command binding
            // leaves it unset. The string check compares full names because PropertyType is a type
            // descriptor, not a Type.
            if (!property.IsBindingProperty
                && property.PropertyType.FullName != typeof(string).FullName
                && !typeof(ICommandBinding).IsAssignableFrom(binding.BindingType))
            {
                binding.CastTo<DesignTimeBinding>().ExpectedType = controlResolver.EnsureDesignTime(property.PropertyType);
            }

            // The direct cast means the binding must be the DesignTimeBinding that BuildBinding
            // produced.
            return new DesignTimePropertyBinding(sourceAttribute, controlResolver.EnsureDesignTime(property), (DesignTimeBinding) binding);
        }

        public IAbstractPropertyControl BuildPropertyControl(IPropertyDescriptor property, IAbstractControl control, DothtmlElementNode wrapperElementNode)
        {
            return new DesignTimePropertyControl(wrapperElementNode, controlResolver.EnsureDesignTime(property), (DesignTimeControl) control);
        }

        public IAbstractPropertyControlCollection BuildPropertyControlCollection(IPropertyDescriptor property, IEnumerable<IAbstractControl> controls,
            DothtmlElementNode wrapperElementNode)
        {
            // ToList copies the controls into a list right away, so a control that is not a
            // DesignTimeControl throws here rather than later.
            return new DesignTimePropertyControlCollection(wrapperElementNode, controlResolver.EnsureDesignTime(property),
                controls.Cast<DesignTimeControl>().ToList());
        }

        public IAbstractPropertyTemplate BuildPropertyTemplate(
            IPropertyDescriptor property,
            IEnumerable<IAbstractControl> templateControls,
            DothtmlElementNode wrapperElementNode
        )
        {
            return new DesignTimePropertyTemplate(wrapperElementNode, controlResolver.EnsureDesignTime(property), templateControls.Cast<DesignTimeControl>().ToList());
        }

        public IAbstractPropertyValue BuildPropertyValue(IPropertyDescriptor property, object value, DothtmlNode node)
        {
            return new DesignTimePropertyValue(node, controlResolver.EnsureDesignTime(property), value);
        }

        public IAbstractDirective BuildDirective(DothtmlDirectiveNode node)
        {
            return new DesignTimeDirective(node);
        }

        /// <summary>
        /// The parent must be a DesignTimeContentNode and the child a DesignTimeControl, or the
        /// casts throw.
        /// </summary>
        public void AddChildControl(IAbstractContentNode control, IAbstractControl child)
        {
            ((DesignTimeContentNode) control).AddChildControl((DesignTimeControl) child);
        }

        public IAbstractImportDirective BuildImportDirective(DothtmlDirectiveNode node, BindingParserNode aliasSyntax, BindingParserNode nameSyntax)
        {
            return new DesignTimeImportDirective(node, aliasSyntax, nameSyntax);
        }

        public bool AddProperty(IAbstractControl control, IAbstractPropertySetter setter, out string error)
        {
            ((DesignTimeControl) control).SetProperty((DesignTimePropertySetter)setter);
                                
            // No checks are made here: the call always reports success with an empty error, and
            // any handling of a repeated property is left to SetProperty.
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
