/*
 * Extension helpers that find what lies around the editor cursor: syntax nodes, bindings,
 * directives, design-time objects and tokens. Syntax lookups pass CursorPosition to the context's
 * SyntaxTree. Design-time lookups await the DesignTimeTree root or its binding. Token lookups walk
 * backwards through Tokens from CurrentTokenIndex. Many helpers return null when nothing at the
 * cursor matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
        /// Returns null when the cursor is not inside a binding; otherwise the binding node works
        /// out the value hierarchy at the cursor position.
        /// </summary>
        public static BindingParserNode[] GetBindingValueHierarchy(this DothtmlEditorContext context)
        {
            var currentBinding = context.GetCurrentBinding();
            if (currentBinding is null)
            {
                return null;
            }
            return currentBinding.GetBindingValueHierarchy(context.CursorPosition);
        }

        /// <summary>
        /// Returns null outside a binding; otherwise it returns the root of the binding's parsed
        /// value.
        /// </summary>
        public static BindingParserNode GetCurrentBindingValueRoot(this DothtmlEditorContext context)
        {
            var currentBinding = context.GetCurrentBinding();
            if (currentBinding is null)
            {
                return null;
            }
            return currentBinding.GetBindingValueRoot();
        }

        public static async Task<DesignTimeControl> GetCurrentDesignTimeControlAsync(this DothtmlEditorContext context)
        {
            // The ?. gives null when there is no root, and the as cast gives null when the node
            // found at the cursor is not a control.
            return (await context.DesignTimeTree.GetRootAsync())?.FindControl(context.CursorPosition) as DesignTimeControl;
        }

        public static async Task<DesignTimeBinding> GetCurrentDesignTimeBinding(this DothtmlEditorContext context)
        {
            return await context.DesignTimeTree.GetBinding(context.GetCurrentBinding());
        }

        public static async Task<TDirective> GetCurrentDesignTimeDirectiveAsync<TDirective>(this DothtmlEditorContext context, string directive)
            where TDirective : DesignTimeDirective
        {
            // A missing DesignTimeTree gives null. Otherwise, from the directives registered under
            // the given name, it takes the first of the requested type whose node covers the
            // cursor. A cursor on either end of the range counts as inside.
            return (context.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null)?.Directives[directive].OfType<TDirective>().FirstOrDefault(d => d.DothtmlNode.ContainsPosition(context.CursorPosition, TextRangeInclusion.StartAndEnd));
        }

        public static List<DothtmlNode> GetNodeHierarchy(this DothtmlEditorContext context)
        {
            return context.SyntaxTree.GetNodeHierarchy(context.CursorPosition);
        }

        public static List<string> GetTagHierarchy(this DothtmlEditorContext context)
        {
            // Keeps the order that GetNodeHierarchy returns and keeps element nodes only, each
            // given by its full tag name.
            return context.GetNodeHierarchy().Where(node => node is DothtmlElementNode).Select(node => (node as DothtmlElementNode).FullTagName).ToList();
        }

        public static List<string> GetPrefixHierarchy(this DothtmlEditorContext context)
        {
            // Elements without a prefix are skipped, so the list may be shorter than the tag
            // hierarchy.
            return context.GetNodeHierarchy().Where(node => node is DothtmlElementNode && !string.IsNullOrEmpty((node as DothtmlElementNode).TagPrefix)).Select(node => (node as DothtmlElementNode).TagPrefix).ToList();
        }

        public static DothtmlElementNode GetCurrentElement(this DothtmlEditorContext context)
        {
            // The last element in the hierarchy is taken as the element at the cursor.
            return context.GetNodeHierarchy().LastOrDefault(node => node is DothtmlElementNode) as DothtmlElementNode;
        }

        public static DothtmlDirectiveNode GetCurrentDirective(this DothtmlEditorContext context)
        {
            return context.SyntaxTree.GetCurrentDirective(context.CursorPosition);
        }

        public static DothtmlAttributeNode GetCurrentAttribute(this DothtmlEditorContext context)
        {
            return context.GetNodeHierarchy().LastOrDefault(node => node is DothtmlAttributeNode) as DothtmlAttributeNode;
        }

        public static DothtmlBindingNode GetCurrentBinding(this DothtmlEditorContext context)
        {
            return context.SyntaxTree.GetCurrentBinding(context.CursorPosition);
        }

        /// <summary>
        /// True only for an element with a normal opening tag and no matching end tag; a
        /// self-closing tag, or no element at all, gives false.
        /// </summary>
        public static bool CurrentElementNeedsClosing(this DothtmlEditorContext context)
        {
            var element = context.GetCurrentElement();
            if (element is null)
            {
                return false;
            }
            return !element.IsSelfClosingTag && element.CorrespondingEndTag == null;
        }


        /// <summary>
        /// Steps back from the current token and returns the first earlier token whose type is not
        /// in skipTypes, or null if it reaches index 0 first. Example: tokens [Text, WhiteSpace,
        /// Text] with current index 2, skipping WhiteSpace. Index 1 is skipped, and index 0 is
        /// returned. If index 0 were also skipped, the result would be null.
        /// </summary>
        public static DothtmlToken GetPreviousToken(this DothtmlEditorContext context, params DothtmlTokenType[] skipTypes)
        {
            var currentIndex = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            if (currentIndex == 0)
            {
                return null;
            }
            while (true)
            {
                if (currentIndex == 0)
                {
                    return null;
                }
                // The pre-decrement moves currentIndex before the check, so break leaves it on the
                // token to return; a null skipTypes skips nothing.
                if (skipTypes is object && skipTypes.Contains((tokens[--currentIndex]).Type))
                {
                    continue;
                }
                break;
            }

            return tokens[currentIndex];
            
        }

        /// <summary>
        /// Walks back from the current token over Text and Colon tokens and returns true on
        /// reaching an OpenTag, as inside "prefix:Name". Index 0 is never read, so an OpenTag at
        /// the very first position gives false.
        /// </summary>
        public static bool IsTagName(this DothtmlEditorContext context)
        {
            var currentIndex = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            while (currentIndex > 0)
            {
                var token = tokens[currentIndex--];
                if (token.Type == DothtmlTokenType.OpenTag)
                {
                    return true;
                }
                else if (!(token.Type == DothtmlTokenType.Colon || token.Type == DothtmlTokenType.Text))
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first token of the tag name the cursor is in. Example: tokens [Text, OpenTag,
        /// Text, Colon, Text] with current index 4. The walk passes indexes 4, 3 and 2, reaches the
        /// OpenTag at 1, and returns the token at 2.
        /// </summary>
        public static DothtmlToken GetTagNameStartToken(this DothtmlEditorContext context)
        {
            var currentIndex = context.CurrentTokenIndex;
            var tokens = context.Tokens;
            var resultIndex = -1;
            while (currentIndex > 0)
            {
                var token = tokens[currentIndex--];
                if (token.Type == DothtmlTokenType.OpenTag)
                {
                    // The post-decrement has already moved currentIndex to one before the OpenTag,
                    // so adding 2 points to the token just after it.
                    resultIndex = currentIndex + 2;
                    break;
                }
                else if (!(token.Type == DothtmlTokenType.Colon || token.Type == DothtmlTokenType.Text))
                {
                    break;
                }
            }
            // resultIndex stays -1 unless an OpenTag was found, and a found OpenTag always gives
            // an index of at least 2.
            if (resultIndex <= 0)
            {
                return null;
            }

            return tokens[resultIndex];
        }
    }
}
