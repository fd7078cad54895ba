/*
 * Adapts the framework's control tree resolution to design time, building trees from markup while
 * it is being edited. Types met during resolution become design-time descriptors through the
 * compilation type finder, and hard-coded attribute values stay raw strings. Each binding is
 * registered with the binding registry and then either resolved at once or left with a callback,
 * as the persistent environment configuration decides. Failures in data context changes and
 * control resolution become errors on the markup nodes instead of propagating. Control content can
 * be deferred when AllowLazyContent is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Directives;
using DotVVM.Framework.Compilation.Parser.Dothtml;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.ViewCompiler;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree;
using DotVVM.Framework.Controls.Infrastructure;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeControlTreeResolver : ControlTreeResolverBase
    {
        private readonly IEnvironmentConfigurationProvider environmentConfigurationProvider;
        private readonly CompilationTypeFinder compilationTypeFinder;
        /// <summary>
        /// Each resolver instance gets its own Guid when it is created.
        /// </summary>
        public Guid ID { get; } = Guid.NewGuid();

        public DesignTimeControlResolver ControlResolver =>
            controlResolver.CastTo<DesignTimeControlResolver>();

        [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
        public IDesignTimeResolverProvider TreeResolverProvider { get; }
        public BindingRegistry BindingRegistry { get; }

        public DesignTimeControlTreeResolver(
            IDesignTimeResolverProvider treeResolverProvider,
            DesignTimeControlResolver controlResolver,
            IAbstractTreeBuilder treeBuilder,
            BindingRegistry bindingRegistry,
            IEnvironmentConfigurationProvider environmentConfigurationProvider,
            CompilationTypeFinder compilationTypeFinder,
            MarkupDirectiveCompilerPipelineBase directiveCompilerPipeline,
            DotvvmConfiguration configuration) : base(controlResolver, treeBuilder, directiveCompilerPipeline, configuration)
        {
            this.TreeResolverProvider = treeResolverProvider;
            BindingRegistry = bindingRegistry;
            this.environmentConfigurationProvider = environmentConfigurationProvider;
            this.compilationTypeFinder = compilationTypeFinder;
        }

        /// <summary>
        /// When true, the content of DesignTimeControl nodes is stored as an action on the control
        /// instead of being resolved during the tree walk; other controls are resolved at once
        /// either way.
        /// </summary>
        public bool AllowLazyContent { get; set; }

        /// <inheritdoc />
        protected override IControlType CreateControlType(ITypeDescriptor wrapperType, string virtualPath)
        {
            var designTypeDescriptor = compilationTypeFinder.EnsureDesignTime(wrapperType);
            if (designTypeDescriptor == null)
            {
                // When the type finder yields no design-time descriptor, the caller gets no
                // control type.
                return null;
            }
            return new DesignTimeControlType(designTypeDescriptor, virtualPath: virtualPath);
        }

        /// <inheritdoc />
        protected override IDataContextStack CreateDataContextTypeStack(ITypeDescriptor viewModelType, IDataContextStack parentDataContextStack = null,
            IReadOnlyList<NamespaceImport> imports = null, IReadOnlyList<BindingExtensionParameter> extensionParameters = null, bool serverSideOnly = false)
        {
            var designTimeVMDescriptor = compilationTypeFinder.EnsureDesignTime(viewModelType);
            // The parent is cast with as, so a parent that isn't a DesignTimeDataContextStack
            // becomes null and the new stack starts without a parent.
            var parameter = parentDataContextStack as DesignTimeDataContextStack;
            // Null imports or extension parameters stay null here, which makes the new stack take
            // its parent's lists.
            var namespaceImports = imports?.ToImmutableArray();
            var extension = extensionParameters?.ToImmutableArray();
            return new DesignTimeDataContextStack(designTimeVMDescriptor, parameter, namespaceImports, extension, serverSideOnly);
        }
        
        /// <inheritdoc />
        protected override object ConvertValue(string value, ITypeDescriptor propertyType)
        {
            // Values are kept as the raw markup string, with no conversion to propertyType.
            return value;
        }
        
        /// <inheritdoc />
        protected override IAbstractBinding CompileBinding(DothtmlBindingNode node, BindingParserOptions bindingOptions,
            IDataContextStack context, IPropertyDescriptor property)
        {
            var newConstruct = treeBuilder.BuildBinding(bindingOptions, context, node, property)
                .CastTo<DesignTimeBinding>();

            // Registration happens before either branch below, so the binding is recorded whether
            // it is resolved now or later.
            BindingRegistry.SetSyntaxToBindingReference(newConstruct);

            // On the lazy path the binding is returned unresolved and is resolved through
            // ResolveCallback on request; bulk mode, which adds it to the registry's bulk set,
            // applies only on this path.
            if (environmentConfigurationProvider.GetConfiguration().GetPersistent().UseLazyBindings)
            {
                newConstruct.ResolveCallback = (b) => BindingRegistry.ResolveBinding(b);
                if (environmentConfigurationProvider.GetConfiguration().GetPersistent().UseBulkBindings)
                {
                    BindingRegistry.AddToBulk(newConstruct);
                }
                
                return newConstruct;
            }
            
            // Eager path: the registry's resolved result is returned in place of the unresolved
            // construct.
            return BindingRegistry.ResolveBinding(newConstruct);
        }

        protected override IDataContextStack GetDataContextChange(IDataContextStack dataContext, IAbstractControl control, IPropertyDescriptor property)
        {
            try
            {
                // An exception here becomes an error on the control's node, and null is returned
                // instead of letting it propagate.
                return base.GetDataContextChange(dataContext, control, property);
            }
            catch (Exception exception)
            {
                control.DothtmlNode.AddError(exception.Message);
                return null;
            }
        }

        protected override void ResolveControlContentImmediately(IAbstractControl abstractControl, List<DothtmlNode> content)
        {
            // Content is resolved at once unless the control is a DesignTimeControl and
            // AllowLazyContent is set.
            if (!(abstractControl is DesignTimeControl designTimeControl) || !AllowLazyContent)
            {
                base.ResolveControlContentImmediately(abstractControl, content);
                return;
            }

            // The lambda holds the same control and content list, so the base resolution runs only
            // when ResolveContentAction is invoked and sees the list as it is then.
            designTimeControl.ResolveContentAction = () => base.ResolveControlContentImmediately(abstractControl, content);
        }

        protected override bool LogError(Exception exception, DothtmlNode node)
        {
            // The message is prefixed and attached to the node, and true is returned.
            node.AddError("The control could not be resolved. " + exception.Message);
            return true;
        }

        protected override IAbstractControlBuilderDescriptor ResolveMasterPage(string currentFile, IAbstractDirective masterPageDirective)
        {
            if (masterPageDirective == null)
            {
                return null;
            }

            // The directive value is taken as the path as written; the file itself is not loaded.
            var masterPagePath = masterPageDirective.Value;

            // The descriptor always uses object as the builder type and DotvvmView as the wrapper
            // type, whatever the master page contains.
            var controlBuilderType = compilationTypeFinder.FindType(typeof(object));
            var wrapperType = compilationTypeFinder.FindType(typeof(DotvvmView));

            return new DesignTimeControlBuilderDescriptor(controlBuilderType,
                wrapperType,
                masterPagePath);
        }
    }
}
