/*
 * Turns binding parser nodes for names into Roslyn NameSyntax: simple names, generic names with
 * their type arguments, and dotted member access built as qualified names. Each visited result
 * passes through AddAnnotations with its source node, and any other node kind raises
 * NotSupportedException.
 */
using System;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Utils;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public class NameTranslatorVisitor : ExpresionTranslatorBase<NameSyntax>
    {
        public SimpleNameSyntax TranslateIdentifier(IdentifierNameBindingParserNode id)
        {
            // A generic identifier takes the generic path and must yield a SimpleNameSyntax; any
            // other identifier becomes a plain IdentifierName.
            var generic = id.As<GenericNameBindingParserNode>();
            if (generic != null)
                return VisitGenericName(generic).CastTo<SimpleNameSyntax>();
            return SyntaxFactory.IdentifierName(id.Name);
        }

        public override NameSyntax Visit(BindingParserNode node)
        {
            return AddAnnotations(base.Visit(node), node);
        }

        protected override NameSyntax DefaultVisit(BindingParserNode node)
        {
            throw new NotSupportedException("Invalid Expresion, name cannot be translated.");
        }

        protected override NameSyntax VisitGenericName(GenericNameBindingParserNode node)
        {
            // Each type argument is visited recursively, so List<Foo.Bar> yields a GenericName
            // whose argument is the qualified name Foo.Bar.
            var typeArgs = node.CastTo<GenericNameBindingParserNode>().TypeArguments.Select(Visit).ToArray();
            return SyntaxFactory.GenericName(SyntaxFactory.Identifier(node.Name),
                                             SyntaxFactory.TypeArgumentList(
                                                 SyntaxFactory.SeparatedList(typeArgs.Cast<TypeSyntax>())));
        }

        protected override NameSyntax VisitSimpleName(SimpleNameBindingParserNode node)
        {
            // Names held in Registry are replaced by the expression stored there; others stay
            // plain identifiers.
            return Registry.Contains(node.Name) ? Registry.GetExpression(node.Name) : SyntaxFactory.IdentifierName(node.Name);
        }

        protected override NameSyntax VisitMemberAccess(MemberAccessBindingParserNode node)
        {
            var target = Visit(node.TargetExpression);
            var name = Visit(node.MemberNameExpression).CastTo<SimpleNameSyntax>();

            return SyntaxFactory.QualifiedName(target, name);
        }
    }
}
