/*
 * Represents an @service directive of the form name = type in the design-time tree. The type part
 * goes to the qualified-name base class and is the only value syntax root. After resolution,
 * FillResolvedInfo checks the outcome and stores the service symbol, its type descriptor, the
 * resolved identifiers and the errors. Completion is offered only when a service name was parsed.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using DotVVM.Framework.Compilation;
    using DotVVM.Framework.Compilation.ControlTree;
    using DotVVM.Framework.Compilation.Parser.Binding.Parser;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
    using Microsoft.CodeAnalysis;

    public class DesignTimeServiceInjectDirective : DesignTimeQualifiedNameDirective, IAbstractServiceInjectDirective
    {
        public DesignTimeServiceInjectDirective(
            DothtmlDirectiveNode node,
            SimpleNameBindingParserNode nameSyntax,
            BindingParserNode typeSyntax,
            ImmutableList<NamespaceImport> imports)
            : base(node, typeSyntax, imports)
        {
            this.NameSyntax = nameSyntax;
        }

        public override bool GetCompletionAllowed(int cursorPosition)
        {
            // Requires a non-empty name part. With no name node, or one of length zero, this
            // returns false whatever the cursor position.
            return this.NameSyntax != null && this.NameSyntax.Length > 0;
        }

        public BindingParserNode TypeSyntax => this.NamespaceOrTypeSyntax;

        public ITypeDescriptor Type {get; set;}

        public INamespaceOrTypeSymbol ServiceSymbol { get; set; }

        public SimpleNameBindingParserNode NameSyntax { get; }

        public override ISymbol ResultSymbol => this.ServiceSymbol;

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisistServiceInjectDirective(this);
        }

        public override void FillResolvedInfo(ResolvedInfo resolvedInfo)
        {
            var valueToken = this.DirectiveNode.ValueNode.ValueToken;
            var nameToken = this.DirectiveNode.NameNode.NameToken;
            var symbol = resolvedInfo.ResultSymbol;
            // The ambiguity and not-found checks run before the type check, so one directive can
            // collect several errors.
            this.CheckAmbigousReference(this.TypeSyntax, resolvedInfo.ResultSymbol);
            this.CheckNotFound(this.TypeSyntax, resolvedInfo.ResultSymbol);

            // A symbol that isn't a type is reported on the name token. Subtracting the value
            // start gives the error's offset from the value token.
            if (!symbol.Symbol.Is<ITypeSymbol>())
            {
                this.AddError(
                    "In the @service cannot be injected globaly. Use <service name> = <type name> syntax.",
                    nameToken.StartPosition - valueToken.StartPosition,
                    nameToken.Length);
            }

            // A namespace symbol is still kept as ServiceSymbol. Type is set only when the symbol
            // is a type and otherwise keeps its previous value.
            if (symbol.Symbol != null)
            {
                this.ServiceSymbol = symbol.Symbol.As<INamespaceOrTypeSymbol>();
                if (this.ServiceSymbol is ITypeSymbol)
                {
                    this.Type = new DesignTimeTypeDescriptor(this.ServiceSymbol as ITypeSymbol);
                }
            }

            this.ResolvedIdentifiers = resolvedInfo.ResolvedIdentifiers;
            // The resolver's errors are appended after any added by the checks above.
            this.Errors.AddRange(resolvedInfo.Errors);
        }

        protected override IReadOnlyList<BindingParserNode> GetValueSyntaxRoots()
        {
            return new[] { this.TypeSyntax };
        }
    }
}
