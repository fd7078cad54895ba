/*
 * Compiles property declaration directives at design time using Roslyn symbols instead of runtime
 * types. The base compiler drives the work through the overridden hooks. Each parsed directive is
 * filled with type information resolved against the file's imports, and the factory turns it into
 * a property descriptor. For a markup control, a C# class is generated with a DotVVM property and
 * field per directive. It derives from the base type and is compiled into a copy of the
 * compilation, whose symbol then serves as the control's type.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Directives;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimePropertyDeclarationDirectiveCompiler : PropertyDeclarationDirectiveCompiler
    {
        private readonly ImmutableList<NamespaceImport> imports;
        private readonly PropertyDirectiveResolver propertyDirectiveResolver;
        private readonly DesignTimePropertyDescriptorFactory propertyDescriptorFactory;
        private readonly Compilation compilation;
        private readonly ISyntaxGenerator syntaxGenerator;

        /// <summary>
        /// A fresh descriptor is built on every access by looking the type up in the compilation.
        /// The null-forgiving operator assumes the framework assembly is referenced.
        /// </summary>
        protected override ITypeDescriptor DotvvmMarkupControlType => new DesignTimeTypeDescriptor(compilation.GetTypeByMetadataName(typeof(DotvvmMarkupControl).FullName)!);
        /// <summary>
        /// Fallback type for directives that declare no property type when members are generated.
        /// </summary>
        protected ITypeDescriptor ObjectType => new DesignTimeTypeDescriptor(compilation.GetTypeByMetadataName(typeof(object).FullName)!);
        
        public DesignTimePropertyDeclarationDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, 
            IAbstractTreeBuilder treeBuilder, bool isMarkupControl, ITypeDescriptor controlWrapperType, ImmutableList<NamespaceImport> imports, 
            PropertyDirectiveResolver propertyDirectiveResolver, DesignTimePropertyDescriptorFactory propertyDescriptorFactory, 
            Compilation compilation, ISyntaxGenerator syntaxGenerator) 
            : base(directiveNodesByName, treeBuilder, isMarkupControl, controlWrapperType, imports)
        {
            this.imports = imports;
            this.propertyDirectiveResolver = propertyDirectiveResolver;
            this.propertyDescriptorFactory = propertyDescriptorFactory;
            this.compilation = compilation;
            this.syntaxGenerator = syntaxGenerator;
        }

        /// <summary>
        /// Only a design-time descriptor with a resolved symbol counts as having a type, so
        /// descriptors of any other implementation are treated as missing one.
        /// </summary>
        protected override bool HasPropertyType(IAbstractPropertyDeclarationDirective directive) =>
            directive.PropertyType is DesignTimeTypeDescriptor dt &&
            dt.Symbol != null;

        protected override IAbstractPropertyDeclarationDirective Resolve(DothtmlDirectiveNode directiveNode)
        {
            // Relies on the base result being a DesignTimePropertyDirective. The resolver computes
            // its type information from this file's imports, and that information is written back
            // into the same object, which is returned.
            var propertyDirective = base.Resolve(directiveNode) as DesignTimePropertyDirective;
            var resolvedInfo = propertyDirectiveResolver.Resolve(propertyDirective, this.imports);
            propertyDirective.FillResolvedInfo(resolvedInfo);
            return propertyDirective;
        }

        protected override IPropertyDescriptor TryCreateDotvvmPropertyFromDirective(IAbstractPropertyDeclarationDirective propertyDeclarationDirective) =>
            propertyDescriptorFactory.CreateDotvvmProperty(propertyDeclarationDirective);

        protected override ITypeDescriptor GetOrCreateDynamicType(ITypeDescriptor baseType, string typeName, ImmutableList<IAbstractPropertyDeclarationDirective> propertyDirectives)
        {
            // Only design-time descriptors carry a Roslyn symbol for the generated class to derive
            // from, so any other implementation throws.
            var baseTypeSymbol = (baseType as DesignTimeTypeDescriptor)?.Symbol
                                 ?? throw new InvalidOperationException("Incorect type descriptor implementation was used.");

            // Namespaces imported into the generated source that holds the property and field
            // declarations.
            var usings = new[]
            {
                new NamespaceImport("DotVVM.Framework.Binding.Expressions"),
                new NamespaceImport("DotVVM.Framework.Controls"),
                new NamespaceImport("DotVVM.Framework.Binding"),
            }.Select(this.syntaxGenerator.CreateUsingDirective);
            
            // Keeps only letters and digits so the name can serve as an identifier, for example
            // "my-control.dothtml" becomes "mycontroldothtml".
            var sanitizedTypeName = new string(typeName.Where(char.IsLetterOrDigit).ToArray());
            // Each directive contributes two members, property then field, and a directive without
            // a type is generated as object.
            var properties = propertyDirectives.SelectMany(pd =>
                {
                    var (property, field) = syntaxGenerator.CreateDotvvmPropertyAndField(((pd.PropertyType ?? this.ObjectType) as DesignTimeTypeDescriptor)!.Symbol, sanitizedTypeName, pd.NameSyntax.Name);
                    return new MemberDeclarationSyntax[]
                    {
                        property, field
                    };
                })
                .ToArray();
            
            var classDeclaration = syntaxGenerator.CreateClass(sanitizedTypeName, baseTypeSymbol, properties);
            var tree = syntaxGenerator.CreateTree(compilation, usings, "Generated_BaseType", new [] {classDeclaration});

            // Roslyn compilations are immutable, so the generated class exists only in
            // updatedCompilation. The stored compilation is left unchanged, and later calls start
            // again from it.
            var updatedCompilation = compilation.AddSyntaxTrees(tree);
            var semanticModel = updatedCompilation.GetSemanticModel(tree);
            // The tree holds just the one class passed in, so the first class declaration is the
            // generated type.
            var symbol = semanticModel.GetDeclaredSymbol(tree.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().First());

            // The descriptor keeps the syntax tree together with the symbol declared in it.
            return new DesignTimeTypeDescriptor(symbol as ITypeSymbol, tree);
        }
    }
}
