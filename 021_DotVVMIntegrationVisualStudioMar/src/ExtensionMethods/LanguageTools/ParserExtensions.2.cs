/*
 * Helpers that locate what lies under an editor cursor in DotVVM markup: the dothtml node path,
 * the token index, the enclosing binding and the binding-syntax node path inside a binding or
 * directive value. Binding and directive values are re-tokenized with BindingTokenizer and
 * re-parsed with BindingParser on every call, so nothing is cached or shared between calls. The
 * parsed value tree counts positions from the start of the value text, so the cursor is shifted by
 * the value token's start before descending with FindHierarchyVisitor. Directive helpers throw
 * ArgumentException when given the wrong directive kind, and the hierarchy helpers return null for
 * a null node.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    public static class ParserExtensions
    {
        public static string ToDisplayString(this ITextRange range)
        {
            // Produces text such as "(4..10) Lenght=6" for a range starting at 4 with length 6.
            return $"({range.StartPosition}..{range.EndPosition}) Lenght={range.Length}";
        }

        public static TextRange InnerRange(this DothtmlBindingNode bindingParserNode)
        {
            // Drops the start and end tokens. Example: a node at 10 with length 20, start token
            // length 2 and end token length 1 gives start 12 and length 17.
            var start = bindingParserNode.StartPosition + bindingParserNode.StartToken.Length;
            var length = bindingParserNode.Length - bindingParserNode.StartToken.Length - bindingParserNode.EndToken.Length;
            return new TextRange(start, length);
        }

        /// <summary>
        /// Finds DotHTML syntax tree current node for a given cursor position.
        /// </summary>
        public static DothtmlNode FindCurrentNode(this DothtmlRootNode syntaxTree, int currentCursorPosition)
        {
            // The result is whatever node the visitor recorded last while walking with this cursor
            // position.
            var visitor = new HierarchyBuildingVisitor()
            {
                CursorPosition = currentCursorPosition
            };
            syntaxTree.Accept(visitor); //this passage fills in Hierarchy List with all DothtmlNodes starting from the root node
            return visitor.LastFoundNode;

        }

        /// <summary>
        /// Finds token for given cursor position.
        /// attention: this method expects sorted token list
        /// </summary>
        public static int FindCurrentTokenIndex(this IList<DothtmlToken> tokens, int cursorPosition)
        {
            // An empty list gives endIndex -1, so the loop is skipped and -1 is returned.
            var startIndex = 0;
            var endIndex = tokens.Count - 1;

            while (startIndex <= endIndex)
            {
                var middleIndex = (startIndex + endIndex) / 2;
                // A token matches when StartPosition <= cursor <= StartPosition + Length; the end
                // is inclusive, so a cursor on the boundary between two tokens matches both.
                if (cursorPosition < tokens[middleIndex].StartPosition)
                {
                    endIndex = middleIndex - 1;
                }
                else if (cursorPosition > tokens[middleIndex].StartPosition + tokens[middleIndex].Length)
                {
                    startIndex = middleIndex + 1;
                }
                else
                {
                    // Steps back to the earliest token that also contains the cursor. Example:
                    // tokens at [0,3) and [3,5) with cursor 3; if the search lands on index 1,
                    // index 0 also qualifies, so 0 is returned.
                    while (middleIndex > 0 && tokens[middleIndex - 1].StartPosition <= cursorPosition && tokens[middleIndex - 1].StartPosition + tokens[middleIndex - 1].Length >= cursorPosition)
                        middleIndex--;

                    return middleIndex;
                }
            }

            // Reached when the cursor lies before the first token, past the last one, or the list
            // is empty.
            return -1;
        }

        /// <summary>
        /// Gets the hierarchy of DotHTML nodes related to the actual cursor position
        /// </summary>
        public static List<DothtmlNode> GetNodeHierarchy(this DothtmlNode node, int cursorPosition)
        {
            var visitor = new HierarchyBuildingVisitor()
            {
                CursorPosition = cursorPosition
            };
            node.Accept(visitor); //this passage fills in Hierarchy List with all DothtmlNodes starting from the root node

            var hierarchy = visitor.GetHierarchy();
            // GetCurrentBinding depends on this order, since it takes the last binding node of the
            // returned list.
            hierarchy.Reverse();
            return hierarchy;

        }

        public static DothtmlBindingNode GetCurrentBinding(this DothtmlNode treeNode, int cursorPosition)
        {
            // Returns null when no node in the hierarchy is a binding node.
            return treeNode.GetNodeHierarchy(cursorPosition).LastOrDefault(node => node is DothtmlBindingNode) as DothtmlBindingNode;
        }

        /// <summary>
        /// Gets the hierarchy for Binding Syntax Tree nodes related to the actual cursor position
        /// </summary>
        public static BindingParserNode[] GetBindingValueHierarchy(this DothtmlBindingNode syntaxTreeBindingNode, int cursorPosition)
        {
            var bindingValueRootNode = syntaxTreeBindingNode != null ? syntaxTreeBindingNode.GetBindingValueRoot() : null;
            if (bindingValueRootNode == null)
            {
                return null;
            }

            // Converts the absolute cursor into an offset within the value. Example: cursor 25
            // with the value token starting at 20 gives 5.
            return bindingValueRootNode.GetBindingValueHierarchy(cursorPosition - syntaxTreeBindingNode.ValueNode.ValueToken.StartPosition);
        }

        /// <summary>
        /// Builds the path from a binding node down to the deepest descendant whose range contains
        /// Position.
        /// </summary>
        class FindHierarchyVisitor
        {
            public int Position { get; set; }

            public List<BindingParserNode> Hierarchy { get; set; } = new List<BindingParserNode>();

            public bool Visit(BindingParserNode node)
            {
                Hierarchy.Add(node);
                foreach (var child in node.EnumerateChildNodes())
                {
                    // Both ends are inclusive; when two siblings touch at Position, only the first
                    // one enumerated is followed.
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
        /// The returned array always starts with bindingNode itself, even when no child contains
        /// the position.
        /// </summary>
        public static BindingParserNode[] GetBindingValueHierarchy(this BindingParserNode bindingNode, int cursorPosition)
        {
            FindHierarchyVisitor visitor = new FindHierarchyVisitor
            {
                Position = cursorPosition
            };

            visitor.Visit(bindingNode);
                

            return visitor.Hierarchy.ToArray();
        }

        public static BindingParserNode GetBindingValueRoot(this DothtmlBindingNode bindingNode)
        {
            var tokenizer = new BindingTokenizer();
            tokenizer.Tokenize(bindingNode.Value);

            var bindingParser = new BindingParser()
            {
                Tokens = tokenizer.Tokens
            };

            // Parses the whole value as a multi-expression each time it is called.
            var tree = bindingParser.ReadMultiExpression();
            return tree;
        }

        /// <summary>
        /// Gets Binding Syntax Tree for viewModel or baseType directive
        /// </summary>
        public static BindingParserNode GetTypeDirectiveValueRoot(this DothtmlDirectiveNode typeDirective)
        {
            // Names are compared ignoring case, so "ViewModel" and "viewmodel" are both accepted.
            if (!string.Equals(typeDirective.Name, "viewModel", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(typeDirective.Name, "baseType", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Expecting @basetype or @viewmodel directive node, got {typeDirective.Name}");
            }

            var tokenizer = new BindingTokenizer();
            tokenizer.Tokenize(typeDirective.Value);

            var bindingParser = new BindingParser()
            {
                Tokens = tokenizer.Tokens
            };

            var tree = bindingParser.ReadDirectiveTypeName();
            return tree;
        }

        /// <summary>
        /// Gets Binding Syntax Tree for import directive
        /// </summary>
        public static BindingParserNode GetImportDirectiveValueRoot(this DothtmlDirectiveNode importDirective)
        {
            if (!string.Equals(importDirective.Name, "import", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Expecting @import directive node, got {importDirective.Name}");
            }

            var tokenizer = new BindingTokenizer();
            tokenizer.Tokenize(importDirective.Value);

            var bindingParser = new BindingParser()
            {
                Tokens = tokenizer.Tokens
            };

            var tree = bindingParser.ReadDirectiveValue();
            return tree;
        }

        public static BindingParserNode[] GetImportDirectiveHierarchy(this DothtmlDirectiveNode importDirective, int cursorPosition)
        {
            // Only a null directive yields null here; a directive that is not @import throws
            // instead.
            var importValueRootNode = importDirective != null ? importDirective.GetImportDirectiveValueRoot() : null;
            if (importValueRootNode == null)
            {
                return null;
            }

            return importValueRootNode.GetBindingValueHierarchy(cursorPosition - importDirective.ValueNode.ValueToken.StartPosition);
        }


        public static BindingParserNode[] GetTypeDirectiveHierarchy(this DothtmlDirectiveNode typeDirective, int cursorPosition)
        {
            var typeValueRootNode = typeDirective != null ? typeDirective.GetTypeDirectiveValueRoot() : null;
            if (typeValueRootNode == null)
            {
                return null;
            }

            return typeValueRootNode.GetBindingValueHierarchy(cursorPosition - typeDirective.ValueNode.ValueToken.StartPosition);
        }

        public static string GetFullName(this DothtmlAttributeNode attribute)
        {
            // Null or whitespace parts are skipped, so prefix "dot" and name "Text" give
            // "dot:Text", while a missing prefix gives just "Text".
            return string.Join(":", new[] 
            {
                attribute.AttributePrefix,
                attribute.AttributeName
            }.Where(t => !string.IsNullOrWhiteSpace(t)));
        }
    }
}
