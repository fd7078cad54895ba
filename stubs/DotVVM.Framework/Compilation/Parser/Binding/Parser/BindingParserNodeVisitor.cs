// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
using System;

namespace DotVVM.Framework.Compilation.Parser.Binding.Parser
{
    /// <summary>
    /// Dispatches on the runtime type of a binding node to the matching <c>VisitXxx</c> method;
    /// each of them falls back to <see cref="DefaultVisit"/>.
    /// </summary>
    public abstract class BindingParserNodeVisitor<T>
    {
        public virtual T Visit(BindingParserNode node)
        {
            switch (node)
            {
                case ArrayInitializerExpression n: return VisitArrayInitializer(n);
                case ArrayAccessBindingParserNode n: return VisitArrayAccess(n);
                case AssemblyQualifiedNameBindingParserNode n: return VisitAssemblyQualifiedName(n);
                case BinaryOperatorBindingParserNode n: return VisitBinaryOperator(n);
                case BlockBindingParserNode n: return VisitBlock(n);
                case ConditionalExpressionBindingParserNode n: return VisitConditionalExpression(n);
                case FunctionCallBindingParserNode n: return VisitFunctionCall(n);
                case GenericNameBindingParserNode n: return VisitGenericName(n);
                case SimpleNameBindingParserNode n: return VisitSimpleName(n);
                case InterpolatedStringBindingParserNode n: return VisitInterpolatedStringExpression(n);
                case LambdaBindingParserNode n: return VisitLambda(n);
                case LiteralExpressionBindingParserNode n: return VisitLiteralExpression(n);
                case MemberAccessBindingParserNode n: return VisitMemberAccess(n);
                case MultiExpressionBindingParserNode n: return VisitMultiExpression(n);
                case ParenthesizedExpressionBindingParserNode n: return VisitParenthesizedExpression(n);
                case UnaryOperatorBindingParserNode n: return VisitUnaryOperator(n);
                case VoidBindingParserNode n: return VisitVoid(n);
                case PredefinedTypeBindingParserNode n: return VisitPredefinedTypeName(n);
                case TypeReferenceBindingParserNode n: return VisitTypeReference(n);
                default: return DefaultVisit(node);
            }
        }

        protected virtual T VisitArrayInitializer(ArrayInitializerExpression node) => DefaultVisit(node);
        protected virtual T VisitArrayAccess(ArrayAccessBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitAssemblyQualifiedName(AssemblyQualifiedNameBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitBinaryOperator(BinaryOperatorBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitBlock(BlockBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitConditionalExpression(ConditionalExpressionBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitFunctionCall(FunctionCallBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitGenericName(GenericNameBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitSimpleName(SimpleNameBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitInterpolatedStringExpression(InterpolatedStringBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitLambda(LambdaBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitLiteralExpression(LiteralExpressionBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitMemberAccess(MemberAccessBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitMultiExpression(MultiExpressionBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitParenthesizedExpression(ParenthesizedExpressionBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitUnaryOperator(UnaryOperatorBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitVoid(VoidBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitPredefinedTypeName(PredefinedTypeBindingParserNode node) => DefaultVisit(node);
        protected virtual T VisitTypeReference(TypeReferenceBindingParserNode node) => DefaultVisit(node);

        protected virtual T DefaultVisit(BindingParserNode node)
            => throw new NotSupportedException($"The binding node {node.GetType().Name} is not supported by {GetType().Name}.");
    }
}
