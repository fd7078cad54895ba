/*
 * Builds the design-time tree for DotVVM markup: the control tree resolver calls each Build method
 * as it walks parsed dothtml syntax, and each call wraps the syntax node and its resolved metadata
 * in a matching DesignTime* node. Property descriptors and types are first turned into their
 * design-time form through the two injected factories. The tree is assembled through
 * AddChildControl and AddProperty, which cast the incoming abstractions back to concrete
 * design-time classes. The builder therefore only works when every control, binding, setter and
 * data context handed back to it was created by this builder and its design-time counterparts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.ViewCompiler;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;
using FunctionalExtensions = DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.FunctionalExtensions;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// Holds no state besides the two injected factories, so one instance can serve repeated Build
    /// calls.
    /// </summary>
    public class DesignTimeTreeBuilder : IAbstractTreeBuilder
    {
        /// <summary>
        /// Converts resolver property descriptors into design-time descriptors for every property
        /// node built here.
        /// </summary>
        private readonly DesignTimePropertyDescriptorFactory propertyDescriptorFactory;
        /// <summary>
        /// Converts a property's type into its design-time form when a binding's expected type is
        /// recorded.
        /// </summary>
        private readonly CompilationTypeFinder compilationTypeFinder;

        public DesignTimeTreeBuilder(DesignTimePropertyDescriptorFactory propertyDescriptorFactory, CompilationTypeFinder compilationTypeFinder)
        {
            this.propertyDescriptorFactory = propertyDescriptorFactory;
            this.compilationTypeFinder = compilationTypeFinder;
        }

        /// <summary>
        /// The root keeps the directives and master page descriptor so later lookups can reach them
        /// from the tree's top.
        /// </summary>
        public IAbstractTreeRoot BuildTreeRoot(IControlTreeResolver controlTreeResolver, IControlResolverMetadata metadata, DothtmlRootNode node, IDataContextStack dataContext,
            ImmutableDictionary<string, ImmutableList<IAbstractDirective>> directives, IAbstractControlBuilderDescriptor masterPage)
        {
            return new DesignTimeTreeRoot(node, metadata, dataContext, directives, masterPage);
        }

        public IAbstractControl BuildControl(IControlResolverMetadata metadata, DothtmlNode node, IDataContextStack dataContext)
        {
            return new DesignTimeControl(node, metadata, dataContext);
        }

        /// <summary>
        /// Keeps only the syntax node, the binding type from the options and the data context,
        /// which must be a DesignTimeDataContextStack.
        /// </summary>
        public IAbstractBinding BuildBinding(BindingParserOptions bindingOptions, IDataContextStack dataContext, DothtmlBindingNode node, IPropertyDescriptor property)
        {
            return new DesignTimeBinding(node, bindingOptions.BindingType, FunctionalExtensions.CastTo<DesignTimeDataContextStack>(dataContext));
        }

        /// <summary>
        /// Builds the same node as the overload above, from the same three inputs.
        /// </summary>
        public IAbstractBinding BuildBinding(BindingParserOptions bindingOptions, IDataContextStack dataContext, DothtmlBindingNode node, ITypeDescriptor resultType = null, Exception parsingError = null, object customData = null)
        {
            return new DesignTimeBinding(node, bindingOptions.BindingType, FunctionalExtensions.CastTo<DesignTimeDataContextStack>(dataContext));
        }

        public IAbstractPropertyBinding BuildPropertyBinding(IPropertyDescriptor property, IAbstractBinding binding, DothtmlAttributeNode sourceAttribute)
        {
            // Records an expected result type only for a plain, non-string property receiving a
            // non-command binding. For example, a bool property with a value binding gets the
            // design-time bool type, while a string property or a command binding leaves
            // ExpectedType unset. This changes the binding object itself before it is wrapped.
            if (!property.IsBindingProperty && property.PropertyType.FullName != "System.String"
            && !typeof(Framework.Binding.Expressions.ICommandBinding).IsAssignableFrom(binding.BindingType))
                FunctionalExtensions.CastTo<DesignTimeBinding>(binding).ExpectedType = compilationTypeFinder.EnsureDesignTime(property.PropertyType);
            // The direct cast throws InvalidCastException unless the binding came from one of the
            // BuildBinding methods above.
            return new DesignTimePropertyBinding(sourceAttribute, propertyDescriptorFactory.EnsureDesignTime(property), (DesignTimeBinding)binding);
        }

        public IAbstractPropertyControl BuildPropertyControl(IPropertyDescriptor property, IAbstractControl control, DothtmlElementNode wrapperElementNode)
        {
            // The child control must be a DesignTimeControl built by BuildControl.
            return new DesignTimePropertyControl(wrapperElementNode, propertyDescriptorFactory.EnsureDesignTime(property), (DesignTimeControl)control);
        }

        public IAbstractPropertyControlCollection BuildPropertyControlCollection(IPropertyDescriptor property, IEnumerable<IAbstractControl> controls, DothtmlElementNode wrapperElementNode)
        {
            // Cast throws on any control that is not a DesignTimeControl, and ToList enumerates at
            // once, so that error comes from this call.
            return new DesignTimePropertyControlCollection(wrapperElementNode, propertyDescriptorFactory.EnsureDesignTime(property), controls.Cast<DesignTimeControl>().ToList());
        }

        public IAbstractPropertyTemplate BuildPropertyTemplate(IPropertyDescriptor property, IEnumerable<IAbstractControl> templateControls, DothtmlElementNode wrapperElementNode)
        {
            // Template controls are copied into a list in the same way as a control collection, so
            // a non-design-time control fails here.
            return new DesignTimePropertyTemplate(wrapperElementNode, propertyDescriptorFactory.EnsureDesignTime(property), templateControls.Cast<DesignTimeControl>().ToList());
        }

        public IAbstractPropertyValue BuildPropertyValue(IPropertyDescriptor property, object value, DothtmlNode node)
        {
            // The value is stored as given, with no conversion to the property's type.
            return new DesignTimePropertyValue(node, propertyDescriptorFactory.EnsureDesignTime(property), value);
        }

        public IAbstractDirective BuildDirective(DothtmlDirectiveNode node) => new DesignTimeDirective(node);

        /// <summary>
        /// The parent must be a DesignTimeContentNode and the child a DesignTimeControl, or the
        /// casts throw.
        /// </summary>
        public void AddChildControl(IAbstractContentNode control, IAbstractControl child)
        {
          ( (DesignTimeContentNode) control).AddChildControl((DesignTimeControl) child);
        }

        /// <summary>
        /// Created with an empty import list, since an import directive declares an import rather
        /// than using one.
        /// </summary>
        public IAbstractImportDirective BuildImportDirective(DothtmlDirectiveNode node, BindingParserNode aliasSyntax, BindingParserNode nameSyntax)
        {
            return new DesignTimeImportDirective(node, aliasSyntax, nameSyntax, ImmutableList<NamespaceImport>.Empty);
        }

        /// <summary>
        /// This overload passes an empty import list; the overload with imports passes its list
        /// through.
        /// </summary>
        public IAbstractServiceInjectDirective BuildServiceInjectDirective(DothtmlDirectiveNode node, SimpleNameBindingParserNode nameSyntax, BindingParserNode typeSyntax)
        {
            return new DesignTimeServiceInjectDirective(node, nameSyntax, typeSyntax, ImmutableList<NamespaceImport>.Empty);

        }

        /// <summary>
        /// Always reports success with an empty error string; any handling of repeated setters is
        /// left to SetProperty.
        /// </summary>
        public bool AddProperty(IAbstractControl control, IAbstractPropertySetter setter, out string error)
        {
            ((DesignTimeContentNode) control).SetProperty((DesignTimePropertySetter) setter);
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Same node as the next overload, with an empty import list.
        /// </summary>
        public IAbstractBaseTypeDirective BuildBaseTypeDirective(DothtmlDirectiveNode directive, BindingParserNode nameSyntax)
        {
            return new DesignTimeBaseTypeDirective(directive, nameSyntax, ImmutableList<NamespaceImport>.Empty);
        }

        public IAbstractBaseTypeDirective BuildBaseTypeDirective(DothtmlDirectiveNode directive, BindingParserNode nameSyntax, ImmutableList<NamespaceImport> imports)
        {
            return new DesignTimeBaseTypeDirective(directive, nameSyntax, imports);
        }

        public IAbstractServiceInjectDirective BuildServiceInjectDirective(DothtmlDirectiveNode node, SimpleNameBindingParserNode nameSyntax, BindingParserNode typeSyntax, ImmutableList<NamespaceImport> imports)
        {
            return new DesignTimeServiceInjectDirective(node, nameSyntax, typeSyntax, imports);
        }

        public IAbstractViewModelDirective BuildViewModelDirective(DothtmlDirectiveNode directive, BindingParserNode nameSyntax)
        {
            return new DesignTimeViewModelDirective(directive, nameSyntax, ImmutableList<NamespaceImport>.Empty);
        }

        public IAbstractViewModelDirective BuildViewModelDirective(DothtmlDirectiveNode directive, BindingParserNode nameSyntax, ImmutableList<NamespaceImport> imports)
        {
            return new DesignTimeViewModelDirective(directive, nameSyntax, imports);
        }

        /// <summary>
        /// The public method returns the general directive interface, while the explicit
        /// implementation below returns the narrower view-module type that callers through
        /// IAbstractTreeBuilder see.
        /// </summary>
        public IAbstractDirective BuildViewModuleDirective(DothtmlDirectiveNode directiveNode, string modulePath, string resourceName)
        {
            return new DesignTimeViewModuleDirective(directiveNode, modulePath, resourceName);
        }

        IAbstractViewModuleDirective IAbstractTreeBuilder.BuildViewModuleDirective(DothtmlDirectiveNode directiveNode, string modulePath, string resourceName)
        {
            return new DesignTimeViewModuleDirective(directiveNode, modulePath, resourceName);
        }

        /// <summary>
        /// Only the directive, name, type, initializer, resolved attributes and imports reach the
        /// node; note the name comes before the type in the constructor call.
        /// </summary>
        public IAbstractPropertyDeclarationDirective BuildPropertyDeclarationDirective(DothtmlDirectiveNode directive, TypeReferenceBindingParserNode typeSyntax, SimpleNameBindingParserNode nameSyntax, BindingParserNode initializer, IList<IAbstractDirectiveAttributeReference> resolvedAttributes, BindingParserNode valueSyntaxRoot, ImmutableList<NamespaceImport> imports)
        {
            return new DesignTimePropertyDirective(directive, nameSyntax, typeSyntax, initializer, resolvedAttributes, imports);
        }

        /// <summary>
        /// The reference keeps only the type, property name and initializer syntax; the directive
        /// node and imports are not stored.
        /// </summary>
        public IAbstractDirectiveAttributeReference BuildPropertyDeclarationAttributeReference(DothtmlDirectiveNode directiveNode, IdentifierNameBindingParserNode propertyNameSyntax, TypeReferenceBindingParserNode typeSyntax, BindingParserNode initializer, ImmutableList<NamespaceImport> imports)
        {
            return new DesignTimeDirectiveAttributeReference(typeSyntax, propertyNameSyntax, initializer);
        }
    }
}
