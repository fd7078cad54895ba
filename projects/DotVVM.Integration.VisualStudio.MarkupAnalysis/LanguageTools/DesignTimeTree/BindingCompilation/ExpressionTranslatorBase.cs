/*
 * Translates binding parser nodes into Roslyn expression syntax while keeping a link from every
 * generated node back to its source. Each translated node gets a SyntaxAnnotation with a fresh
 * GUID, and AnotationMap stores that GUID against the binding node. After Roslyn has bound the
 * tree, GetBindingParserNode uses this to recover the source node. IdentifierAliasRegistry holds
 * the C# keyword aliases such as int and string with their System type names, and it decides which
 * identifiers count as keywords.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public sealed class ExpressionTranslatorBase
    {
        /// <summary>
        /// ResolveIdentifiers searches for nodes with this annotation kind, so the translators and
        /// their callers share this one constant.
        /// </summary>
        public const string AnnotationKind = "ExpressionTranslatorBase _NodeMapAnnotation";
        public const string IdentifierAnnotationKind = "ExpressionTranslatorBase _Identifier";
    }

    public abstract class ExpresionTranslatorBase<TExpression> : BindingParserNodeVisitor<TExpression>, IExpressionTranslator
        where TExpression : ExpressionSyntax
    {
        public string AnnotationKind => ExpressionTranslatorBase.AnnotationKind;

        public IdentifierAliasRegistry Registry { get; set; }

        public string GetAnnotation(BindingParserNode node)
        {
            // A linear reverse lookup. It returns null for a node that was never annotated and
            // throws if the same node was annotated under two ids, as SingleOrDefault does when
            // more than one entry matches.
            return this.AnotationMap.SingleOrDefault(
                anotationPair => anotationPair.Value == node).Key;
        }

        public Dictionary<string, BindingParserNode> AnotationMap { get; } = new Dictionary<string, BindingParserNode>();
        public List<ExpressionSyntax> ExtraExpressions { get; } = new List<ExpressionSyntax>();

        /// <summary>
        /// Adds <see cref="BindingParserNode"/> annotation info to <paramref name="node"/> so it can be located in after binding resolution
        /// </summary>
        protected T AddAnnotations<T>(T node, BindingParserNode bpn) where T : ExpressionSyntax
        {
            // Every call makes a new id and map entry, even for a node annotated before. Roslyn
            // nodes are immutable, so only the returned copy carries the annotation.
            var id = Guid.NewGuid().ToString();
            this.AnotationMap[id] = bpn;

            return node.WithAdditionalAnnotations(new SyntaxAnnotation(AnnotationKind, id));
        }

        /// <summary>
        /// Every translated node carries the annotation of the binding node it came from.
        /// </summary>
        public override TExpression Visit(BindingParserNode node)
        {
            return AddAnnotations(base.Visit(node), node);
        }

        /// <summary>
        /// Translates the node for a caller that annotates the result itself; only the node's
        /// children carry annotations.
        /// </summary>
        public TExpression Translate(BindingParserNode node) => base.Visit(node);

        public BindingParserNode GetBindingParserNode(SyntaxNode node)
        {
            // The annotation is taken from the node or inherited from its ancestors. With none,
            // the lookup finds no entry, because the keys are only GUID strings, and null is
            // returned.
            var id = node.GetAnnotationInherited(AnnotationKind) ?? string.Empty;
            return this.AnotationMap.GetValueOrDefault(id);
        }

        public bool IsDotvvmKeyword(BindingParserNode node)
        {
            // Generic names such as List<int> are excluded. For a plain identifier, such as int
            // with the default registry, the answer is whether Registry holds that name, so
            // Registry must be set before this is called.
            return node.Is<IdentifierNameBindingParserNode>()
                   && node.IsNot<GenericNameBindingParserNode>()
                   && IsDotvvmKeywordCore(node.CastTo<IdentifierNameBindingParserNode>().Name);
        }

        protected virtual bool IsDotvvmKeywordCore(string identifierName)
        {
            return Registry.Contains(identifierName);
        }
    }

    /// <summary>
    /// Maps alias identifiers to the Roslyn names they stand for. The dictionary is immutable, so
    /// an instance never changes after construction.
    /// </summary>
    public class IdentifierAliasRegistry
    {
        public const string AnnotationKind = "IdentifierAliasRegistry_Alias";

        private readonly ImmutableDictionary<string, NameSyntax> _registry;

        public IdentifierAliasRegistry(ImmutableDictionary<string, NameSyntax> registry)
        {
            _registry = registry;
        }

        public List<AliasInfo> AliasesList()
        {
            return _registry.Keys.Select(k => new AliasInfo(k, false)).ToList();
        }

        public bool Contains(string a)
        {
            return _registry.ContainsKey(a);
        }

        public NameSyntax GetExpression(string aliasName)
        {
            // Returns null for a name that is not registered.
            if (_registry.TryGetValue(aliasName, out var expression))
            {
                return expression;
            }

            return null;
        }

        /// <summary>
        /// Fourteen C# keyword aliases, each mapped to its System type, for example float to
        /// System.Single and short to System.Int16.
        /// </summary>
        public static readonly IdentifierAliasRegistry Default = new IdentifierAliasRegistry(ImmutableDictionary.Create<string, NameSyntax>()
            .Add("object", CreateQualifiedName("Object"))
            .Add("bool", CreateQualifiedName("Boolean"))
            .Add("byte", CreateQualifiedName("Byte"))
            .Add("char", CreateQualifiedName("Char"))
            .Add("short", CreateQualifiedName("Int16"))
            .Add("int", CreateQualifiedName("Int32"))
            .Add("long", CreateQualifiedName("Int64"))
            .Add("ushort", CreateQualifiedName("UInt16"))
            .Add("uint", CreateQualifiedName("UInt32"))
            .Add("ulong", CreateQualifiedName("UInt64"))
            .Add("decimal", CreateQualifiedName("Decimal"))
            .Add("double", CreateQualifiedName("Double"))
            .Add("float", CreateQualifiedName("Single"))
            .Add("string", CreateQualifiedName("String")));

        private static QualifiedNameSyntax CreateQualifiedName(string aliasName)
        {
            // Each name carries an annotation of this registry's kind with its own GUID, so every
            // alias expression has a distinct annotation.
            return SyntaxFactory.QualifiedName(SyntaxFactory.IdentifierName("System"), SyntaxFactory.IdentifierName(aliasName))
                    .WithAdditionalAnnotations(new SyntaxAnnotation(AnnotationKind, Guid.NewGuid().ToString()));
        }
    }
}
