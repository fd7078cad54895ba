/*
 * Resolves an @property directive by building a throwaway C# tree and asking Roslyn what its parts
 * bind to. Resolve runs every part of the directive through one BindingToRoslynTranslator, turns
 * the results into fields named filed_ plus an index, an Initializer123 method and a class
 * carrying the attributes, then adds the tree to the compilation to get a semantic model. It reads
 * each field's type symbol back by its annotation data, so that data has to equal the filed_ names
 * built here. It then resolves the annotated identifiers and collects the errors.
 */
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    /// <summary>
    /// Resolves an @property directive: the property type and each attribute type become field
    /// types of a generated class, the initializer initialises a local of the property type, and
    /// each attribute with its property name and value is written as a C# attribute, so Roslyn
    /// binds the attribute's property (and applies the Attribute suffix).
    /// </summary>
    public sealed class PropertyDirectiveResolver : DirectiveResolverBase
    {
        /// <summary>
        /// Appended to the last identifier so that a short name such as Required can still bind
        /// when the type is declared as RequiredAttribute.
        /// </summary>
        private const string AttributeSuffix = "Attribute";

        public PropertyDirectiveResolver(Compilation compilation, ISyntaxGenerator syntaxGenerator) : base(compilation, syntaxGenerator)
        {
        }

        public ResolvedInfo Resolve(DesignTimePropertyDirective directive, ImmutableList<NamespaceImport> namespaceImports)
        {
            // One translator serves every part of the directive, so the identifiers it annotates
            // can all be resolved together against the one tree.
            var translator = new BindingToRoslynTranslator(SyntaxGenerator)
            {
                Registry = IdentifierAliasRegistry.Default,
                IsStaticContextAllowed = true,
                DefaultParameterMembers = new HashSet<string>(),
                PossibleParameters = new HashSet<string>()
            };
            // Each markup node that gets translated is kept here so that its errors are gathered
            // at the end.
            var syntaxRoots = new List<BindingParserNode>();
            var members = new List<MemberDeclarationSyntax>();
            var attributes = new List<AttributeSyntax>();
            // Maps an attribute reference id to its unsuffixed and suffixed field names; both are
            // looked up after binding to choose one.
            var attributeFields = new Dictionary<string, (string field, string suffixedField)>();

            // The property type always takes index 0, and its symbol becomes the result. This copy
            // keeps its annotations, so its identifiers map back to the markup.
            var propertyType = (TypeSyntax)translator.Visit(UnwrapTypeSyntax(directive.PropertyTypeSyntax));
            syntaxRoots.Add(directive.PropertyTypeSyntax);
            members.Add(CreateMemberForType(propertyType, 0));
            var statements = new List<StatementSyntax>();
            if (directive.InitializerSyntax != null)
            {
                syntaxRoots.Add(directive.InitializerSyntax);
                // A local of the property type, initialised with the initializer, lets Roslyn
                // check that the value fits the type. The type is stripped because its annotated
                // copy already sits in field 0.
                statements.Add(SyntaxGenerator.CreateLocalVariableDeclaration("initializer", translator.Visit(directive.InitializerSyntax), WithoutIdentifiers(propertyType)));
            }

            // Starts at 1 because 0 is the property type. Each attribute takes two indexes in a
            // row: the first gets filed_1 and filed_2, the second filed_3 and filed_4.
            var index = 1;
            foreach (var attribute in directive.Attributes.OfType<DesignTimeDirectiveAttributeReference>())
            {
                syntaxRoots.AddRange(new[] { attribute.TypeSyntax, attribute.NameSyntax, attribute.Initializer }.Where(n => n != null));
                var attributeType = (TypeSyntax)translator.Visit(UnwrapTypeSyntax(attribute.TypeSyntax));
                var fieldIndex = index++;
                // Stripped here because the annotated copy goes into the C# attribute below.
                members.Add(CreateMemberForType(WithoutIdentifiers(attributeType), fieldIndex));
                var suffixedIndex = index++;
                members.Add(CreateMemberForType(WithAttributeSuffix(attributeType), suffixedIndex));
                attributeFields[attribute.Id] = ($"filed_{fieldIndex}", $"filed_{suffixedIndex}");

                // With no property name the argument list is empty. With a name but no value, a
                // default literal stands in so the name still binds.
                var arguments = attribute.NameSyntax == null
                    ? SyntaxFactory.AttributeArgumentList()
                    : SyntaxFactory.AttributeArgumentList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.AttributeArgument(
                        SyntaxFactory.NameEquals((IdentifierNameSyntax)translator.Visit(attribute.NameSyntax)),
                        null,
                        attribute.Initializer == null ? SyntaxFactory.LiteralExpression(SyntaxKind.DefaultLiteralExpression) : translator.Visit(attribute.Initializer))));
                // An attribute needs a NameSyntax, so any other type syntax is parsed again from
                // its text.
                attributes.Add(SyntaxFactory.Attribute(attributeType as NameSyntax ?? SyntaxFactory.ParseName(attributeType.ToString()), arguments));
            }

            var attributedClass = SyntaxGenerator.CreateClass(RoslynViewModelClassName + "Attributes")
                .WithAttributeLists(SyntaxFactory.List(attributes.Select(a => SyntaxFactory.AttributeList(SyntaxFactory.SingletonSeparatedList(a)))));
            // Added even without an initializer, and then it has no statements.
            members.Add(SyntaxGenerator.CreateMethod("Initializer123", statements.ToArray()));

            var usings = namespaceImports.Select(i => SyntaxGenerator.CreateUsingDirective(i));
            var tree = SyntaxGenerator.CreateTree(Compilation, usings, "Namespace123",
                SyntaxGenerator.CreateClass(RoslynViewModelClassName, members.ToArray()), attributedClass);
            var model = Compilation.AddSyntaxTrees(tree).GetSemanticModel(tree);
            var root = tree.GetRoot().CastTo<CompilationUnitSyntax>();

            // Keyed by annotation data, for example filed_0. ToDictionary throws if two fields
            // carry the same data.
            var fields = root.GetAnnotatedNodes(AnnotationKind).OfType<FieldDeclarationSyntax>()
                .ToDictionary(f => f.GetAnnotations(AnnotationKind).First().Data, f => model.GetSymbolInfo(f.Declaration.Type));
            // The suffixed field wins when it binds to a type. For Required, filed_2
            // (RequiredAttribute) is used if it resolves, and filed_1 (Required) otherwise.
            var additionalTypes = attributeFields.ToDictionary(a => a.Key, a =>
                fields[a.Value.suffixedField].Symbol is ITypeSymbol ? fields[a.Value.suffixedField] : fields[a.Value.field]);

            // Resolves the identifiers of the whole directive value against the text range of its
            // value token.
            var resolvedIdentifiers = ExpressionResolverHelper.ResolveIdentifiers(model, directive.DirectiveNode.ValueNode.ValueToken.ToTextRange(), translator, root, false);
            var errors = syntaxRoots.SelectMany(GetErrors).Concat(GetErrors(resolvedIdentifiers)).ToArray();
            return new ResolvedInfo(fields["filed_0"], resolvedIdentifiers, errors, additionalTypes);
        }

        /// <summary>
        /// The same name with the Attribute suffix on its last identifier (as C# looks attribute
        /// names up), without the translator's annotations so it adds no identifiers.
        /// </summary>
        private static TypeSyntax WithAttributeSuffix(TypeSyntax type)
        {
            // The last simple name in document order is the rightmost part. For Ns.Required it is
            // Required.
            var lastName = type.DescendantNodesAndSelf().OfType<SimpleNameSyntax>().LastOrDefault();
            // When there is no simple name, or the name already ends with the suffix, the type is
            // returned unchanged apart from the stripping.
            if (lastName == null || lastName.Identifier.Text.EndsWith(AttributeSuffix))
                return WithoutIdentifiers(type);
            return WithoutIdentifiers(type.ReplaceNode(lastName, lastName.WithIdentifier(SyntaxFactory.Identifier(lastName.Identifier.Text + AttributeSuffix))));
        }

        /// <summary>
        /// A copy that no longer maps back to the markup, for syntax written more than once.
        /// </summary>
        private static TypeSyntax WithoutIdentifiers(TypeSyntax type)
        {
            // Removes only the translator's annotation kind, from every node in the copy.
            return type.ReplaceNodes(type.DescendantNodesAndSelf(), (_, n) => n.WithoutAnnotations(ExpressionTranslatorBase.AnnotationKind));
        }
    }
}
