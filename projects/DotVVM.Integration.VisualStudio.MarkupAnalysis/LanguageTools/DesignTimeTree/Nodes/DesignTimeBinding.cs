/*
 * Holds one data binding from the markup along with its design-time results: result type, resolved
 * identifiers, local parameters and generated syntax trees. These are computed lazily: reading one
 * while it is unset calls Resolve, which hands the binding to the externally assigned
 * ResolveCallback, and the internal SetBindingProperties and SetBindingPropertiesEmpty fill the
 * fields. Editor features then query the results by cursor position: GetCursorNode maps a position
 * to a resolved identifier, and GetCompletionTarget and GetQuickInfoTarget build on it. Errors
 * come from the constructor, from AddError and from CopyFrom.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DotVVM.Framework.Compilation;
    using DotVVM.Framework.Compilation.ControlTree;
    using DotVVM.Framework.Compilation.Parser;
    using DotVVM.Framework.Compilation.Parser.Binding.Parser;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
    using Microsoft.CodeAnalysis;

    public class DesignTimeBinding : DesignTimeTreeNode, IAbstractBinding, IDothtmlExpressionHost
    {
        /// <summary>
        /// These backing fields stay null until SetBindingProperties runs, and null is what the
        /// lazy getters below treat as not yet resolved.
        /// </summary>
        private DesignTimeTypeDescriptor resultType;
        private IReadOnlyList<BindingLocalParameter> bindingLocalParameters;
        private IReadOnlyList<ResolvedExpressionNode> resolvedIdentifiers;
        private IReadOnlyList<SyntaxTree> generatedTypeSyntaxTrees;

        public Type BindingType { get; }

        public IDataContextStack DataContextTypeStack { get; }

        public DesignTimeTypeDescriptor ResultType
        {
            get
            {
                // The first read triggers Resolve, which throws InvalidOperationException when no
                // ResolveCallback is set. If the callback leaves the field null, null is returned.
                if (this.resultType == null)
                {
                    this.Resolve();
                }

                return this.resultType;
            }
        }

        public IReadOnlyList<BindingLocalParameter> BindingLocalParameters
        {
            get
            {
                // Same lazy pattern as ResultType. The same applies to ResolvedIdentifiers and
                // GeneratedTypeSyntaxTrees below.
                if (this.bindingLocalParameters == null)
                {
                    this.Resolve();
                }

                return this.bindingLocalParameters;
            }
        }

        public IReadOnlyList<ResolvedExpressionNode> ResolvedIdentifiers
        {
            get
            {
                if (this.resolvedIdentifiers == null)
                {
                    this.Resolve();
                }

                return this.resolvedIdentifiers;
            }
        }

        public IReadOnlyList<SyntaxTree> GeneratedTypeSyntaxTrees
        {
            get
            {
                if (this.generatedTypeSyntaxTrees == null)
                {
                    this.Resolve();
                }

                return this.generatedTypeSyntaxTrees;
            }
        }

        public DesignTimeTypeDescriptor ExpectedType { get; set; }

        public Action<DesignTimeBinding> ResolveCallback { get; set; }

        /// <summary>
        /// Casts the node given to the constructor back to its binding node type.
        /// </summary>
        public DothtmlBindingNode BindingNode => (DothtmlBindingNode)this.DothtmlNode;

        public string Value => this.BindingNode.Value;

        /// <summary>
        /// ContainerRange spans the whole binding node, whereas ExpressionRange spans only the
        /// value token inside it.
        /// </summary>
        public ITextRange ContainerRange => this.DothtmlNode;

        public ITextRange ExpressionRange => this.BindingNode.ValueNode.ValueToken;

        public bool HasError => this.Errors.Count > 0;

        public List<BindingError> Errors { get; set; } = new List<BindingError>();

        ITypeDescriptor IAbstractBinding.ResultType => this.ResultType;

        /// <summary>
        /// Only three of the four lazy fields are tested here. GeneratedTypeSyntaxTrees does not
        /// affect IsResolved.
        /// </summary>
        public bool IsResolved => this.resultType != null && this.resolvedIdentifiers != null && this.bindingLocalParameters != null;

        public ISymbol ResultSymbol => this.ResultType?.Symbol;

        /// <summary>
        /// Bindings that RoslynSyntaxHelper.IsControlBinding accepts use _control as the default
        /// parameter name, and all others use _this.
        /// </summary>
        public string DefaultLocalParameterName => RoslynSyntaxHelper.IsControlBinding(this) ? "_control" : "_this";

        /// <summary>
        /// Reading this can trigger Resolve through BindingLocalParameters. It returns null when no
        /// parameter has the default name.
        /// </summary>
        public BindingLocalParameter DefaultBindingLocalParameter => this.BindingLocalParameters.FirstOrDefault(p => p.Name == this.DefaultLocalParameterName);

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignTimeBinding"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="bindingType">Type of the binding.</param>
        /// <param name="dataContextStack">The data context type.</param>
        public DesignTimeBinding(DothtmlBindingNode node, Type bindingType, IDataContextStack dataContextStack)
            : base(node)
        {
            this.DataContextTypeStack = dataContextStack;
            this.BindingType = bindingType;

            // A missing data context is recorded at once as an error covering the whole value,
            // from 0 to the value token's length. The node check is needed because that length is
            // read from node.ValueNode.
            if (dataContextStack == null && node != null)
            {
                this.Errors.Add(new BindingError("DataContext could not be resolved.", 0, node.ValueNode.ValueToken.Length));
            }
        }

        /// <summary>
        /// Sets Binding properties
        /// </summary>
        internal void SetBindingProperties(
            DesignTimeTypeDescriptor bindingResultType,
            IReadOnlyList<ResolvedExpressionNode> resolvedIdentifiers,
            IReadOnlyList<BindingLocalParameter> bindingLocalParameters,
            IReadOnlyList<SyntaxTree> generatedTypeSyntaxTrees)
        {
            this.resultType = bindingResultType;
            this.resolvedIdentifiers = resolvedIdentifiers;
            this.bindingLocalParameters = bindingLocalParameters;
            this.generatedTypeSyntaxTrees = generatedTypeSyntaxTrees;
        }

        /// <summary>
        /// Sets empty (but not null) binding properties.
        /// </summary>
        internal void SetBindingPropertiesEmpty()
        {
            // The error type and empty arrays make the result type, identifiers and parameters
            // non-null, so IsResolved becomes true and later reads do not call Resolve again.
            this.SetBindingProperties(
                DesignTimeTypeDescriptor.ErrorType,
                new ResolvedExpressionNode[0],
                new BindingLocalParameter[0],
                new SyntaxTree[0]);
        }

        /// <summary>
        /// Resolves errors in the binding
        /// </summary>
        public IEnumerable<BindingError> CheckErrors()
        {
            // Resolve runs only when no result type is set and no error exists yet. For example, a
            // binding built with a null data context already holds one error, so it is returned
            // without running the callback.
            if (this.resultType == null && this.Errors.Count == 0)
            {
                this.Resolve();
            }

            return this.Errors;
        }

        public void Resolve()
        {
            // Returning early keeps the callback from running again once results are stored.
            if (this.IsResolved)
            {
                return;
            }

            if (this.ResolveCallback == null)
            {
                throw new InvalidOperationException("Could not resolve binding without ResolverCallback.");
            }

            this.ResolveCallback(this);
        }

        public void CopyFrom(DesignTimeBinding other)
        {
            if (!other.IsResolved)
            {
                throw new Exception("Can not copy from unresolved binding");
            }

            // Uses this binding's value range, not the other's, so the copied identifiers carry
            // this binding's position in the document.
            var valueRange = this.BindingNode.ValueNode.ValueToken;

            // The Errors list is shared by reference, so an error added later to either binding
            // appears in both.
            this.Errors = other.Errors;
            // Result type, parameters and syntax trees are reused as they are. Only the
            // identifiers are rebuilt with the new range.
            this.SetBindingProperties(
                other.ResultType,
                other.ResolvedIdentifiers
                    .Select(oi => new ResolvedExpressionNode(oi.Symbol, oi.RoslynSyntaxNode, oi.BindingParserNode, valueRange, oi.IsDotvvmKeyword))
                    .ToList(),
                other.BindingLocalParameters,
                other.GeneratedTypeSyntaxTrees);
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitBinding(this);
        }

        /// <summary>
        /// Does not have any children.
        /// </summary>
        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
        }

        /// <summary>
        /// Gets all children.
        /// </summary>
        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            // A binding is a leaf of the design-time tree.
            return Enumerable.Empty<DesignTimeTreeNode>();
        }

        /// <summary>
        /// Find deepest node containing the cursor position.
        /// </summary>
        public ResolvedExpressionNode GetCursorNode(int cursorPosition)
        {
            // The last node of the hierarchy is the deepest one containing the cursor. It is
            // matched to a resolved identifier by equal start and length, so null results when the
            // cursor is outside the value or no identifier has that exact range.
            var targetNode = this.BindingNode.GetBindingValueHierarchy(cursorPosition).LastOrDefault();
            if (targetNode == null)
            {
                return null;
            }

            return this.ResolvedIdentifiers.FirstOrDefault(i => i.BindingParserNode.StartPosition == targetNode.StartPosition && i.BindingParserNode.Length == targetNode.Length);
        }

        /// <summary>
        /// Attempts to find symbol for specified position.
        /// </summary>
        /// <returns>Returns symbol, and accessible symbols of it's parent expression.</returns>
        public CompletionTarget GetCompletionTarget(Compilation hostCompilation, int cursorPosition)
        {
            // Without a Roslyn syntax node at the cursor, CompletionTarget.Error is returned
            // instead of null.
            var cursorNode = this.GetCursorNode(cursorPosition)?.RoslynSyntaxNode;
            if (cursorNode == null)
            {
                return CompletionTarget.Error;
            }

            // Reads the generatedTypeSyntaxTrees field directly rather than through the lazy
            // property. GetCursorNode has already triggered resolution by reading
            // ResolvedIdentifiers.
            var symbol = ExpressionResolverHelper.ResolveCompletionTarget(
                hostCompilation, cursorNode,
                this.generatedTypeSyntaxTrees,
                out var isNamespaceOrTypeAccessed,
                out var isBindingService);

            // The second argument is true only when the resolved symbol's kind is ErrorType. A
            // null symbol gives false.
            return new CompletionTarget(symbol, symbol?.Kind == SymbolKind.ErrorType, isNamespaceOrTypeAccessed, isBindingService);
        }

        /// <summary>
        /// Determines symbol to be shown in QuickInfo window and text range to be highlighted.
        /// If the cursor is after a dot, highlights the left-hand value. Otherwise, highlights the full value.
        /// </summary>
        public QuickInfoTarget GetQuickInfoTarget(int cursorPosition)
        {
            // True when the cursor is in the value token, its start included. A cursor on the
            // binding name instead shows the whole binding's result symbol and highlights the name
            // token.
            var highlightMemberName = this.BindingNode.ValueNode.ValueToken.ContainsPosition(cursorPosition, TextRangeInclusion.Start);
            var cursorNode = this.GetCursorNode(cursorPosition);
            var symbol = highlightMemberName ? cursorNode?.Symbol : this.ResultSymbol;
            // Parser node positions are shifted by the value token's start to get document
            // positions. For example, a node at 2 in a value starting at 40 is highlighted from
            // 42.
            var fieldRange = highlightMemberName ? cursorNode?.BindingParserNode.Offset(this.BindingNode.ValueNode.ValueToken.StartPosition).ToTextRange() : this.BindingNode.NameNode.NameToken.ToTextRange();

            var field = symbol.As<IPropertySymbol>();
            // For a property of the class named by RoslynBindingClosureClassName, the property's
            // type is shown instead of the property itself.
            if (field != null && field.ContainingType.Name == DesignTimeBindingTypeResolver.RoslynBindingClosureClassName)
            {
                symbol = field.Type;
            }

            return new QuickInfoTarget(symbol, fieldRange);
        }

        /// <summary>
        /// Gets the resolved info that represents the current member being accessed in a <see cref="MemberAccessBindingParserNode"/>.
        /// </summary>
        public ResolvedExpressionNode GetAccessedMemberIdentifier(ResolvedExpressionNode identifier)
        {
            // Finds the first member access whose target has the same range as the given
            // identifier, then returns the resolved identifier matching that access's member name.
            // For a.b with identifier a it returns b's entry, or null when no member access
            // targets a.
            var memberAccess = this.BindingNode.GetBindingValueRoot().EnumerateNodes().OfType<MemberAccessBindingParserNode>()
                .FirstOrDefault(n => n.TargetExpression.RangeEquals(identifier.BindingParserNode));
            return this.ResolvedIdentifiers.FirstOrDefault(i => memberAccess?.MemberNameExpression.RangeEquals(i.BindingParserNode) == true);
        }

        /// <summary>
        /// Adds the specified error to <see cref="Errors"/>.
        /// </summary>
        /// <param name="message">Message describing error.</param>
        /// <param name="start">Relative position of error start.</param>
        /// <param name="lenght">Error length.</param>
        public void AddError(string message, int start, int lenght)
        {
            this.Errors.Add(new BindingError(message, start, lenght));
        }

        /// <summary>
        /// Adds the error based on specified node.
        /// </summary>
        /// <param name="message">Message describing error.</param>
        /// <param name="node">Node with error.</param>
        public void AddError(string message, BindingParserNode node)
        {
            // Uses the parser node's own start and length, so the error shares that node's
            // coordinate space.
            this.AddError(message, node.StartPosition, node.Length);
        }
    }
}
