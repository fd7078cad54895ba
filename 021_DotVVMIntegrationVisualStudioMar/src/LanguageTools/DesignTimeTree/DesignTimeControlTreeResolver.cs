/*
 * Builds the design-time control tree from compilation symbols. Control types and data-context
 * stacks are made from descriptors converted by DesignTimeControlResolver. The import, baseType
 * and viewModel directives are filled by injected resolvers after base processing. Every binding
 * is registered with BindingRegistry and, depending on the persistent environment configuration,
 * resolved at once or given a callback for later, optionally in bulk. Errors from data-context
 * changes and control resolution are attached to the markup nodes instead of propagating, and
 * content resolution can be deferred when AllowLazyContent is set.
 */
using System;
using System.Collections.Generic;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotvvmControl = DotVVM.Framework.Controls.DotvvmControl;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeControlTreeResolver : ControlTreeResolverBase
    {
        /// <summary>
        /// Casts the base class's resolver on each access; the constructor only accepts a
        /// DesignTimeControlResolver.
        /// </summary>
        public DesignTimeControlResolver ControlResolver => controlResolver.CastTo<DesignTimeControlResolver>();
        public BindingRegistry BindingRegistry { get; }

        private readonly ImportDirectiveResolver importDirectiveResolver;
        private readonly TypeDirectiveResolver viewModelDirectiveResolver;
        private readonly TypeDirectiveResolver baseTypeDirectiveResolver;
        private readonly IEnvironmentConfigurationProvider environmentConfigurationProvider;

        /// <summary>
        /// When true, the content of DesignTimeControl nodes is stored as a deferred action instead
        /// of being resolved during tree building.
        /// </summary>
        public bool AllowLazyContent { get; set; }

        public DesignTimeControlTreeResolver(DesignTimeControlResolver controlResolver, IAbstractTreeBuilder treeBuilder,
            BindingRegistry bindingRegistry, ImportDirectiveResolver importDirectiveResolver,
            TypeDirectiveResolver viewModelDirectiveResolver, TypeDirectiveResolver baseTypeDirectiveResolver, IEnvironmentConfigurationProvider environmentConfigurationProvider) : base(controlResolver, treeBuilder)
        {
            this.BindingRegistry = bindingRegistry;
            this.importDirectiveResolver = importDirectiveResolver;
            this.viewModelDirectiveResolver = viewModelDirectiveResolver;
            this.baseTypeDirectiveResolver = baseTypeDirectiveResolver;
            this.environmentConfigurationProvider = environmentConfigurationProvider;
        }


        protected override IControlType CreateControlType(ITypeDescriptor wrapperType, string virtualPath)
        {
            var type = ControlResolver.EnsureDesignTime(wrapperType);
            if (type == null) return null;
            return new DesignTimeControlType(type, virtualPath: virtualPath);
        }

        protected override IDataContextStack CreateDataContextTypeStack(ITypeDescriptor viewModelType, ITypeDescriptor wrapperType = null,
            IDataContextStack parentDataContextStack = null, IReadOnlyList<NamespaceImport> imports = null)
        {
            // No stack is built without a view model, or when there is neither a wrapper type nor
            // a parent stack.
            if (viewModelType == null || (wrapperType == null && parentDataContextStack == null))
                return null;

            // A parent stack of another kind is passed on as null, and so is a type
            // EnsureDesignTime cannot map.
            return new DesignTimeDataContextStack(ControlResolver.EnsureDesignTime(viewModelType)?.Symbol,
                parentDataContextStack as DesignTimeDataContextStack, ControlResolver.EnsureDesignTime(wrapperType)?.Symbol, imports);
        }

        protected override IAbstractDirective ProcessImportDirective(DothtmlDirectiveNode directiveNode)
        {
            var directive = base.ProcessImportDirective(directiveNode);
            // The base creates the directive, then the resolver fills in its design-time data; the
            // cast needs the tree builder to produce DesignTimeImportDirective.
            importDirectiveResolver.PopulateDirective(directive.CastTo<DesignTimeImportDirective>());

            return directive;
        }

        protected override IAbstractDirective ProcessBaseTypeDirective(DothtmlDirectiveNode directiveNode)
        {
            var directive = base.ProcessBaseTypeDirective(directiveNode);
            baseTypeDirectiveResolver.PopulateDirective(directive.CastTo<DesignTimeBaseTypeDirective>());

            return directive;
        }

        protected override IAbstractDirective ProcessViewModelDirective(DothtmlDirectiveNode directiveNode)
        {
            var directive = base.ProcessViewModelDirective(directiveNode);
            viewModelDirectiveResolver.PopulateDirective(directive.CastTo<DesignTimeViewModelDirective>());

            return directive;
        }

        protected override object ConvertValue(string value, ITypeDescriptor propertyType)
        {
            // Attribute values stay raw strings and are never converted to the property type.
            return value;
        }

        protected override IAbstractBinding CompileBinding(DothtmlBindingNode node, BindingParserOptions bindingOptions, IDataContextStack context)
        {
            var bindingExtension = treeBuilder.BuildBinding(bindingOptions, context, node).CastTo<DesignTimeBinding>();

            // Registered before either branch, so the syntax-to-binding link exists whether
            // resolution is eager or lazy.
            BindingRegistry.SetSyntaxToBindingReference(bindingExtension);
                    
            // The configuration is read again for every binding, so a change applies to bindings
            // compiled afterwards.
            if (environmentConfigurationProvider.GetConfiguration().GetPersistent().UseLazyBindings)
            {
                // Lazy mode returns the binding unresolved; the callback resolves it through the
                // registry on demand.
                bindingExtension.ResolveCallback = b => BindingRegistry.ResolveBinding(b);
                if (environmentConfigurationProvider.GetConfiguration().GetPersistent().UseBulkBindings)
                    BindingRegistry.AddToBulk(bindingExtension);

                return bindingExtension;
            }
            else
                return BindingRegistry.ResolveBinding(bindingExtension);
        }

        protected override IDataContextStack GetDataContextChange(IDataContextStack dataContext,
            IAbstractControl control, IPropertyDescriptor property)
        {
            try
            {
                return base.GetDataContextChange(dataContext, control, property);
            }
            catch (Exception ex)
            {
                // Any failure becomes an error on the control's node, and null means no
                // data-context change.
                control.DothtmlNode.AddError(ex.Message);
                return null;
            }
        }

        protected override void ResolveControlContentImmediately(IAbstractControl abstractControl, List<DothtmlNode> content)
        {
            if (abstractControl is DesignTimeControl designTimeControl
                && AllowLazyContent)
            {
                // The closure keeps the content list, so invoking the action later runs the base
                // resolution on the same nodes.
                designTimeControl.ResolveContentAction =
                    () => base.ResolveControlContentImmediately(abstractControl, content);
            }
            else
            {
                base.ResolveControlContentImmediately(abstractControl, content);
            }
        }

        protected override bool LogError(Exception exception, DothtmlNode node)
        {
            // Every exception is recorded on the node with the same prefix, and the method returns
            // true for all of them.
            node.AddError($"The control could not be resolved. {exception.Message}");
            return true;
        }
    }
}
