/*
 * Design-time node for one data binding in a DotVVM markup file: it wraps the parsed binding node
 * and the data context it was found in, and works out its result type, resolved identifiers and
 * errors lazily through an injected ResolveCallback. The lazy getters, CheckErrors and Resolve all
 * pass through the same guard, so the callback runs at most once per binding after it has filled
 * both the result type and the identifiers. Editor features then map a cursor position to a
 * binding parser node, and from there to the matching resolved identifier, to build completion and
 * quick-info targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimeBinding : DesignTimeTreeNode, IAbstractBinding, IDothtmlExpressionHost
    {
        public DothtmlBindingNode BindingNode => (DothtmlBindingNode)DothtmlNode;

        public Type BindingType { get; }

        public string Value => BindingNode.Value;

        public IDataContextStack DataContextTypeStack { get; }

        /// <summary>
        /// Null until ResolveCallback assigns it; the getter below triggers resolution on first
        /// read.
        /// </summary>
        private DesignTimeTypeDescriptor resultType;

        public DesignTimeTypeDescriptor ResultType
        {
            get
            {
                if (resultType == null)
                    Resolve();
                return resultType;
            }
            set => resultType = value;
        }

        public ITextRange ContainerRange => this.DothtmlNode;

        public ITextRange ExpressionRange => this.BindingNode.ValueNode.ValueToken;

        public bool HasError => Errors.Count > 0;

        ITypeDescriptor IAbstractBinding.ResultType => this.ResultType;

        /// <summary>
        /// Filled by ResolveCallback, or by CopyFrom with ranges rebased onto this binding's value
        /// token.
        /// </summary>
        private IReadOnlyList<ResolvedExpressionNode> resolvedIdentifier = null;

        public IReadOnlyList<ResolvedExpressionNode> ResolvedIdentifiers
        {
            get
            {
                if (resolvedIdentifier == null)
                    Resolve();
                return resolvedIdentifier;
            }
            set => resolvedIdentifier = value;
        }

        /// <summary>
        /// Both fields must be set; DefaultScopeParameters does not count, so a callback that
        /// leaves either of these null is invoked again on the next lazy read.
        /// </summary>
        public bool IsResolved => resultType != null && resolvedIdentifier != null;

        public DesignTimeTypeDescriptor ExpectedType { get; set; }

        public List<BindingError> Errors { get; set; } = new List<BindingError>();

        HashSet<string> defaultScopeParameters = null;

        public HashSet<string> DefaultScopeParameters
        {
            get
            {
                if (defaultScopeParameters == null)
                    Resolve();
                return defaultScopeParameters;
            }
            set => defaultScopeParameters = value;
        }

        /// <summary> Action which performs binding resolve, should fill ResultType, ResolvedIdentifiers and Errors properties </summary>
        public Action<DesignTimeBinding> ResolveCallback { get; set; }

        /// <summary> Same as  <see cref="DefaultScopeParameters"/> but this one doesn't invoke  <see cref="Resolve"/>, so it can be null </summary>
        public HashSet<string> RawDefaultScopeParameters => defaultScopeParameters;

        public ISymbol ResultSymbol => ResultType?.Symbol;

        public DesignTimeBinding(DothtmlBindingNode node, Type bindingType, IDataContextStack dataContextStack) : base(node)
        {
            this.DataContextTypeStack = dataContextStack;
            this.BindingType = bindingType;
            // A binding with no data context gets an error at construction, and because
            // CheckErrors only resolves when Errors is empty, that error also stops CheckErrors
            // from starting resolution.
            if (dataContextStack == null && node != null)
                Errors.Add(new BindingError(
                                "DataContext could not be resolved.",
                                start: 0, /* binding lexer does not track the position */
                                lenght: node.ValueNode.ValueToken.Length));
        }

        public IEnumerable<BindingError> CheckErrors()
        {
            // Resolution is skipped once any error exists, so errors added before resolution, such
            // as the missing data context, are returned as they are.
            if (resultType == null && Errors.Count == 0)
                Resolve();
            return Errors;
        }

        /// <remarks> Does nothing if the binding is alredy resolved </remarks>
        public void Resolve()
        {
            if (IsResolved)
                return;
            if (ResolveCallback == null)
                throw new InvalidOperationException("Could not resolve binding without ResolverCallback.");
            ResolveCallback.Invoke(this);
        }

        /// <summary>
        /// Reuses another binding's resolution result for this node. The other binding must be
        /// resolved first.
        /// </summary>
        public void CopyFrom(DesignTimeBinding other)
        {
            if (!other.IsResolved)
                throw new Exception("Can not copy from unresolved binding");

            // The copied identifiers are rebuilt against this binding's own value token, so their
            // ranges point into this node's text rather than the source binding's text.
            var valueRange = this.BindingNode.ValueNode.ValueToken;
            this.ResultType = other.ResultType;
            // Errors and DefaultScopeParameters are assigned by reference, so both bindings share
            // the same list and set afterwards.
            this.Errors = other.Errors;
            this.DefaultScopeParameters = other.DefaultScopeParameters;
            this.ResolvedIdentifiers =
                other.ResolvedIdentifiers.Select(oi => new ResolvedExpressionNode(
                    oi.Symbol,
                    oi.RoslynSyntaxNode,
                    oi.BindingParserNode,
                    valueRange,
                    oi.IsDotvvmKeyword)).ToList();

        }

        public override void Accept(IDesignTimeTreeVisitor visitor) => visitor.VisitBinding(this);

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor) { }

        public override IEnumerable<DesignTimeTreeNode> GetChildren() => Enumerable.Empty<DesignTimeTreeNode>();

        /// <summary>
        /// Takes the innermost binding parser node at the cursor and returns the resolved
        /// identifier with the same start and length, or null when none matches.
        /// </summary>
        public ResolvedExpressionNode GetCursorNode(int cursorPosition)
        {
            var targetNode = BindingNode.GetBindingValueHierarchy(cursorPosition).LastOrDefault();
            if (targetNode == null)
                return null;

            // Reads the backing field directly, so this lookup does not trigger Resolve.
            return resolvedIdentifier.FirstOrDefault(i => i.BindingParserNode.StartPosition == targetNode.StartPosition && i.BindingParserNode.Length == targetNode.Length);
        }

        public CompletionTarget GetCompletionTarget(Compilation hostCompilation, int cursorPosition)
        {
            var cursorNode = GetCursorNode(cursorPosition);
            SyntaxNode node = cursorNode?.RoslynSyntaxNode;
            // Without a Roslyn syntax node at the cursor there is nothing to complete against, so
            // an error target is returned.
            if (node == null)
                return CompletionTarget.Error;

            bool isKind, isBinding;
            var symbol = ExpressionResolverHelper.ResolveCompletionTarget(hostCompilation, node, out isBinding, out isKind);

            return new CompletionTarget(
                symbol: symbol,
                typesOnly: symbol?.Kind == SymbolKind.ErrorType,
                isValueBinding: isBinding,
                allowVoid: isKind);
        }

        public QuickInfoTarget GetQuickInfoTarget(int cursorPosition)
        {
            // A cursor inside the value shows the identifier under it, while a cursor anywhere
            // else, such as on the binding name, shows the binding's result type.
            var isInsideValue = BindingNode.ValueNode.ValueToken.ContainsPosition(cursorPosition);

            var tgt = GetCursorNode(cursorPosition);
            var symbol = isInsideValue
                ? tgt?.Symbol
                : this.ResultSymbol; // We are hovering over binding name
            var range = isInsideValue
                ? tgt?.BindingParserNode.Offset(BindingNode.ValueNode.ValueToken.StartPosition).ToTextRange() // Offset to document
                : BindingNode.NameNode.NameToken.ToTextRange(); // Native dotvvm token

            // For a property declared on a type named CLASS123, quick info shows the property's
            // type instead of the property.
            if(symbol is IPropertySymbol ips && ips.ContainingType.Name == "CLASS123")
                symbol = ips.Type;

            return new QuickInfoTarget(symbol, range);
        }

        /// <summary>
        /// Given an identifier that is the target of a member access, for example Customer in
        /// Customer.Name, returns the resolved identifier for the member name (Name). Returns null
        /// when no member access has that target or no identifier matches.
        /// </summary>
        public ResolvedExpressionNode GetAccessedMemberIdentifier(ResolvedExpressionNode identifier)
        {
            var memberAccess = BindingNode.GetBindingValueRoot().EnumerateNodes().OfType<MemberAccessBindingParserNode>()
                .FirstOrDefault(n => n.TargetExpression.RangeEquals(identifier.BindingParserNode));

            return ResolvedIdentifiers.FirstOrDefault(i => memberAccess?.MemberNameExpression.RangeEquals(i.BindingParserNode) == true);
        }

        public void AddError(string message, int start, int lenght)
            => Errors.Add(new BindingError(message, start, lenght));

        public void AddError(string message, BindingParserNode node)
            => AddError(message, node.StartPosition, node.Length);
    }
}
