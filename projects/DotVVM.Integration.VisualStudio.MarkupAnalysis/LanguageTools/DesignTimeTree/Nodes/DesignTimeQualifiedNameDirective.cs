/*
 * Base for directives whose value is a qualified name resolved through Roslyn, supplying cursor
 * lookup, completion targets, quick info and error collection over that value. Subclasses provide
 * the syntax roots to search. They also accept resolution results in FillResolvedInfo, which fills
 * Errors and ResolvedIdentifiers. Error positions and syntax-node positions are relative to the
 * start of the directive's value token. Editor positions are therefore shifted on the way in, in
 * GetCursorNode, and on the way out, in GetQuickInfoTarget.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public abstract class DesignTimeQualifiedNameDirective: DesignTimeDirective, IDothtmlExpressionHost
    {
        public List<BindingError> Errors { get; } = new List<BindingError>();
        /// <summary>
        /// This is empty until resolution runs, so GetCursorNode returns null before then.
        /// </summary>
        public IReadOnlyList<ResolvedExpressionNode> ResolvedIdentifiers { get; set; } = new List<ResolvedExpressionNode>();

        public DesignTimeQualifiedNameDirective(DothtmlDirectiveNode node, BindingParserNode namespaceOrTypeSyntax, ImmutableList<NamespaceImport> imports) : base(node)
        {
            NamespaceOrTypeSyntax = namespaceOrTypeSyntax;
            Imports = imports;
        }
        public BindingParserNode NamespaceOrTypeSyntax { get; }

        public ImmutableList<NamespaceImport> Imports { get; }

        public abstract ISymbol ResultSymbol { get; }

        public ITextRange ContainerRange => DothtmlNode;

        public ITextRange ExpressionRange => DirectiveNode.ValueNode.ValueToken;

        public bool HasError => Errors.Count > 0;

        public void AddError(string message, int start, int lenght)
        {
            Errors.Add(new BindingError(message, start, lenght));
        }

        public void AddError(string message, BindingParserNode node)
        {
            AddError(message, node.StartPosition, node.Length);
        }

        public virtual bool GetCompletionAllowed(int cursorPosition)
        {
            return true;
        }

        public abstract void FillResolvedInfo(ResolvedInfo resolvedInfo);
        protected abstract IReadOnlyList<BindingParserNode> GetValueSyntaxRoots();

        public ResolvedExpressionNode GetCursorNode(int cursorPosition)
        {
            var relativeCursor = cursorPosition - DirectiveNode.ValueNode.ValueToken.StartPosition;
            // Null roots, such as a missing alias, are dropped. The first remaining root that
            // contains the cursor, ends included, is chosen.
            var nodes = GetValueSyntaxRoots().Where(n => !ReferenceEquals(n, null)).ToArray();
            var target = nodes.FirstOrDefault(n => n.ContainsPosition(relativeCursor, TextRangeInclusion.StartAndEnd));
            if (target == null) return null;
            // Descends to the innermost syntax node under the cursor and finds the resolved
            // identifier with the same start and length; matching is by span, not by reference.
            target = target.GetBindingValueHierarchy(relativeCursor)?.LastOrDefault();
            return ResolvedIdentifiers.FirstOrDefault(i => i.BindingParserNode.StartPosition == target.StartPosition && i.BindingParserNode.Length == target.Length);
        }

        public CompletionTarget GetCompletionTarget(Compilation hostCompilation, int cursorPosition)
        {
            var cursorNode = GetCursorNode(cursorPosition);
            if (cursorNode == null)
                return CompletionTarget.Error;

            // No extra syntax trees are passed, so resolution uses only the host compilation.
            var targetSymbol = ExpressionResolverHelper.ResolveCompletionTarget(hostCompilation, cursorNode.RoslynSyntaxNode, Array.Empty<SyntaxTree>(), out var isStaticContext, out var isMemberAccess);

            if (!isStaticContext)
                return CompletionTarget.Error;

            // The base implementation returns its third argument, which here is isMemberAccess.
            // The flag is therefore unchanged unless a subclass overrides the method.
            isMemberAccess = AugmentIsStaticContext(targetSymbol, cursorPosition, isMemberAccess, isStaticContext);

            // && binds tighter than ||: symbols are offered when in static context with no target,
            // or when the target is an error type.
            var canShowSymbols = isStaticContext && targetSymbol is null || targetSymbol?.Kind == SymbolKind.ErrorType;
            return new CompletionTarget(targetSymbol, canShowSymbols, isStaticContext, isMemberAccess);
        }

        public QuickInfoTarget GetQuickInfoTarget(int cursorPosition)
        {
            // The check includes the start, so a cursor on the value's first character counts as
            // the value. Elsewhere, the directive name is described by the result symbol.
            var isValue = DirectiveNode.ValueNode.ValueToken.ContainsPosition(cursorPosition, TextRangeInclusion.Start);
            var cursorNode = GetCursorNode(cursorPosition);
            var targetSymbol = isValue ? cursorNode?.Symbol : ResultSymbol;
            // Converts the node's relative span back to document positions by offsetting it by the
            // value token start.
            var targetRange = isValue ? cursorNode?.BindingParserNode.Offset(DirectiveNode.ValueNode.ValueToken.StartPosition).ToTextRange() : DirectiveNode.NameNode.NameToken.ToTextRange();
            return new QuickInfoTarget(targetSymbol, targetRange);
        }

        protected virtual bool AugmentIsStaticContext(ISymbol targetSymbol, int cursorPosition, bool inStaticContext, bool isMemberAccess)
        {
            return inStaticContext;
        }


        protected void CheckAmbigousReference(ITextRange errorRange, SymbolInfo symbolInfo)
        {
            // Any candidate symbols mean Roslyn could not pick one, and all candidates are listed
            // in the message.
            if (symbolInfo.CandidateSymbols.Count() > 0)
            {
                // ambiguous reference
                AddError("Ambigous reference between: " + string.Join(", ", symbolInfo.CandidateSymbols.Select(s => s.ToDisplayString())), errorRange.StartPosition, errorRange.Length);
            }
        }

        protected void CheckNotFound(ITextRange errorRange, SymbolInfo symbolInfo)
        {
            // Reported only when there is neither a symbol nor any candidate. The message adds "or
            // namespace" only for import directives.
            if (symbolInfo.CandidateSymbols.Count() == 0 && symbolInfo.Symbol is null)
            {
                // symbol not found
                AddError("Specified type"+(this is DesignTimeImportDirective ? " or namespace" : "")+" name was not found in the solution.", errorRange.StartPosition, errorRange.Length);
            }
        }
    }
}
