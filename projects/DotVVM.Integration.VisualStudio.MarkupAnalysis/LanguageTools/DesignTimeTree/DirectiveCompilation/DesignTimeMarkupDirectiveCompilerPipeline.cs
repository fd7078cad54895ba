/*
 * Supplies design-time directive compilers to the framework's markup directive pipeline by
 * overriding its factory methods. Each Create override receives the directives grouped by name and
 * returns a compiler built on the shared tree builder. Base type, service, view model, import and
 * property directives get design-time compilers that resolve names through the injected resolvers
 * and the Roslyn Compilation. Default, master page and view module directives use the framework's
 * own compilers, and markup controls are recognized by file extension alone.
 */
using System;
using System.Collections.Immutable;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.ControlTree.Validation;
using DotVVM.Framework.Compilation.Directives;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Directives;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Validation;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Framework.Hosting;
using DotVVM.Framework.ResourceManagement;
using DotVVM.Framework.Utils;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.DirectiveCompilation
{
    public class DesignTimeMarkupDirectiveCompilerPipeline : MarkupDirectiveCompilerPipelineBase
    {
        /// <summary>
        /// Tree builder shared by every compiler this pipeline creates.
        /// </summary>
        private readonly IAbstractTreeBuilder treeBuilder;
        private readonly DotvvmResourceRepository resourceRepository;
        /// <summary>
        /// Roslyn compilation handed to the base type and property declaration compilers.
        /// </summary>
        private readonly Compilation compilation;
        /// <summary>
        /// Used only by the import directive compiler.
        /// </summary>
        private readonly NamespaceDirectiveResolver namespaceDirectiveResolver;
        /// <summary>
        /// Shared by the base type, service and view model compilers for resolving type names.
        /// </summary>
        private readonly TypeDirectiveResolver typeDirectiveResolver;
        /// <summary>
        /// Used only by the property declaration compiler, together with the descriptor factory
        /// below.
        /// </summary>
        private readonly PropertyDirectiveResolver propertyDirectiveResolver;
        private readonly DesignTimePropertyDescriptorFactory propertyDescriptorFactory;

        public DesignTimeMarkupDirectiveCompilerPipeline(
            IAbstractTreeBuilder treeBuilder,
            DotvvmResourceRepository resourceRepository, 
            Compilation compilation, 
            NamespaceDirectiveResolver namespaceDirectiveResolver,
            TypeDirectiveResolver typeDirectiveResolver,
            PropertyDirectiveResolver propertyDirectiveResolver,
            DesignTimePropertyDescriptorFactory propertyDescriptorFactory)
        {
            this.treeBuilder = treeBuilder;
            this.resourceRepository = resourceRepository;
            this.compilation = compilation;
            this.namespaceDirectiveResolver = namespaceDirectiveResolver;
            this.typeDirectiveResolver = typeDirectiveResolver;
            this.propertyDirectiveResolver = propertyDirectiveResolver;
            this.propertyDescriptorFactory = propertyDescriptorFactory;
        }
        
        protected override bool IsMarkupControl(string fileName)
        {
            // Only the extension decides, compared case-insensitively: "Grid.DotControl" counts as
            // a markup control, "Default.dothtml" does not.
            if (fileName.EndsWith(".dotcontrol", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        protected override DefaultDirectiveResolver CreateDefaultResolver(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName)
        {
            // Default directives need no design-time type lookup, so the framework resolver is
            // used unchanged.
            return new DefaultDirectiveResolver(directivesByName, treeBuilder);
        }

        protected override PropertyDeclarationDirectiveCompiler CreatePropertyDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName, bool isMarkupControl, ImmutableList<NamespaceImport> imports, ITypeDescriptor baseType)
        {
            // A new RoslynCodeGenerator is created for each property directive compiler.
            return new DesignTimePropertyDeclarationDirectiveCompiler(directivesByName, treeBuilder, isMarkupControl, baseType,
                imports, propertyDirectiveResolver, propertyDescriptorFactory, compilation, new CodeGenerating.RoslynCodeGenerator());
        }

        protected override ViewModuleDirectiveCompiler CreateViewModuleDirectiveCompiler(
            ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName,
            ITypeDescriptor baseType)
        {
            // The third argument is true whenever the base type is anything other than DotvvmView
            // itself, e.g. a markup control base, and false for a plain DotvvmView.
            return new ViewModuleDirectiveCompiler(directivesByName, 
                treeBuilder, 
                !baseType.IsEqualTo(ResolvedTypeDescriptor.Create(typeof(DotvvmView))), 
                resourceRepository);
        }

        protected override BaseTypeDirectiveCompiler CreateBaseTypeCompiler(bool isMarkupControl, ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName,
            ImmutableList<NamespaceImport> imports)
        {
            // Gets the Compilation in addition to the type resolver, unlike the service and view
            // model compilers.
            return new DesignTimeBaseTypeDirectiveCompiler(directivesByName, treeBuilder, isMarkupControl, imports, typeDirectiveResolver, compilation);
        }

        protected override ServiceDirectiveCompiler CreateServiceCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName,
            ImmutableList<NamespaceImport> imports)
        {
            // The service compiler gets the imports so it can resolve injected type names against
            // them.
            return new DesignTimeServiceDirectiveCompiler(directivesByName, treeBuilder, imports, typeDirectiveResolver);
        }

        protected override MasterPageDirectiveCompiler CreateMasterPageDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName)
        {
            // Master page directives get the framework compiler without any design-time resolver.
            return new MasterPageDirectiveCompiler(directivesByName, treeBuilder);
        }

        protected override ViewModelDirectiveCompiler CreateViewModelDirectiveCompiler(string fileName,
            ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName, ImmutableList<NamespaceImport> imports)
        {
            // Only the view model compiler receives the file name.
            return new DesignTimeViewModelDirectiveCompiler(directivesByName, treeBuilder, fileName, imports, typeDirectiveResolver);
        }

        protected override ImportDirectiveCompiler CreateImportCompiler(
            ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directivesByName)
        {
            // Imports are resolved with the namespace resolver rather than the type resolver.
            return new DesignTimeImportDirectiveCompiler(directivesByName, treeBuilder, namespaceDirectiveResolver);
        }
    }
}
