/*
 * Maps a cursor position in dothtml markup to the chain of binding-syntax nodes under it, for
 * either a directive's type name or a binding expression, and picks the text range that holds a
 * host's value. Both hierarchy methods turn the absolute cursor into an offset relative to the
 * parsed value. They then ask the parser node for the token at that offset and return its parent
 * chain minus the first entry. They return null when the cursor or the node kind does not fit.
 */
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using System.Diagnostics;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    public static class ParserExtensions
    {
        public static BindingParserNode[] GetTypeDirectiveHierarchy(DothtmlDirectiveNode directiveNode, int cursorPosition)
        {
            var directiveValue = directiveNode.GetValueToken();
            // A cursor outside the directive's value token gives null, so callers treat it as no
            // hit.
            if (!directiveValue.ContainsPosition(cursorPosition))
            {
                return null;
            }

            BindingParserNode searchSyntaxNode = directiveNode.ValueNode;

            var nameNode = directiveNode.ValueNode as DirectiveTypeNameNode;
            if (nameNode != null)
            {
                searchSyntaxNode = nameNode.TypeNameNode;
                // Parser positions start at the value token, so the cursor is shifted: a value
                // starting at 40 with the cursor at 45 searches offset 5. Skip(1) drops the first
                // entry of ParentHierarchy.
                return searchSyntaxNode.FindTokenNode(cursorPosition-directiveValue.StartPosition).ParentHierarchy.Skip(1).ToArray();
            }

            // Directive values that are not type names yield null.
            return null;
        }

        public static BindingParserNode[] GetBindingNodeHierarchy(ExpressionDothtmlNode expressionNode, HostExpressionInfo hostExpressionInfo, int cursorPosition)
        {
                var bindingNode = expressionNode as DothtmlBindingNode;
                if (bindingNode != null)
                {
                    // The offset removes both the node's start and the host's offset in its
                    // container: node at 100, offset 2, cursor 110 gives 8.
                    return bindingNode.BindingNode.FindTokenNode(cursorPosition - expressionNode.StartPosition - hostExpressionInfo.OffsetInContainer).ParentHierarchy.Skip(1).ToArray();
                }

            return null;
        }

        public static ITextRange GetValueRange(this HostExpressionInfo expressionNode)
        {
            var directiveNode = expressionNode.Node as DothtmlDirectiveNode;
            if (directiveNode != null)
            {
                return directiveNode.ValueNode.ValueToken;
            }
            var nameNode = expressionNode.Node as DirectiveTypeNameNode;
            if (nameNode != null)
            {
                return nameNode.TypeNameNode;
            }
            var bindingNode = expressionNode.Node as DothtmlBindingNode;
            if (bindingNode != null)
            {
                return bindingNode.ValueNode.ValueToken;
            }
            // Any other node kind asserts in debug builds and returns null.
            Debug.Fail("Error");
            return null;
        }
    }
}
