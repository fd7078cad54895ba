/*
 * Service-injection directive node in the design-time tree. The type syntax goes to the
 * qualified-name base, while the variable-name syntax is kept here. Type and ServiceSymbol have
 * public setters and are filled from outside. ServiceSymbol is reported as the directive's result
 * symbol. GetCursorNode maps a cursor offset to the resolved identifier whose syntax span matches
 * the innermost service-directive node at that offset.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.CodeAnalysis;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimeServiceInjectDirective : DesignTimeQualifiedNameDirective, IAbstractServiceInjectDirective
    {
        private readonly SimpleNameBindingParserNode nameSyntax;

        public DesignTimeServiceInjectDirective(DothtmlDirectiveNode node, SimpleNameBindingParserNode nameSyntax, BindingParserNode typeSyntax) : base(node, typeSyntax)
        {
            this.nameSyntax = nameSyntax;
        }

        /// <summary>
        /// False when the name syntax is missing or has zero length, as in a directive with only a
        /// type.
        /// </summary>
        public bool HasName => this.nameSyntax != null && this.nameSyntax.Length > 0;

        public BindingParserNode TypeSyntax => NameSyntax;

        public ITypeDescriptor Type { get; set; }

        public INamespaceOrTypeSymbol ServiceSymbol { get; set; }

        // Syntax of the variable name
        SimpleNameBindingParserNode IAbstractServiceInjectDirective.NameSyntax => nameSyntax;

        public override ISymbol ResultSymbol => this.ServiceSymbol;

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisistServiceInjectDirective(this);
        }

        public override ResolvedExpressionNode GetCursorNode(int cursorPosition)
        {
            var hierarchy = this.DirectiveNode.GetServiceDirectiveHierarchy(cursorPosition).LastOrDefault();
            // Spans are matched by start and length. If nothing lies under the cursor, hierarchy
            // is null, the first comparison is false and && skips hierarchy.Length, so the method
            // returns null.
            return ResolvedIdentifiers.FirstOrDefault(i => i.BindingParserNode.StartPosition == hierarchy?.StartPosition && i.BindingParserNode.Length == hierarchy.Length);
        }
    }
}
