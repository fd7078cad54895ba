/*
 * These are extension helpers that find what lies at the caret of a DotVVM markup editor context
 * by querying its syntax tree, its design-time tree or its token list at CursorPosition or
 * CurrentTokenIndex. The syntax-tree helpers build on GetNodeHierarchy and take the last matching
 * node in that list. The binding helpers all start from GetCurrentBinding. The design-time lookups
 * are async because the tree root is awaited, and they return null when the root or a matching
 * node is absent. The token helpers walk backwards through Tokens from the current index.
 */
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense
{
    public static class DothtmlEditorContextExtensions
    {
        public static BindingParserNode[] GetBindingValueHierarchy(this DothtmlEditorContext context)
        {
            // The lookup runs inside Profiler.Track; when the caret is not inside a binding, the
            // result is null rather than an empty array.
            return Profiler.Track(() =>
            {
                var currentBinding = context.GetCurrentBinding();
                return currentBinding == null ? null : currentBinding.GetBindingValueHierarchy(context.CursorPosition);
            });
        }

        public static BindingParserNode GetCurrentBindingValueRoot(this DothtmlEditorContext context)
        {
            return Profiler.Track(() =>
            {
                var currentBinding = context.GetCurrentBinding();
                return currentBinding == null ? null : currentBinding.GetBindingValueRoot();
            });
        }

        public static async Task<DesignTimeControl?> GetCurrentDesignTimeControlAsync(this DothtmlEditorContext context)
        {
            var root = await context.DesignTimeTree.GetRootAsync();
            // FindControl may return a node that is not a control, and the as-cast turns that into
            // null instead of throwing.
            return root?.FindControl(context.CursorPosition) as DesignTimeControl;
        }

        public static async Task<DesignTimeBinding?> GetCurrentDesignTimeBinding(this DothtmlEditorContext context)
        {
            // The syntax-level binding, which may be null, is passed directly to the design-time
            // tree to find its design-time counterpart.
            return await context.DesignTimeTree.GetBinding(context.GetCurrentBinding());
        }

        public static async Task<DesignTimeImportDirective?> GetCurrentDesignTimeImportDirectiveAsync(this DothtmlEditorContext context)
        {
            var root = await context.DesignTimeTree.GetRootAsync();
            // Only the "import" directives are searched, and the first one whose markup node
            // contains the caret is returned.
            return root?.Directives["import"].OfType<DesignTimeImportDirective>().FirstOrDefault(d => d.DothtmlNode.ContainsPosition(context.CursorPosition));
        }

        public static async Task<DesignTimeServiceInjectDirective?> GetCurrentDesignTimeServiceInjectDirectiveAsync(this DothtmlEditorContext context)
        {
            // When DesignTimeTree is null, nothing is awaited and the method returns null.
            var root = context.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null;
            return root?.Directives["service"].OfType<DesignTimeServiceInjectDirective>().FirstOrDefault(d => d.DothtmlNode.ContainsPosition(context.CursorPosition));
        }

        public static List<DothtmlNode> GetNodeHierarchy(this DothtmlEditorContext context)
        {
            return context.SyntaxTree.GetNodeHierarchy(context.CursorPosition);
        }

        public static List<string> GetTagHierarchy(this DothtmlEditorContext context)
        {
            // Collects the full tag names of the element nodes in the caret's node hierarchy, in
            // the same order as that hierarchy.
            return context.GetNodeHierarchy().Where(node => node is DothtmlElementNode).Select(node => (node as DothtmlElementNode).FullTagName).ToList();
        }

        public static List<string> GetPrefixHierarchy(this DothtmlEditorContext context)
        {
            // Elements whose prefix is null or empty are dropped, and repeated prefixes remain,
            // one entry per element.
            return context.GetNodeHierarchy().Where(node => node is DothtmlElementNode && !string.IsNullOrEmpty((node as DothtmlElementNode).TagPrefix)).Select(node => (node as DothtmlElementNode).TagPrefix).ToList();
        }

        /// <summary>
        /// Gets the innermost element at the caret position.
        /// </summary>
        public static DothtmlElementNode? GetCurrentElement(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy().LastOrDefault(node => node is DothtmlElementNode) as DothtmlElementNode;
        }

        public static DothtmlDirectiveNode? GetCurrentDirective(this DothtmlEditorContext context)
        {
            // Uses the same last-match rule as GetCurrentElement, applied here to directive nodes.
            return context.GetNodeHierarchy().LastOrDefault(node => node is DothtmlDirectiveNode) as DothtmlDirectiveNode;
        }

        public static DothtmlAttributeNode? GetCurrentAttribute(this DothtmlEditorContext context)
        {
            // Uses the same last-match rule, applied here to attribute nodes.
            return context.GetNodeHierarchy().LastOrDefault(node => node is DothtmlAttributeNode) as DothtmlAttributeNode;
        }

        public static DothtmlBindingNode? GetCurrentBinding(this DothtmlEditorContext context)
        {
            // Resolves the binding from the syntax tree, not the design-time tree; the binding
            // value helpers above rely on this result.
            return Profiler.Track(() =>
            {
                return context.SyntaxTree.GetCurrentBinding(context.CursorPosition);
            });
        }

        /// <summary>
        /// Determines whether the element at the editing context's cursor position needs to be closed, i.e. the corresponding end tag is not present.
        /// </summary>
        public static bool CurrentElementNeedsClosing(this DothtmlEditorContext context)
        {
            var elementNode = context.GetCurrentElement();
            // A self-closing tag never needs closing, and no element at the caret gives false;
            // only an element with no matching end tag gives true.
            return elementNode != null && !elementNode.IsSelfClosingTag && elementNode.CorrespondingEndTag == null;
        }

        /// <summary>
        /// Gets the nearest token before the current token index whose type is not among the specified types.
        /// </summary>
        public static DothtmlToken GetPreviousToken(this DothtmlEditorContext context, params DothtmlTokenType[] skipTypes)
        {
            var tokenIndex = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            if (tokenIndex == 0)
                return null;
            while (tokenIndex > 0)
            {
                // The index is decremented before each check, so the current token itself is never
                // returned, and a null skipTypes returns the token just before it. For example, at
                // index 5 with skipTypes {WhiteSpace} and tokens 4 and 3 being whitespace, the
                // result is token 2.
                if (skipTypes == null || !skipTypes.Contains(tokens[--tokenIndex].Type))
                    return tokens[tokenIndex];
            }
            return null;
        }

        /// <summary>
        /// if caret is placed behind a tag name which is about to be wirdten, returns true.
        /// </summary>
        public static bool IsTagName(this DothtmlEditorContext context)
        {
            var tokenIndex = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            // The scan starts with the current token, and it skips Slash and Text tokens back to
            // an OpenTag. The loop stops before index 0, so an OpenTag at index 0 is never read
            // and gives false. For example, with [Text, OpenTag, Text] and index 2, it reads Text
            // then OpenTag and returns true.
            while (tokenIndex > 0)
            {
                var currentToken = tokens[tokenIndex--];
                if (currentToken.Type == DothtmlTokenType.OpenTag)
                    return true;
                if (currentToken.Type == DothtmlTokenType.Slash || currentToken.Type == DothtmlTokenType.Text)
                    continue;
                return false;
            }
            return false;
        }

        /// <summary>
        /// gets the given token of tag name writing tag is starting
        /// before text,forwardslash token. after that is "<" (DothtmlTokenType.OpenTag) token.
        /// </summary>
        public static DothtmlToken GetTagNameStartToken(this DothtmlEditorContext context)
        {
            var tokenIndex = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            int resultIndex = -1;
            while (tokenIndex > 0)
            {
                var currentToken = tokens[tokenIndex--];
                if (currentToken.Type == DothtmlTokenType.OpenTag)
                {
                    // The post-decrement has already moved tokenIndex one below the OpenTag, so
                    // adding 2 points at the token right after "<". For example, with the OpenTag
                    // at 4 and the current index at 6, tokenIndex is 3 at this point and
                    // resultIndex is 5.
                    resultIndex = tokenIndex + 2;
                    break;
                }
                if (currentToken.Type == DothtmlTokenType.Slash || currentToken.Type == DothtmlTokenType.Text)
                    continue;
                break;
            }
            // resultIndex stays -1 when the scan meets a non-Slash, non-Text token or reaches
            // index 0 without finding an OpenTag.
            if (resultIndex <= 0)
                return null;
            return tokens[resultIndex];
        }
    }
}
