using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    /// <summary>
    /// Resolves a directive whose value must name a type and stores the result on a
    /// DesignTimeTypeDirective. Errors are reported across the whole value token, from 0 to its
    /// length.
    /// </summary>
    public sealed class TypeDirectiveResolver: NamespaceOrTypeDirectiveResolver
    {
        readonly string directiveName;
            
        public TypeDirectiveResolver(Compilation compilation, string directiveName, ISyntaxGenerator syntaxGenerator) : base(compilation, syntaxGenerator)
        {
            this.directiveName = directiveName;
        }

        protected override void FillResolvedInfo(DesignTimeQualifiedNameDirective directive, DothtmlToken nameToken,
            DothtmlToken valueToken, SymbolInfo symbolInfo, IReadOnlyList<ResolvedExpressionNode> resolvedIdentifiers)
        {
            // Any other directive kind throws instead of being left unresolved without notice.
            var typeDirective = directive?.As<DesignTimeTypeDirective>();
            if (typeDirective == null)
                throw new ArgumentException("directive", "Probably unsuitable resolver was used to resolve this directive.");

            var resolvedTypeSymbol = GetTypeSymbol(directive, nameToken, valueToken, symbolInfo);
            // ResolvedType stays null on any failure, but the resolved identifiers are still
            // stored so the markup can be highlighted.
            typeDirective.ResolvedType = resolvedTypeSymbol != null ? new DesignTimeTypeDescriptor(resolvedTypeSymbol) : null;
            typeDirective.ResolvedIdentifiers = resolvedIdentifiers;
        }

        private ITypeSymbol GetTypeSymbol(DesignTimeQualifiedNameDirective directive, DothtmlToken nameToken, DothtmlToken valueToken, SymbolInfo symbolInfo)
        {
            // This is null when the directive names no assembly. Then no candidate's assembly name
            // can match, so an ambiguous name always ends in an error.
            var assemblyName = directive.NameSyntax.As<AssemblyQualifiedNameBindingParserNode>()?.AssemblyName?.ToDisplayString();

            // A single clear symbol is accepted only if it is a type. A namespace or member is
            // reported and not used.
            if (symbolInfo.Symbol != null)
            {
                if (symbolInfo.Symbol.Is<ITypeSymbol>())
                    return symbolInfo.Symbol.CastTo<ITypeSymbol>();

                directive.AddError($"Type name is expected for the {directiveName} directive.", 0, valueToken.Length);
                return null;
            }
            if (symbolInfo.CandidateSymbols.Count() == 0)
            {
                directive.AddError($"Specified name was not found in the solution.", 0, valueToken.Length);
                return null;
            }
            if (symbolInfo.CandidateSymbols.Count() > 0)
            {
                // When a name is ambiguous, the assembly named in the directive picks the first
                // type candidate from that assembly. Candidates that are not types are skipped,
                // though the error message still lists them.
                var candidate =
                    symbolInfo.CandidateSymbols.OfType<ITypeSymbol>()
                        .FirstOrDefault(cs => cs.ContainingAssembly.Name == assemblyName);
                if (candidate == null)
                {
                    directive.AddError(
                        $"Could not determine the type, candidates are {string.Join(", ", symbolInfo.CandidateSymbols.Select(s => s.ToDisplayString()))}",
                        0, valueToken.Length);
                    return null;
                }
                return candidate;
            }
            return symbolInfo.Symbol?.CastTo<ITypeSymbol>();
        }
    }
}
