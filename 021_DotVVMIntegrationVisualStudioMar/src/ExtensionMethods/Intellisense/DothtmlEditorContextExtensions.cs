/*
 * Extension helpers that find what lies under the cursor in a DothtmlEditorContext by reading
 * three of its sources: the syntax tree, the design-time tree, and the token list at
 * CurrentTokenIndex. The element, directive, attribute, tag and prefix lookups all filter the one
 * node list that GetNodeHierarchy returns for the cursor. The binding helpers start from
 * GetCurrentBinding. The token helpers walk the token list backwards and use neither tree.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense
{
    public static class DothtmlEditorContextExtensions
    {
        /// <summary>
        /// The null-conditional returns null when the cursor is not inside a binding. Otherwise the
        /// binding node builds the hierarchy for the cursor position.
        /// </summary>
        public static BindingParserNode[] GetBindingValueHierarchy(this DothtmlEditorContext context)
        {
            var node = context.GetCurrentBinding();
            return node?.GetBindingValueHierarchy(context.CursorPosition);
        }

        public static BindingParserNode GetCurrentBindingValueRoot(this DothtmlEditorContext context)
        {
            var node = context.GetCurrentBinding();
            return node?.GetBindingValueRoot();
        }

        /// <summary>
        /// Returns null when the design-time tree has no root, or when the node found at the cursor
        /// is not a DesignTimeControl, because the as cast fails.
        /// </summary>
        public static DesignTimeControl GetCurrentDesignTimeControl(this DothtmlEditorContext context)
        {
            return context.DesignTimeTree.Root?.FindControl(context.CursorPosition) as DesignTimeControl;
        }

        public static DesignTimeBinding GetCurrentDesignTimeBinding(this DothtmlEditorContext context)
        {
            return context.DesignTimeTree.GetBinding(context.GetCurrentBinding());
        }

        /// <summary>
        /// Takes the first import directive whose markup node contains the cursor position. It is
        /// null when the tree has no root or when no import directive spans the cursor.
        /// </summary>
        public static DesignTimeImportDirective GetCurrentDesignTimeImportDirective(this DothtmlEditorContext context)
        {
            var directiveNodes = context.DesignTimeTree.Root?.Directives["import"].OfType<DesignTimeImportDirective>();
            return directiveNodes?.FirstOrDefault(d => DesignTimeTreeUtils.ContainsPosition(d.DothtmlNode, context.CursorPosition));
        }

        public static List<DothtmlNode> GetNodeHierarchy(this DothtmlEditorContext context)
        {
            return context.SyntaxTree.GetNodeHierarchy(context.CursorPosition);
        }

        public static List<string> GetTagHierarchy(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy()
                .Where(node => node is DothtmlElementNode)
                .Select(node => (node as DothtmlElementNode).FullTagName)
                .ToList();
        }

        /// <summary>
        /// Elements with a null or empty prefix are skipped, so this list can be shorter than the
        /// one GetTagHierarchy returns for the same cursor.
        /// </summary>
        public static List<string> GetPrefixHierarchy(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy()
                .Where(node => node is DothtmlElementNode && !string.IsNullOrEmpty((node as DothtmlElementNode).TagPrefix))
                .Select(node => (node as DothtmlElementNode).TagPrefix)
                .ToList();
        }

        /// <summary>
        /// Takes the last element node in the hierarchy list, or null when the list holds no
        /// element. The directive and attribute lookups below follow the same pattern.
        /// </summary>
        public static DothtmlElementNode GetCurrentElement(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy()
                .LastOrDefault(node => node is DothtmlElementNode) as DothtmlElementNode;
        }

        public static DothtmlDirectiveNode GetCurrentDirective(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy()
                .LastOrDefault(node => node is DothtmlDirectiveNode) as DothtmlDirectiveNode;
        }

        public static DothtmlAttributeNode GetCurrentAttribute(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy()
                .LastOrDefault(node => node is DothtmlAttributeNode) as DothtmlAttributeNode;
        }

        public static DothtmlBindingNode GetCurrentBinding(this DothtmlEditorContext context)
        {
            return context.SyntaxTree.GetCurrentBinding(context.CursorPosition);
        }

        /// <summary>
        /// True only for an element that is neither self-closing nor matched by an end tag. With no
        /// element at the cursor, nothing needs closing.
        /// </summary>
        public static bool CurrentElementNeedsClosing(this DothtmlEditorContext context)
        {
            var currentElement = context.GetCurrentElement();
            if (currentElement == null)
            {
                return false;
            }
            return !currentElement.IsSelfClosingTag && currentElement.CorrespondingEndTag == null;
        }

        /// <summary>
        /// Steps back at least one token, then keeps stepping while the token's type is in
        /// skipTypes. Reaching index 0 first gives null. Example: with tokens OpenTag, Text,
        /// WhiteSpace, WhiteSpace, current index 3, and WhiteSpace skipped, the walk moves to 2
        /// (skipped) and then to 1, and returns the Text token.
        /// </summary>
        public static DothtmlToken GetPreviousToken(this DothtmlEditorContext context, params DothtmlTokenType[] skipTypes)
        {
            var index = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            do
            {
                if (index == 0)
                {
                    return null;
                }
            }
            while (skipTypes != null && skipTypes.Contains(tokens[--index].Type));

            return tokens[index];
        }

        /// <summary>
        /// Scans backwards from the current token, starting with that token. It succeeds when it
        /// meets only Text and Colon tokens before an OpenTag, and fails on any other type.
        /// Example: OpenTag at 5, Text at 6, Colon at 7 and Text at 8 with the cursor at 8 gives
        /// true.
        /// </summary>
        public static bool IsTagName(this DothtmlEditorContext context)
        {
            var index = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            while (index > 0)
            {
                var token = tokens[index--];
                if (token.Type == DothtmlTokenType.OpenTag)
                {
                    return true;
                }
                if (token.Type != DothtmlTokenType.Colon && token.Type != DothtmlTokenType.Text)
                {
                    return false;
                }
            }
            return false;
        }

        public static DothtmlToken GetTagNameStartToken(this DothtmlEditorContext context)
        {
            var index = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            var startIndex = -1;
            while (index > 0)
            {
                var token = tokens[index--];
                if (token.Type == DothtmlTokenType.OpenTag)
                {
                    // The post-decrement has already moved index to the OpenTag's position minus
                    // one, so adding 2 points at the token just after the OpenTag. For an OpenTag
                    // at 5, startIndex is 6.
                    startIndex = index + 2;
                    break;
                }
                if (token.Type != DothtmlTokenType.Colon && token.Type != DothtmlTokenType.Text)
                {
                    break;
                }
            }

            // startIndex stays -1 when the scan hits a disallowed token or runs out before finding
            // an OpenTag, and that case yields null.
            if (startIndex <= 0)
            {
                return null;
            }
            return tokens[startIndex];
        }
    }
}
