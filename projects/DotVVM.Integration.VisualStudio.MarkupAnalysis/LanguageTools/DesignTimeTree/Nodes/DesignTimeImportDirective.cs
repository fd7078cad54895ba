/*
 * Models an import directive with an optional alias part and a namespace-or-type name, resolved to
 * a Roslyn symbol. Resolution results arrive through FillResolvedInfo, which validates them and
 * stores the symbol, identifiers and errors. ImportedSymbol, IsNamespace and IsType read state
 * that only that call assigns. Completion is suppressed inside the alias, and both syntax parts
 * serve as roots for cursor lookup in the base class.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public sealed class DesignTimeImportDirective: DesignTimeQualifiedNameDirective, IAbstractImportDirective
    {
        public DesignTimeImportDirective(DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlDirectiveNode node, BindingParserNode aliasSyntax, BindingParserNode namespaceOrTypeSyntax, ImmutableList<NamespaceImport> imports) : base(node, namespaceOrTypeSyntax, imports)
        {
            AliasSyntax = aliasSyntax;
        }

        public bool HasAlias => AliasSyntax != null;
        public bool IsNamespace => ImportedSymbol.IsNamespace;
        public bool IsType => ImportedSymbol.IsType;

        public BindingParserNode AliasSyntax { get; }
        public BindingParserNode NameSyntax => NamespaceOrTypeSyntax;

        public INamespaceOrTypeSymbol ImportedSymbol { get; set; }
        public override ISymbol ResultSymbol => ImportedSymbol;
        public override bool GetCompletionAllowed(int cursorPosition)
        {
            // Converts the cursor to an offset within the directive value, matching the
            // coordinates of the parsed syntax nodes. For example, a value token at 40 and a
            // cursor at 43 give offset 3; if the alias spans 0 to 5, completion is off. With no
            // alias, the null result falls back to true.
            var relativeOffset = cursorPosition - DirectiveNode.ValueNode.ValueToken.StartPosition;
            return !AliasSyntax?.ContainsPosition(relativeOffset, TextRangeInclusion.StartAndEnd) ?? true;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitImportDirective(this);
        }

        public override void FillResolvedInfo(ResolvedInfo resolvedInfo)
        {
            var nameToken = DirectiveNode.NameNode.NameToken;
            var valueToken = DirectiveNode.ValueNode.ValueToken;


            // Errors are added in this order: ambiguity, not found, wrong symbol kind, the
            // resolver's own errors, then the alias rule.
            CheckAmbigousReference(NameSyntax, resolvedInfo.ResultSymbol);
            CheckNotFound(NameSyntax, resolvedInfo.ResultSymbol);
            if (resolvedInfo.ResultSymbol.Symbol.IsNot<INamespaceOrTypeSymbol>())
                AddError("Namespace or type name expected in the @import directive.", NameSyntax);

            ImportedSymbol = resolvedInfo.ResultSymbol.Symbol.As<INamespaceOrTypeSymbol>();
            ResolvedIdentifiers = resolvedInfo.ResolvedIdentifiers;
            Errors.AddRange(resolvedInfo.Errors);
            if (ImportedSymbol.Is<ITypeSymbol>() && !HasAlias)
            {
                // The position is made relative to the value token, like the other errors, but
                // points at the directive name. A name token at 1 and a value token at 8 give
                // start -7.
                AddError("Types cannot be imported globaly. Use <alias> = <type name> syntax to create a type alias.", nameToken.StartPosition - valueToken.StartPosition, nameToken.Length);
            }
        }

        protected override IReadOnlyList<BindingParserNode> GetValueSyntaxRoots()
        {
            // The alias may be null; GetCursorNode filters null roots out.
            return new[] { AliasSyntax, NameSyntax };
        }
    }
}
