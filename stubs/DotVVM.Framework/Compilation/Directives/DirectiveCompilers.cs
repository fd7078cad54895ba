// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Framework.ResourceManagement;

namespace DotVVM.Framework.Compilation.Directives
{
    /// <summary>
    /// Compiles the directives of one name: each directive node goes through the overridable Resolve (which builds
    /// the tree node through the tree builder), then the resolved directives are turned into the result.
    /// Directive values are parsed with the binding parser over the value token's text, so the syntax positions are
    /// relative to the value token.
    /// </summary>
    public abstract class DirectiveCompiler<TDirective, TResult> where TDirective : IAbstractDirective
    {
        protected ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> DirectiveNodesByName { get; }
        protected IAbstractTreeBuilder TreeBuilder { get; }

        protected DirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, IAbstractTreeBuilder treeBuilder)
        {
            DirectiveNodesByName = directiveNodesByName;
            TreeBuilder = treeBuilder;
        }

        /// <summary>The directive names this compiler handles.</summary>
        public abstract IEnumerable<string> DirectiveNames { get; }

        public DirectiveCompilationResult<TDirective, TResult> Compile()
        {
            var nodes = DirectiveNames
                .SelectMany(n => DirectiveNodesByName.TryGetValue(n, out var list) ? list : ImmutableList<DothtmlDirectiveNode>.Empty)
                .ToList();
            var directives = nodes.Select(Resolve).ToImmutableList();
            return new DirectiveCompilationResult<TDirective, TResult>(directives, CreateResult(directives));
        }

        protected abstract TDirective Resolve(DothtmlDirectiveNode directiveNode);

        protected abstract TResult CreateResult(ImmutableList<TDirective> directives);

        protected static BindingParser CreateParser(DothtmlDirectiveNode directiveNode)
        {
            var tokenizer = new BindingTokenizer();
            tokenizer.Tokenize(directiveNode.ValueNode?.ValueToken?.Text ?? "");
            return new BindingParser { Tokens = tokenizer.Tokens };
        }

        /// <summary>Errors of a directive are reported once, on the directive's value (or the directive when it has none).</summary>
        protected static void AddError(DothtmlDirectiveNode directiveNode, string error)
            => ((DothtmlNode)directiveNode.ValueNode ?? directiveNode).AddError(error);
    }

    public sealed class DirectiveCompilationResult<TDirective, TResult>
    {
        public ImmutableList<TDirective> Directives { get; }
        public TResult Result { get; }

        public DirectiveCompilationResult(ImmutableList<TDirective> directives, TResult result)
        {
            Directives = directives;
            Result = result;
        }
    }

    /// <summary>@import [alias =] Namespace: gives the namespace imports of the page.</summary>
    public class ImportDirectiveCompiler : DirectiveCompiler<IAbstractImportDirective, ImmutableList<NamespaceImport>>
    {
        public ImportDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, IAbstractTreeBuilder treeBuilder)
            : base(directiveNodesByName, treeBuilder)
        {
        }

        public override IEnumerable<string> DirectiveNames => new[] { "import" };

        protected override IAbstractImportDirective Resolve(DothtmlDirectiveNode directiveNode)
        {
            var value = CreateParser(directiveNode).ReadImportDirectiveValue();
            BindingParserNode alias = null, name = value;
            if (value is BinaryOperatorBindingParserNode assignment && assignment.Operator == BindingTokenType.AssignOperator)
            {
                alias = assignment.FirstExpression;
                name = assignment.SecondExpression;
            }
            return TreeBuilder.BuildImportDirective(directiveNode, alias, name);
        }

        protected override ImmutableList<NamespaceImport> CreateResult(ImmutableList<IAbstractImportDirective> directives)
            => directives
                .Select(d => (name: d.NameSyntax?.ToDisplayString(), alias: d.AliasSyntax?.ToDisplayString()))
                .Where(i => !string.IsNullOrWhiteSpace(i.name))
                .Select(i => new NamespaceImport(i.name.Trim(), string.IsNullOrWhiteSpace(i.alias) ? null : i.alias.Trim()))
                .ToImmutableList();
    }

    /// <summary>@viewModel Type: the data context type of the page (null when absent).</summary>
    public class ViewModelDirectiveCompiler : DirectiveCompiler<IAbstractViewModelDirective, ITypeDescriptor>
    {
        protected string FileName { get; }
        protected ImmutableList<NamespaceImport> Imports { get; }

        public ViewModelDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, IAbstractTreeBuilder treeBuilder, string fileName, ImmutableList<NamespaceImport> imports)
            : base(directiveNodesByName, treeBuilder)
        {
            FileName = fileName;
            Imports = imports;
        }

        public override IEnumerable<string> DirectiveNames => new[] { "viewModel" };

        protected override IAbstractViewModelDirective Resolve(DothtmlDirectiveNode directiveNode)
            => TreeBuilder.BuildViewModelDirective(directiveNode, CreateParser(directiveNode).ReadDirectiveTypeName(), Imports);

        protected override ITypeDescriptor CreateResult(ImmutableList<IAbstractViewModelDirective> directives)
        {
            return directives.FirstOrDefault()?.ResolvedType;
        }
    }

    /// <summary>@baseType Type: the control class of the page; DotvvmView (pages) or DotvvmMarkupControl (controls) by default.</summary>
    public class BaseTypeDirectiveCompiler : DirectiveCompiler<IAbstractBaseTypeDirective, ITypeDescriptor>
    {
        protected bool IsMarkupControl { get; }
        protected ImmutableList<NamespaceImport> Imports { get; }

        protected virtual ITypeDescriptor DotvvmViewType => new ResolvedTypeDescriptor(typeof(DotvvmView));
        protected virtual ITypeDescriptor DotvvmMarkupControlType => new ResolvedTypeDescriptor(typeof(DotvvmMarkupControl));

        public BaseTypeDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, IAbstractTreeBuilder treeBuilder, bool isMarkupControl, ImmutableList<NamespaceImport> imports)
            : base(directiveNodesByName, treeBuilder)
        {
            IsMarkupControl = isMarkupControl;
            Imports = imports;
        }

        public override IEnumerable<string> DirectiveNames => new[] { "baseType" };

        protected override IAbstractBaseTypeDirective Resolve(DothtmlDirectiveNode directiveNode)
            => TreeBuilder.BuildBaseTypeDirective(directiveNode, CreateParser(directiveNode).ReadDirectiveTypeName(), Imports);

        protected override ITypeDescriptor CreateResult(ImmutableList<IAbstractBaseTypeDirective> directives)
        {
            return directives.FirstOrDefault()?.ResolvedType ?? (IsMarkupControl ? DotvvmMarkupControlType : DotvvmViewType);
        }
    }

    /// <summary>@service name = Type: each injected service becomes a binding extension parameter.</summary>
    public class ServiceDirectiveCompiler : DirectiveCompiler<IAbstractServiceInjectDirective, ImmutableList<InjectedServiceExtensionParameter>>
    {
        protected ImmutableList<NamespaceImport> Imports { get; }

        public ServiceDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, IAbstractTreeBuilder treeBuilder, ImmutableList<NamespaceImport> imports)
            : base(directiveNodesByName, treeBuilder)
        {
            Imports = imports;
        }

        public override IEnumerable<string> DirectiveNames => new[] { "service" };

        protected override IAbstractServiceInjectDirective Resolve(DothtmlDirectiveNode directiveNode)
        {
            var value = CreateParser(directiveNode).ReadImportDirectiveValue();
            SimpleNameBindingParserNode name = null;
            BindingParserNode type = value;
            if (value is BinaryOperatorBindingParserNode assignment && assignment.Operator == BindingTokenType.AssignOperator
                && assignment.FirstExpression is SimpleNameBindingParserNode simpleName)
            {
                name = simpleName;
                type = assignment.SecondExpression;
            }
            else
            {
                AddError(directiveNode, "The @service directive must be in the form '@service name = Type'.");
            }
            return TreeBuilder.BuildServiceInjectDirective(directiveNode, name, type, Imports);
        }

        protected override ImmutableList<InjectedServiceExtensionParameter> CreateResult(ImmutableList<IAbstractServiceInjectDirective> directives)
            => directives
                .Select(d => (name: d.NameSyntax, type: d.Type))
                .Where(s => s.name != null && s.type != null)
                .Select(s => new InjectedServiceExtensionParameter(s.name.Name, s.type))
                .ToImmutableList();
    }

    /// <summary>@masterPage path: the master page directive (resolved by the tree resolver).</summary>
    public class MasterPageDirectiveCompiler : DirectiveCompiler<IAbstractDirective, IAbstractDirective>
    {
        public MasterPageDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, IAbstractTreeBuilder treeBuilder)
            : base(directiveNodesByName, treeBuilder)
        {
        }

        public override IEnumerable<string> DirectiveNames => new[] { "masterPage" };

        protected override IAbstractDirective Resolve(DothtmlDirectiveNode directiveNode) => TreeBuilder.BuildDirective(directiveNode);

        protected override IAbstractDirective CreateResult(ImmutableList<IAbstractDirective> directives)
        {
            return directives.FirstOrDefault();
        }
    }

    /// <summary>@js resource: the view module (a registered script resource) of the page.</summary>
    public class ViewModuleDirectiveCompiler : DirectiveCompiler<IAbstractViewModuleDirective, ImmutableList<IAbstractViewModuleDirective>>
    {
        private readonly bool hasBaseType;
        private readonly DotvvmResourceRepository resourceRepository;

        public ViewModuleDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, IAbstractTreeBuilder treeBuilder, bool hasBaseType, DotvvmResourceRepository resourceRepository)
            : base(directiveNodesByName, treeBuilder)
        {
            this.hasBaseType = hasBaseType;
            this.resourceRepository = resourceRepository;
        }

        public override IEnumerable<string> DirectiveNames => new[] { "js" };

        protected override IAbstractViewModuleDirective Resolve(DothtmlDirectiveNode directiveNode)
        {
            var resourceName = directiveNode.ValueNode?.ValueToken?.Text?.Trim();
            if (string.IsNullOrEmpty(resourceName))
                AddError(directiveNode, "The @js directive must name a resource.");
            // This stub never looks the name up in the resource repository, so an unknown resource
            // gives no error here. DotVVM's compiler reports a resource it cannot find, and one
            // that is not a script module.
            return TreeBuilder.BuildViewModuleDirective(directiveNode, resourceName, resourceName);
        }

        protected override ImmutableList<IAbstractViewModuleDirective> CreateResult(ImmutableList<IAbstractViewModuleDirective> directives) => directives;
    }

    /// <summary>
    /// @property Type Name = initializer, Attribute.Property = value: the properties a markup control declares.
    /// In a markup control with declared properties, the control class becomes a type generated from the base type.
    /// </summary>
    public abstract class PropertyDeclarationDirectiveCompiler : DirectiveCompiler<IAbstractPropertyDeclarationDirective, ImmutableList<IPropertyDescriptor>>
    {
        protected bool IsMarkupControl { get; }
        protected ITypeDescriptor ControlWrapperType { get; }
        protected ImmutableList<NamespaceImport> Imports { get; }

        /// <summary>Name of the type generated for the markup control (set by the pipeline from the file name).</summary>
        public string GeneratedTypeName { get; set; }

        /// <summary>The control class after the properties are added (the wrapper type when nothing was generated).</summary>
        public ITypeDescriptor ResultBaseType { get; private set; }

        protected virtual ITypeDescriptor DotvvmMarkupControlType => new ResolvedTypeDescriptor(typeof(DotvvmMarkupControl));

        protected PropertyDeclarationDirectiveCompiler(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, IAbstractTreeBuilder treeBuilder, bool isMarkupControl, ITypeDescriptor controlWrapperType, ImmutableList<NamespaceImport> imports)
            : base(directiveNodesByName, treeBuilder)
        {
            IsMarkupControl = isMarkupControl;
            ControlWrapperType = controlWrapperType;
            Imports = imports;
            ResultBaseType = controlWrapperType;
        }

        public override IEnumerable<string> DirectiveNames => new[] { "property" };

        protected override IAbstractPropertyDeclarationDirective Resolve(DothtmlDirectiveNode directiveNode)
        {
            var value = CreateParser(directiveNode).ReadPropertyDirectiveValue();
            var declaration = value as PropertyDeclarationBindingParserNode;
            if (declaration == null)
                AddError(directiveNode, "The @property directive must be in the form '@property Type Name = default, Attribute.Property = value'.");

            var attributes = new List<IAbstractDirectiveAttributeReference>();
            foreach (var attribute in declaration?.Attributes ?? new List<BindingParserNode>())
            {
                if (attribute is BinaryOperatorBindingParserNode assignment && assignment.Operator == BindingTokenType.AssignOperator
                    && assignment.FirstExpression is MemberAccessBindingParserNode member)
                {
                    var typeSyntax = new ActualTypeReferenceBindingParserNode(member.TargetExpression);
                    typeSyntax.Tokens.AddRange(member.TargetExpression.Tokens);
                    attributes.Add(TreeBuilder.BuildPropertyDeclarationAttributeReference(directiveNode, member.MemberNameExpression, typeSyntax, assignment.SecondExpression, Imports));
                }
                else
                {
                    AddError(directiveNode, $"The attribute '{attribute?.ToDisplayString()}' must be in the form 'Attribute.Property = value'.");
                }
            }

            return TreeBuilder.BuildPropertyDeclarationDirective(directiveNode, declaration?.PropertyType, declaration?.Name, declaration?.Initializer, attributes, value, Imports);
        }

        protected override ImmutableList<IPropertyDescriptor> CreateResult(ImmutableList<IAbstractPropertyDeclarationDirective> directives)
        {
            var typed = directives.Where(HasPropertyType).ToImmutableList();
            if (IsMarkupControl && typed.Count > 0)
                ResultBaseType = GetOrCreateDynamicType(ControlWrapperType ?? DotvvmMarkupControlType, GeneratedTypeName ?? "MarkupControl", typed);

            return typed.Select(TryCreateDotvvmPropertyFromDirective).Where(p => p != null).ToImmutableList();
        }

        protected abstract bool HasPropertyType(IAbstractPropertyDeclarationDirective directive);

        protected abstract IPropertyDescriptor TryCreateDotvvmPropertyFromDirective(IAbstractPropertyDeclarationDirective propertyDeclarationDirective);

        protected abstract ITypeDescriptor GetOrCreateDynamicType(ITypeDescriptor baseType, string typeName, ImmutableList<IAbstractPropertyDeclarationDirective> propertyDirectives);
    }

    /// <summary>Every other directive becomes a plain directive node.</summary>
    public class DefaultDirectiveResolver
    {
        private readonly ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName;
        private readonly IAbstractTreeBuilder treeBuilder;

        public DefaultDirectiveResolver(ImmutableDictionary<string, ImmutableList<DothtmlDirectiveNode>> directiveNodesByName, IAbstractTreeBuilder treeBuilder)
        {
            this.directiveNodesByName = directiveNodesByName;
            this.treeBuilder = treeBuilder;
        }

        public ImmutableDictionary<string, ImmutableList<IAbstractDirective>> ResolveAll(IEnumerable<string> exceptNames)
        {
            var except = new HashSet<string>(exceptNames, System.StringComparer.OrdinalIgnoreCase);
            return directiveNodesByName.Where(p => !except.Contains(p.Key))
                .ToImmutableDictionary(p => p.Key, p => p.Value.Select(treeBuilder.BuildDirective).ToImmutableList());
        }
    }
}
