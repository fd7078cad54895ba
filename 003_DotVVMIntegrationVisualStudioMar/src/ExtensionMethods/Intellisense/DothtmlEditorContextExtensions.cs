/*
 * Answers questions about the markup under the cursor of a DothtmlEditorContext. Syntax queries
 * ask context.SyntaxTree at CursorPosition for parsed nodes. The async queries await the
 * design-time tree root and search its controls or directive groups. Token queries walk
 * context.Tokens backwards from CurrentTokenIndex. Several helpers are built on GetCurrentBinding
 * and GetNodeHierarchy, so their results depend on what those two return for the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Binding;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.VSIntegration;


namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense
{

    public static class DothtmlEditorContextExtensions
    {
        /// <summary>
        /// Returns null when the cursor is inside no binding; otherwise it hands the cursor
        /// position to the binding node's own GetBindingValueHierarchy.
        /// </summary>
        public static BindingParserNode[] GetBindingValueHierarchy(this DothtmlEditorContext context)
        {
            var currentBinding = context.GetCurrentBinding();
            if (currentBinding == null)
            {
                return null;
            }

            return currentBinding.GetBindingValueHierarchy(context.CursorPosition);
        }

        /// <summary>
        /// Same null guard as above, then asks the binding node for its value root, which needs no
        /// cursor position.
        /// </summary>
        public static BindingParserNode GetCurrentBindingValueRoot(this DothtmlEditorContext context)
        {
            var currentBinding = context.GetCurrentBinding();
            if (currentBinding == null)
            {
                return null;
            }

            return currentBinding.GetBindingValueRoot();
        }

        /// <summary>
        /// A null root gives null, and the control found at the cursor is returned only if it is a
        /// DesignTimeControl, since the as cast turns any other node into null.
        /// </summary>
        public static async Task<DesignTimeControl> GetCurrentDesignTimeControlAsync(this DothtmlEditorContext context)
        {
            var tree = await context.DesignTimeTree.GetRootAsync();
            return tree?.FindControl(context.CursorPosition) as DesignTimeControl;
        }

        /// <summary>
        /// Unlike the helpers above, it passes GetCurrentBinding's result on unchecked, so
        /// GetBinding receives null when the cursor is inside no binding.
        /// </summary>
        public static async Task<DesignTimeBinding> GetCurrentDesignTimeBinding(this DothtmlEditorContext context)
        {
            return await context.DesignTimeTree.GetBinding(context.GetCurrentBinding());
        }

        /// <summary>
        /// Searches only the "import" directive group and returns the first import directive whose
        /// syntax node contains the cursor, counting a cursor on the start or end position as
        /// inside.
        /// </summary>
        public static async Task<DesignTimeImportDirective> GetCurrentDesignTimeImportDirectiveAsync(this DothtmlEditorContext context)
        {
            var tree = await context.DesignTimeTree.GetRootAsync();
            return tree?.Directives["import"].OfType<DesignTimeImportDirective>()
                    .FirstOrDefault(d => d.DothtmlNode.ContainsPosition(context.CursorPosition, TextRangeInclusion.StartAndEnd));
        }

        /// <summary>
        /// Same search over the "service" group, but a null DesignTimeTree is also handled by
        /// treating the root as null.
        /// </summary>
        public static async Task<DesignTimeServiceInjectDirective> GetCurrentDesignTimeServiceInjectDirectiveAsync(this DothtmlEditorContext context)
        {
            var tree = context.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null;
            return tree?.Directives["service"].OfType<DesignTimeServiceInjectDirective>()
                .FirstOrDefault(d => d.DothtmlNode.ContainsPosition(context.CursorPosition, TextRangeInclusion.StartAndEnd));
        }

        /// <summary>
        /// The Current* helpers below take the last matching entry of this list as the current
        /// element or attribute.
        /// </summary>
        public static List<DothtmlNode> GetNodeHierarchy(this DothtmlEditorContext context)
        {
            return context.SyntaxTree.GetNodeHierarchy(context.CursorPosition);
        }

        /// <summary>
        /// Keeps only element nodes, in hierarchy order, and maps each one to its FullTagName.
        /// </summary>
        public static List<string> GetTagHierarchy(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy()
                .Where(node => node is DothtmlElementNode)
                .Select(node => (node as DothtmlElementNode).FullTagName)
                .ToList();
        }

        /// <summary>
        /// Same filter, but it also drops elements with a null or empty prefix, so the list can be
        /// shorter than GetTagHierarchy's or even empty.
        /// </summary>
        public static List<string> GetPrefixHierarchy(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy()
                .Where(node => node is DothtmlElementNode && !string.IsNullOrEmpty((node as DothtmlElementNode).TagPrefix))
                .Select(node => (node as DothtmlElementNode).TagPrefix)
                .ToList();
        }

        /// <summary>
        /// Null when the hierarchy holds no element node.
        /// </summary>
        public static DothtmlElementNode GetCurrentElement(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy().LastOrDefault(node => node is DothtmlElementNode) as DothtmlElementNode;
        }

        public static DothtmlDirectiveNode GetCurrentDirective(this DothtmlEditorContext context)
        {
            return context.SyntaxTree.GetCurrentDirective(context.CursorPosition);
        }

        /// <summary>
        /// Null when the hierarchy holds no attribute node.
        /// </summary>
        public static DothtmlAttributeNode GetCurrentAttribute(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy().LastOrDefault(node => node is DothtmlAttributeNode) as DothtmlAttributeNode;
        }

        public static DothtmlBindingNode GetCurrentBinding(this DothtmlEditorContext context)
        {
            return context.SyntaxTree.GetCurrentBinding(context.CursorPosition);
        }


        /// <summary>
        /// True only for an element that is neither self-closing nor matched by an end tag; when no
        /// element is under the cursor it gives false.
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
        /// Steps backwards from the current token, passing over every token whose type is in
        /// skipTypes, and returns the first one that is not skipped. For example, from index 5 with
        /// whitespace skipped and whitespace at 4 and 3, it returns token 2. It gives null when the
        /// start index is 0 or when all earlier tokens are skipped.
        /// </summary>
        public static DothtmlToken GetPreviousToken(this DothtmlEditorContext context, params DothtmlTokenType[] skipTypes)
        {
            var index = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            if (index == 0) return null;
            while (true)
            {
                if (index == 0) return null;
                // The pre-decrement moves to the earlier token and leaves index on it, so after
                // break the method returns exactly the token just tested, which can be tokens[0]
                // when that token is not skipped.
                if (skipTypes != null && skipTypes.Contains(tokens[--index].Type)) continue;
                break;
            }
            return tokens[index];
        }

        /// <summary>
        /// Scans back from the current token and passes over Colon and BeginTag tokens only.
        /// Meeting a Text token first gives true, while any other type, or reaching index 0, gives
        /// false. The token at index 0 is never examined.
        /// </summary>
        public static bool IsTagName(this DothtmlEditorContext context)
        {
            var index = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            while (index > 0)
            {
                var token = tokens[index--];
                if (token.Type == DothtmlTokenType.Text)
                {
                    return true;
                }
                if (token.Type != DothtmlTokenType.Colon && token.Type != DothtmlTokenType.BeginTag)
                {
                    return false;
                }
            }
            return false;
        }


        /// <summary>
        /// Same backward scan as IsTagName, but it returns the Text token it stops on. For example,
        /// with BeginTag, Text, Colon, Text at 1 to 4 and the cursor on the Colon at 3, it passes
        /// the Colon and returns the Text at 2.
        /// </summary>
        public static DothtmlToken GetTagNameStartToken(this DothtmlEditorContext context)
        {
            var index = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            int textTokenIndex = -1;
            while (index > 0)
            {
                var token = tokens[index--];
                if (token.Type == DothtmlTokenType.Text)
                {
                    // index has already been decremented, so adding one points back at the Text token.
                    // For example, Text at 5 leaves index at 4 and gives 5.
                    textTokenIndex = index + 1;
                    break;
                }
                if (token.Type != DothtmlTokenType.Colon && token.Type != DothtmlTokenType.BeginTag) break;
            }
            // A found index is always at least 1, so this test only catches the -1 left when no
            // Text token was met.
            if (textTokenIndex <= 0) return null;
            return tokens[textTokenIndex];
        }
    }
}
