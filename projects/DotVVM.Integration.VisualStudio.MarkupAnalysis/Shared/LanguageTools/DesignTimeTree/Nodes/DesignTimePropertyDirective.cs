/*
 * Design-time model of a property declaration directive. It holds the parsed type, name,
 * initializer and attribute syntax, takes resolved types and identifiers in FillResolvedInfo, and
 * then answers editor completion queries at a cursor. Absolute cursor positions are made relative
 * to the start of the directive's value token before they are compared with syntax nodes.
 * ResultSymbol and GetIsInitializerCompletion depend on state that FillResolvedInfo sets, so it
 * must run first.
 */
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes
{
    public sealed class DesignTimePropertyDirective : DesignTimeQualifiedNameDirective, IAbstractPropertyDeclarationDirective
    {
        /// <summary>
        /// The constructor passes a type reference as the base name node, so this cast returns what
        /// was given, or null if null was passed.
        /// </summary>
        public TypeReferenceBindingParserNode PropertyTypeSyntax => NamespaceOrTypeSyntax as TypeReferenceBindingParserNode;

        public SimpleNameBindingParserNode NameSyntax { get; }
        public BindingParserNode InitializerSyntax { get; }

        public ITypeDescriptor PropertyType { get; set; }
        public ITypeDescriptor DeclaringType { get; set; }
        public object InitialValue => null;
        public IList<IAbstractDirectiveAttributeReference> Attributes { get; }
        public IList<object> AttributeInstances { get; } = new List<object>();

        /// <summary>
        /// Null unless PropertyType is a DesignTimeTypeDescriptor, which FillResolvedInfo sets when
        /// the type name resolves to a type.
        /// </summary>
        public override ISymbol ResultSymbol => (PropertyType as DesignTimeTypeDescriptor)?.Symbol;

        public DesignTimePropertyDirective(
            DothtmlDirectiveNode node,
            SimpleNameBindingParserNode nameSyntax,
            TypeReferenceBindingParserNode propertyTypeSyntax,
            BindingParserNode initializerSyntax,
            IList<IAbstractDirectiveAttributeReference> attributes,
            ImmutableList<NamespaceImport> imports
        )
            : base(node, propertyTypeSyntax, imports)
        {
            NameSyntax = nameSyntax;
            InitializerSyntax = initializerSyntax;
            Attributes = attributes;
        }

        /// <summary>
        /// Completion is blocked while the cursor is inside the property name, both ends counted,
        /// unless the name is empty. Example: value token at 100, name at relative 7 with length 6,
        /// cursor 109 gives 9, inside the name, so false.
        /// </summary>
        public override bool GetCompletionAllowed(int cursorPosition)
        {
            var relativeCursorPosition = cursorPosition - DirectiveNode.ValueNode.ValueToken.StartPosition;
            return !NameSyntax.ContainsPosition(relativeCursorPosition, TextRangeInclusion.StartAndEnd) || NameSyntax.Length == 0;
        }

        /// <summary>
        /// Returns the type expected at the cursor inside an initializer: the declared property
        /// type for the directive's own initializer, or the type of the attribute property named
        /// before an attribute initializer; null when neither applies.
        /// </summary>
        public ITypeDescriptor GetIsInitializerCompletion(int cursorPosition)
        {
            var relativeCursor = cursorPosition - DirectiveNode.ValueNode.ValueToken.StartPosition;

            if (InitializerSyntax?.ContainsPosition(relativeCursor, TextRangeInclusion.StartAndEnd) == true)
            {
                return PropertyType;
            }

            var attribute = Attributes.FirstOrDefault(a => a.Initializer?.ContainsPosition(relativeCursor, TextRangeInclusion.StartAndEnd) == true);
            // A cursor past the end of every attribute initializer is treated as belonging to the
            // last attribute, so completion keeps working while the last value is typed. Attributes
            // without an initializer are skipped.
            if (Attributes.Any() && Attributes.Max(a => a.Initializer?.EndPosition) < relativeCursor)
            {
                // When no attribute has an initializer, Max yields null, the comparison is false
                // and the match above stays. Example: initializers ending at 20 and 35 with cursor
                // 40 pick the last attribute.
                attribute = Attributes.Last();
            }

            // Matches by node reference against the identifiers stored by FillResolvedInfo; a name
            // resolving to anything but a property gives null.
            var property = ResolvedIdentifiers.FirstOrDefault(i => attribute?.NameSyntax != null && i.BindingParserNode == attribute?.NameSyntax)?.Symbol as IPropertySymbol;
            if (property == null)
            {
                return null;
            }

            return new DesignTimeTypeDescriptor(property.Type);
        }

        public object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            // The inherit flag has no effect; the stored instances are filtered by runtime type.
            return GetCustomAttributes(inherit).Where(attributeType.IsInstanceOfType).ToArray();
        }

        public object[] GetCustomAttributes(bool inherit)
        {
            return AttributeInstances.ToArray();
        }

        public bool IsDefined(Type attributeType, bool inherit)
        {
            return GetCustomAttributes(attributeType, inherit).Any();
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitPropertyDirective(this);
        }

        /// <summary>
        /// Reports ambiguous or missing names, then stores descriptors for the property type and
        /// each attribute type looked up in AdditionalTypes by its Id; a symbol that is not a type
        /// adds an error and leaves the previous value. The resolved identifiers are kept for later
        /// completion queries.
        /// </summary>
        public override void FillResolvedInfo(ResolvedInfo resolvedInfo)
        {
            CheckAmbigousReference(PropertyTypeSyntax, resolvedInfo.ResultSymbol);
            CheckNotFound(PropertyTypeSyntax, resolvedInfo.ResultSymbol);

            if (!(resolvedInfo.ResultSymbol.Symbol is ITypeSymbol propertyType))
            {
                DirectiveNode.AddError("Type name expected for the type of the declared property.");
            }
            else
            {
                PropertyType = new DesignTimeTypeDescriptor(propertyType);
            }

            foreach (var attribute in Attributes.OfType<DesignTimeDirectiveAttributeReference>())
            {
                var resolvedType = resolvedInfo.AdditionalTypes[attribute.Id];

                CheckAmbigousReference(attribute.TypeSyntax, resolvedType);
                CheckNotFound(attribute.TypeSyntax, resolvedType);

                if (!(resolvedType.Symbol is ITypeSymbol attributeType))
                {
                    AddError("Type name expected.", attribute.TypeSyntax);
                }
                else
                {
                    attribute.Type = new DesignTimeTypeDescriptor(attributeType);
                }
            }

            ResolvedIdentifiers = resolvedInfo.ResolvedIdentifiers;
            Errors.AddRange(resolvedInfo.Errors);
        }

        /// <summary>
        /// Attribute nodes come first (type, name and initializer of each), then the property's
        /// type, name and initializer; parts that are absent, such as a missing initializer, appear
        /// as null entries.
        /// </summary>
        protected override IReadOnlyList<BindingParserNode> GetValueSyntaxRoots()
        {
            return Attributes.SelectMany(s => new[] { s.TypeSyntax, s.NameSyntax, s.Initializer })
                .Concat(new[] { PropertyTypeSyntax, NameSyntax, InitializerSyntax })
                .ToArray();
        }

        /// <summary>
        /// Switches to instance context only for member access inside an attribute's type (start
        /// only counted) or name (both ends) when the target derives from System.Attribute, so
        /// instance members of the attribute are offered; every other case returns the incoming
        /// flag.
        /// </summary>
        protected override bool AugmentIsStaticContext(ISymbol targetSymbol, int cursorPosition, bool inStaticContext, bool isMemberAccess)
        {
            var relativeCursor = cursorPosition - DirectiveNode.ValueNode.ValueToken.StartPosition;
            if (!(targetSymbol is INamedTypeSymbol typeSymbol))
            {
                return inStaticContext;
            }

            var type = new DesignTimeTypeDescriptor(typeSymbol);
            if (inStaticContext && isMemberAccess && Attributes.Any(a => a.TypeSyntax.ContainsPosition(relativeCursor, TextRangeInclusion.Start) || a.NameSyntax.ContainsPosition(relativeCursor, TextRangeInclusion.StartAndEnd)) && type.IsAssignableTo(new ResolvedTypeDescriptor(typeof(Attribute))))
            {
                return false;
            }

            return inStaticContext;
        }
    }
}
