using System;
using System.Linq;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    /// <summary>
    /// Contains extension methods for language tools classes (tokens, tokenizers, parsers, ...).
    /// </summary>
    public static class ParserExtensions
    {
        /// <summary>
        /// Converts the range of a token to a friendly display string.
        /// </summary>
        /// <param name="range">The range.</param>
        public static string ToDisplayString(this ITextRange range)
        {
            return string.Format("({0}..{1}) Lenght={2}", range.StartPosition, range.EndPosition, range.Length);
        }

        /// <summary>
        /// Gets the inner range (between start token end end token) for the binding node being processed.
        /// </summary>
        /// <param name="bindingParserNode">parser tree node for the binding</param>
        /// <returns>Returns a text range.</returns>
        public static TextRange InnerRange(this DothtmlBindingNode bindingParserNode)
        {
            // The inner range starts just past the start token and drops both delimiter lengths;
            // e.g. start 10, length 20, tokens of 2 gives start 12, length 16.
            return new TextRange(bindingParserNode.StartPosition + bindingParserNode.StartToken.Length, bindingParserNode.Length - bindingParserNode.StartToken.Length - bindingParserNode.EndToken.Length);
        }

        /// <summary>
        /// Accepts the visitor to find dothtml tree node at the given cursor syntaxTree.
        /// </summary>
        /// <returns></returns>
        public static DothtmlNode FindCurrentNode(this DothtmlRootNode syntaxTree, int currentCursorPosition)
        {
            // The visitor tracks the deepest node whose range covers the cursor; the result may be
            // null when nothing covers it.
            var hierarchyBuilder = new HierarchyBuildingVisitor {
                CursorPosition = currentCursorPosition
            };
            syntaxTree.Accept(hierarchyBuilder);
            return hierarchyBuilder.LastFoundNode;
        }

        /// <summary>
        /// Finds the token the at the specified position by performing binary search.
        /// Note that if the cursor is between two tokens, this method will return the one after the pointer. 
        /// </summary>
        public static int FindCurrentTokenIndex(this IList<DothtmlToken> tokens, int cursorPosition)
        {
            // Binary search needs the tokens sorted by start position and non-overlapping; an
            // empty list returns -1 immediately.
            var left = 0;
            var right = tokens.Count - 1;

            while (left <= right)
            {
                // The end of a token counts as inside it, so a cursor exactly between two adjacent
                // tokens matches both.
                var index = (left + right) / 2;

                // if start position is bigger than cursor position, we need to search the left half of the array
                if (cursorPosition < tokens[index].StartPosition)
                    right = index - 1;
                else if (cursorPosition <= tokens[index].StartPosition + tokens[index].Length)
                {
                    //we found the one, but we may need to move to the left if this is an empty space
                    while (index > 0 && tokens[index - 1].StartPosition <= cursorPosition && tokens[index - 1].StartPosition + tokens[index - 1].Length >= cursorPosition)
                        index--;
                    // After walking left, the earliest token touching the cursor is returned, so
                    // the preceding token wins at a shared boundary.
                    return index;
                }
                else
                    // if start position is smaller than cursor position, we need to search the right half of the array
                    left = index + 1;
            }
            // Reached only when the cursor lies before the first token, after the last one, or the
            // list is empty.
            return -1;
        }

        /// <summary>
        /// Gets the hierarchy from given node to the root.
        /// </summary>
        public static List<DothtmlNode> GetNodeHierarchy(this DothtmlNode node, int cursorPosition)
        {
            var visitor = new HierarchyBuildingVisitor {
                CursorPosition = cursorPosition
            };
            node.Accept(visitor);

            // reverse the hierarchy so that the nodes the root is first
            var hierarchy = visitor.GetHierarchy();
            // The visitor collects nodes leaf first; reversing puts the root at index 0, so
            // LastOrDefault in the callers picks the deepest match.
            hierarchy.Reverse();
            return hierarchy;
        }

        /// <summary>
        /// Finds all preceding siblings of given type.
        /// </summary>
        public static IEnumerable<DothtmlNode> GetAllPrecedingSiblings(this DothtmlNode node, Predicate<DothtmlNode> predicate)
        {
            if (node.ParentNode == null)
            {
                yield break;
            }

            // Reference comparison stops at the node itself, so only siblings listed before it are
            // yielded; a node missing from its parent's children yields every child.
            foreach (var child in node.ParentNode.EnumerateChildNodes().TakeWhile(n => n != node))
            {
                if (predicate(child))
                    yield return child;
            }
        }

        /// <summary>
        /// Gets the currently edited binding (binding nested farthest to the leaf).
        /// </summary>
        /// <returns> Returns the binding expression node.</returns>
        public static DothtmlBindingNode GetCurrentBinding(this DothtmlNode treeNode, int cursorPosition)
        {
            // Null when no binding lies on the path from the root to the cursor.
            return GetNodeHierarchy(treeNode, cursorPosition).LastOrDefault(node => node is DothtmlBindingNode) as DothtmlBindingNode;
        }

        /// <summary>
        /// Gets the directive.
        /// </summary>
        public static DothtmlDirectiveNode GetCurrentDirective(this DothtmlNode treeNode, int cursorPosition)
        {
            return GetNodeHierarchy(treeNode, cursorPosition).LastOrDefault(node => node is DothtmlDirectiveNode) as DothtmlDirectiveNode;
        }

        /// <summary>
        /// Gets the expression nodes farthest from the result hierarchy leaves under specified position.
        /// </summary>
        /// <param name="syntaxTreeBindingNode">Syntax tree node.</param>
        /// <param name="cursorPosition">Position in dothtml file.</param>
        /// <returns>Binding value nodes at the position.</returns>
        public static BindingParserNode[] GetBindingValueHierarchy(this DothtmlBindingNode syntaxTreeBindingNode, int cursorPosition)
        {

            //parse the binding
            var bindingNode = syntaxTreeBindingNode != null ? GetBindingValueRoot(syntaxTreeBindingNode) : null;
            // A null binding node or an unparsable value yields null rather than an empty array,
            // so callers must check for null.
            if (bindingNode == null)
            {
                return null;
            }
            // The binding is parsed from its value alone, so positions are relative to the value
            // token; e.g. value starting at 40 with cursor 45 searches position 5.
            return GetBindingValueHierarchy(bindingNode, cursorPosition - syntaxTreeBindingNode.ValueNode.ValueToken.StartPosition);
        }

        /// <summary>
        /// Gets the BindingParserNode farthest from the result hierarchy leaves under specified position.
        /// </summary>
        /// <param name="bindingNode">The binding parser node root.</param>
        /// <param name="cursorPosition">The cursor position.</param>
        public static BindingParserNode[] GetBindingValueHierarchy(this BindingParserNode bindingNode, int cursorPosition)
        {
            var visitor = new FindHierarchyVisitor() {
                Position = cursorPosition
            };
            visitor.Visit(bindingNode);
            return visitor.Hierarchy.ToArray();
        }

        private class FindHierarchyVisitor
        {
            public int Position { set; get; }
            public List<BindingParserNode> Hierarchy { set; get; } = new List<BindingParserNode>();

            public bool Visit(BindingParserNode node)
            {
                Hierarchy.Add(node);
                foreach (var child in node.EnumerateChildNodes())
                {
                    // Both ends are inclusive, and only the first child covering the position is
                    // followed, so at a boundary the earlier sibling wins.
                    if (child.StartPosition <= Position && child.StartPosition + child.Length >= Position)
                    {
                        Visit(child);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Parses the root binding node inside the syntax tree.
        /// </summary>
        public static BindingParserNode GetBindingValueRoot(this DothtmlBindingNode bindingNode)
        {
            var bindingTokenizer = new BindingTokenizer();
            bindingTokenizer.Tokenize(bindingNode.Value);
            var bindingParser = new BindingParser()
            {
                Tokens = bindingTokenizer.Tokens
            };

            // Token positions in the result start at zero within the binding value, not within the
            // file.
            return bindingParser.ReadMultiExpression();
        }

        /// <summary>
        /// Gets the full name of the attribute (including the attribute prefix).
        /// </summary>
        public static string GetFullName(this DothtmlAttributeNode attribute)
        {
            // Blank parts are dropped so an attribute without a prefix yields just its name, with
            // no leading colon.
            return string.Join(":", new [] { attribute.AttributePrefix, attribute.AttributeName }.Where(t => !string.IsNullOrWhiteSpace(t)));
        }
    }
}
