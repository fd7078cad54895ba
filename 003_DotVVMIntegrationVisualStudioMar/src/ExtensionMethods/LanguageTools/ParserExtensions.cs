/*
 * Helpers that find what lies under the editor cursor in parsed dothtml markup. The markup tree is
 * walked to get the chain of nodes at the cursor, and the binding or directive is picked from that
 * chain. Its value text is then tokenized and parsed again with the binding tokenizer and parser.
 * The resulting binding tree is walked with the cursor shifted so it is relative to the value
 * token. The directive helpers check the directive name first and throw ArgumentException when it
 * does not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    public static class ParserExtensions
    {
        #region ----------------- public -----------------

        /// <summary>
        /// Builds a debug string from the range's start, end and length.
        /// </summary>
        public static string ToDisplayString(this ITextRange range)
        {
            return $"({range.StartPosition}..{range.EndPosition}) Lenght={range.Length}";
        }

        /// <summary>
        /// Takes the range between the opening and closing delimiter tokens. For example, a node at
        /// 10 with length 20 and one-character start and end tokens gives start 11 and length 18.
        /// </summary>
        public static TextRange InnerRange(this DothtmlBindingNode bindingParserNode)
        {
            return new TextRange(bindingParserNode.StartPosition + bindingParserNode.StartToken.Length,
                bindingParserNode.Length - bindingParserNode.StartToken.Length - bindingParserNode.EndToken.Length);
        }

        /// <summary>
        /// Runs a HierarchyBuildingVisitor over the whole tree with the cursor set, and returns
        /// whatever the visitor stored as LastFoundNode.
        /// </summary>
        public static DothtmlNode FindCurrentNode(this DothtmlRootNode syntaxTree, int currentCursorPosition)
        {
            var visitor = new HierarchyBuildingVisitor
            {
                CursorPosition = currentCursorPosition
            };
            syntaxTree.Accept(visitor);
            return visitor.LastFoundNode;
        }

        /// <summary>
        /// Binary search over tokens sorted by StartPosition. A token matches when the cursor is
        /// between its start and its end, with both ends included. An empty list, or a cursor
        /// outside every token, returns -1.
        /// </summary>
        public static int FindCurrentTokenIndex(this IList<DothtmlToken> tokens, int cursorPosition)
        {
            int left = 0;
            // right is an inclusive index, so the loop runs while left <= right.
            int right = tokens.Count - 1;
            while (left <= right)
            {
                int middle = (left + right) / 2;
                if (cursorPosition < tokens[middle].StartPosition)
                {
                    right = middle - 1;
                }
                else if (cursorPosition <= tokens[middle].StartPosition + tokens[middle].Length)
                {

                    // A cursor on the boundary of two adjacent tokens matches both, so the search
                    // steps left until the earliest match. For tokens at 0/len 3, 3/len 2 and
                    // 5/len 4, cursor 3 first hits index 1, then moves to 0, because token 0 ends
                    // at 3.
                    while (middle > 0 && tokens[middle - 1].StartPosition <= cursorPosition && tokens[middle - 1].StartPosition + tokens[middle - 1].Length >= cursorPosition)
                    {
                        middle--;
                    }
                    return middle;
                }
                else
                {
                    left = middle + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reverses the order in which the visitor reports the nodes. GetCurrentBinding and
        /// GetCurrentDirective take the last matching entry of this reversed list.
        /// </summary>
        public static List<DothtmlNode> GetNodeHierarchy(this DothtmlNode node, int cursorPosition)
        {
            var visitor = new HierarchyBuildingVisitor
            {
                CursorPosition = cursorPosition
            };
            node.Accept(visitor);

            var hierarchy = visitor.GetHierarchy();
            hierarchy.Reverse();
            return hierarchy;
        }

        /// <summary>
        /// Returns null when no binding node is in the chain at the cursor.
        /// </summary>
        public static DothtmlBindingNode GetCurrentBinding(this DothtmlNode treeNode, int cursorPosition)
        {
            return GetNodeHierarchy(treeNode, cursorPosition)
                .LastOrDefault(node => node is DothtmlBindingNode) as DothtmlBindingNode;
        }

        /// <summary>
        /// Returns null when no directive node is in the chain at the cursor.
        /// </summary>
        public static DothtmlDirectiveNode GetCurrentDirective(this DothtmlNode treeNode, int cursorPosition)
        {
            return GetNodeHierarchy(treeNode, cursorPosition)
                .LastOrDefault(node => node is DothtmlDirectiveNode) as DothtmlDirectiveNode;
        }

        /// <summary>
        /// The binding value is parsed from its own Value string, so its positions count from that
        /// string's start. The absolute cursor is therefore shifted by the value token's start
        /// before the walk.
        /// </summary>
        public static BindingParserNode[] GetBindingValueHierarchy(this DothtmlBindingNode syntaxTreeBindingNode, int cursorPosition)
        {
            // The ?. returns null for a null binding node instead of throwing.
            var valueBindingNode = syntaxTreeBindingNode?.GetBindingValueRoot();
            if (valueBindingNode is null)
            {
                return null;
            }

            return GetBindingValueHierarchy(valueBindingNode,
                cursorPosition - syntaxTreeBindingNode.ValueNode.ValueToken.StartPosition);
        }

        /// <summary>
        /// The result starts with the given node and follows, level by level, the child containing
        /// the position. A fresh visitor per call keeps Hierarchy from carrying earlier results.
        /// </summary>
        public static BindingParserNode[] GetBindingValueHierarchy(this BindingParserNode bindingNode,
            int cursorPosition)
        {
            var visitor = new FindHierarchyVisitor
            {
                Position = cursorPosition
            };
            visitor.Visit(bindingNode);
            return visitor.Hierarchy.ToArray();
        }

        /// <summary>
        /// Each call builds a new tokenizer and parser, so calling it repeatedly parses the value
        /// again each time.
        /// </summary>
        public static BindingParserNode GetBindingValueRoot(this DothtmlBindingNode bindingNode)
        {
            var tokenizer = new BindingTokenizer();
            tokenizer.Tokenize(bindingNode.Value);
            var parser = new BindingParser() { Tokens = tokenizer.Tokens };
            return parser.ReadMultiExpression();
        }

        /// <summary>
        /// Accepts viewModel or baseType, ignoring case, and parses the value as a directive type
        /// name.
        /// </summary>
        public static BindingParserNode GetTypeDirectiveValueRoot(this DothtmlDirectiveNode typeDirective)
        {
            if (!String.Equals(typeDirective.Name, "viewModel", StringComparison.OrdinalIgnoreCase) &&
                !String.Equals(typeDirective.Name, "baseType", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Expecting @basetype or @viewmodel directive node, got {typeDirective.Name}");
            }
            var tokenizer = new BindingTokenizer();
            tokenizer.Tokenize(typeDirective.Value);
            var parser = new BindingParser() { Tokens = tokenizer.Tokens };
            return parser.ReadDirectiveTypeName();
        }

        /// <summary>
        /// Only import directives are accepted, ignoring case.
        /// </summary>
        public static BindingParserNode GetImportDirectiveValueRoot(this DothtmlDirectiveNode importDirective)
        {
            if (!String.Equals(importDirective.Name, "import", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Expecting @import directive node, got {importDirective.Name}");
            }
            var tokenizer = new BindingTokenizer();
            tokenizer.Tokenize(importDirective.Value);
            var parser = new BindingParser() { Tokens = tokenizer.Tokens };
            return parser.ReadDirectiveValue();
        }

        /// <summary>
        /// Only service directives are accepted, ignoring case.
        /// </summary>
        public static BindingParserNode GetServiceInjectDirectiveValueRoot(this DothtmlDirectiveNode serviceDirective)
        {
            if (!String.Equals(serviceDirective.Name, "service", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Expection @service directive node, got {serviceDirective.Name}");
            }
            var tokenizer = new BindingTokenizer();
            tokenizer.Tokenize(serviceDirective.Value);
            var parser = new BindingParser() { Tokens = tokenizer.Tokens };
            return parser.ReadDirectiveValue();
        }

        public static BindingParserNode[] GetServiceDirectiveHierarchy(this DothtmlDirectiveNode serviceDirective, int cursorPosition)
        {
            // The ?. only guards against a null directive; a directive with the wrong name still
            // throws from the root parser.
            var valueBindingNode = serviceDirective?.GetServiceInjectDirectiveValueRoot();
            if (valueBindingNode is null)
            {
                return null;
            }

            return GetBindingValueHierarchy(valueBindingNode,
                cursorPosition - serviceDirective.ValueNode.ValueToken.StartPosition);
        }

        /// <summary>
        /// Same flow as GetServiceDirectiveHierarchy, but with the import parser.
        /// </summary>
        public static BindingParserNode[] GetImportDirectiveHierarchy(this DothtmlDirectiveNode importDirective, int cursorPosition)
        {
            var valueBindingNode = importDirective?.GetImportDirectiveValueRoot();
            if (valueBindingNode is null)
            {
                return null;
            }

            return GetBindingValueHierarchy(valueBindingNode,
                cursorPosition - importDirective.ValueNode.ValueToken.StartPosition);
        }

        /// <summary>
        /// Same flow, but it uses the type-name parser for viewModel or baseType directives.
        /// </summary>
        public static BindingParserNode[] GetTypeDirectiveHierarchy(this DothtmlDirectiveNode typeDirective, int cursorPosition)
        {
            var valueBindningNode = typeDirective?.GetTypeDirectiveValueRoot();
            if (valueBindningNode is null)
            {
                return null;
            }

            return GetBindingValueHierarchy(valueBindningNode,
                cursorPosition - typeDirective.ValueNode.ValueToken.StartPosition);
        }

        /// <summary>
        /// Joins the prefix and the name with a colon and drops blank parts. For example, "dot" and
        /// "Button" give "dot:Button"; no prefix gives just "Button".
        /// </summary>
        public static string GetFullName(this DothtmlAttributeNode attribute)
        {
            var parts = new[] { attribute.AttributePrefix, attribute.AttributeName };

            return String.Join(":", parts.Where(t => !String.IsNullOrWhiteSpace(t)));
        }
        #endregion ----------------- public -----------------

        #region ----------------- nested types -----------------

        /// <summary>
        /// Depth-first descent that records each node it visits and goes into only one child per
        /// level.
        /// </summary>
        private class FindHierarchyVisitor
        {
            public List<BindingParserNode> Hierarchy { get; set; } = new List<BindingParserNode>();
            public int Position { get; set; }

            /// <summary>
            /// Returns true when it went into a child; the top-level caller ignores the result.
            /// </summary>
            public bool Visit(BindingParserNode node)
            {
                Hierarchy.Add(node);
                foreach (var childNode in node.EnumerateChildNodes())
                {
                    // Both ends are included, so a cursor just past a child's last character still
                    // selects it. When two siblings share a boundary, the earlier one wins.
                    if ((childNode.StartPosition <= Position &&
                        childNode.StartPosition + childNode.Length >= Position))
                    {
                        Visit(childNode);
                        // Stops at the first matching child, so later siblings are never checked.
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion ----------------- nested types -----------------
    }
}
