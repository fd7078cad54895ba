/*
 * Base for directives whose value names a type. After name resolution, FillResolvedInfo turns the
 * resolver's result into a type descriptor, copies the resolved identifiers and appends the
 * resolver's errors to this directive. GetTypeSymbol reads the Roslyn SymbolInfo: a resolved
 * symbol must be a type, and otherwise it takes the first candidate type whose containing assembly
 * name equals the one written in the directive. Each failed case records an error and yields null,
 * which leaves ResolvedType null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public abstract class DesignTimeTypeDirective : DesignTimeQualifiedNameDirective
    {
        public DesignTimeTypeDirective(DothtmlDirectiveNode node, BindingParserNode nameSyntax, ImmutableList<NamespaceImport> imports) : base(node, nameSyntax, imports)
        { }

        public DesignTimeTypeDescriptor ResolvedType { get; set; }

        public override void FillResolvedInfo(ResolvedInfo resolvedInfo)
        {
            var type = GetTypeSymbol(resolvedInfo.ResultSymbol);
            this.ResolvedType = type != null ? new DesignTimeTypeDescriptor(type) : null;
            this.ResolvedIdentifiers = resolvedInfo.ResolvedIdentifiers;
            this.Errors.AddRange(resolvedInfo.Errors);
        }

        private ITypeSymbol GetTypeSymbol(SymbolInfo symbolInfo)
        {
            // The length of the value token is passed to AddError together with 0 in the
            // unresolved cases below.
            var token = DirectiveNode.ValueNode.ValueToken;

            // Null unless the name is assembly-qualified; with a plain name, the candidate filter
            // below compares each assembly name against null.
            var assemblyName = (this.NamespaceOrTypeSyntax as AssemblyQualifiedNameBindingParserNode)?.AssemblyName?.ToDisplayString();

            if (symbolInfo.Symbol != null)
            {
                if (symbolInfo.Symbol.Is<ITypeSymbol>())
                {
                    return symbolInfo.Symbol.CastTo<ITypeSymbol>();
                }
                // A resolved symbol that is not a type, such as a namespace, is reported on the
                // markup directive node rather than through this directive's AddError.
                DirectiveNode.AddError($"Type expected for the {DirectiveNode.Name} declared property.");
                return null;
            }
            else
            {
                if (symbolInfo.CandidateSymbols.Count() == 0)
                {
                    // No symbol and no candidates means the name did not resolve at all.
                    AddError("Specified name was not found in the solution.", 0, token.Length);
                    return null;
                }
                else if (symbolInfo.CandidateSymbols.Count() > 0)
                {
                    // With candidates Foo from assembly X and Foo from assembly Y, and a directive
                    // naming assembly Y, the second is returned; a plain name gives null here, so
                    // a candidate whose assembly name is not null never matches and the error
                    // below lists all candidates.
                    var typeSymbol = symbolInfo.CandidateSymbols.OfType<ITypeSymbol>().FirstOrDefault(cs => cs.ContainingAssembly.Name == assemblyName);
                    if (typeSymbol == null)
                    {
                        AddError($"Could not determine the type, candidates are {string.Join(", ", symbolInfo.CandidateSymbols.Select(s => s.ToDisplayString()))}", 0, token.Length);
                        return null;
                    }
                    return typeSymbol;
                }

                return symbolInfo.Symbol?.CastTo<ITypeSymbol>();
            }
        }
    }
}
