/*
 * Turns a dothtml file context into a list of ErrorInfo entries, each a text range plus a message,
 * for both the editor tagger and the error list. ComputeTagsAsync resolves the design-time tree
 * and picks the view to check, falling back to the context's syntax tree when the tree has no root
 * node. It then collects validator tags, checks the masterPage directive and collects tokenizer
 * errors. If any of those steps throws, it adds a single tag describing the exception instead.
 * Parser node errors are always appended last. GetNodeUnderlineRange narrows each underline to the
 * most telling part of a node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging
{
    /// <summary>
    ///     The common logic of both ErrorTagger and ErrorListTask.
    /// </summary>
    [Export]
    public class ErrorTaggerLogic
    {
        /// <summary>
        ///     The shared error message for error tags.
        /// </summary>
        public static string TreeNotResolvedMessage { get; } =
            "The DotVVM control tree could not be resolved, please make sure that the DotVVM NuGet package is installed into the project correctly.";

        /// <summary>
        /// fileLenght is the current text length and keeps token error ranges from running past the
        /// end of the file.
        /// </summary>
        public virtual async Task<List<ErrorInfo>> ComputeTagsAsync(DothtmlFileContext context, int fileLenght)
        {
            var result = new List<ErrorInfo>();
            try
            {
                // Any exception from these steps, including one from a missing design-time tree,
                // skips the remaining steps and goes to the catch block.
                var root = await context.DesignTimeTree.GetRootAsync()!;
                var view = (root?.DothtmlNode as DothtmlRootNode ?? context.SyntaxTree)!;
                result.AddRange(this.TagsFromControlTree(root, view));
                CheckMasterPage(view, context);
                result.AddRange(this.TagsFromTokens(view.Tokens, fileLenght));
            }
            catch (Exception ex)
            {
                result.AddRange(this.TagsFromException(context.SyntaxTree, ex));
            }
            // This runs whether or not the try block failed, so parser node errors are reported in
            // both cases.
            result.AddRange(this.TagsFromDothtmlNodes(context.SyntaxTreeNodes));
            return result;
        }

        private List<ErrorInfo> TagsFromControlTree(DesignTimeTreeRoot tree, DothtmlRootNode node)
        {
            // A null tree yields exactly one tag, placed by the root-node rule of
            // GetNodeUnderlineRange.
            if (tree == null)
            {
                return new List<ErrorInfo>
                {
                    new ErrorInfo(GetNodeUnderlineRange(node), TreeNotResolvedMessage)
                };
            }
            return this.TagsFromControlTree(tree, true);
        }


        protected virtual IEnumerable<ErrorInfo> TagsFromDothtmlNodes(IList<DothtmlNode> allNodes)
        {
            // return lacking html errors
            foreach (var n in allNodes)
            {
                // Errors and warnings are merged into one message, with exact duplicates removed
                // and entries separated by blank lines.
                if (n.HasNodeErrors)
                {
                    yield return new ErrorInfo(GetNodeUnderlineRange(n),
                        string.Join("\n\n", n.NodeErrors.Concat(n.NodeWarnings).Distinct()));
                }
            }
        }

        protected virtual IEnumerable<ErrorInfo> TagsFromTokens(IEnumerable<DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer.DothtmlToken> tokens, int fileLenght)
        {
            // return lacking dothtml errors
            foreach (var t in tokens)
            {
                if (t.HasError)
                {
                    var location = t.Error?.Range ?? new TextRange(t.StartPosition, t.Length);
                    // A zero-length error is moved back one character so it has something to
                    // underline, but never before position 0.
                    var startPosition = location.Length == 0 ? Math.Max(0, location.StartPosition - 1) : location.StartPosition;
                    // Widens the range to at least 2 characters, clipped at the file end: a
                    // zero-length error at 10 with fileLenght 100 gives (9, 2); with fileLenght 10
                    // it gives (9, 1).
                    var length = startPosition + Math.Max(2, location.Length) < fileLenght ? Math.Max(2, location.Length) : fileLenght - startPosition;
                    var range = new TextRange(startPosition, length);
                    var message = t.Error?.ErrorMessage ?? "Invalid token.";
                    yield return new ErrorInfo(range, message);
                }
            }
        }

        protected virtual IEnumerable<ErrorInfo> TagsFromException(DothtmlNode root, Exception ex)
        {
            // Exception.ToString includes the message and the stack trace, so the tag text starts
            // with the type name followed by the full details.
            yield return new ErrorInfo(GetNodeUnderlineRange(root), string.Format("{0}: {1}", ex.GetType().Name, ex));
        }


        protected virtual List<ErrorInfo> TagsFromControlTree(DesignTimeTreeRoot tree, bool evaluateBindings)
        {
            // The validator appends into Tags while it walks the view, and that list is returned
            // as the result.
            var visitor = new DesignTimeTreeValidator
            {
                EvaluateBindings = evaluateBindings,
                Tags = new List<ErrorInfo>(),
                IsPageFile = tree.IsFilePage()

            };
            visitor.VisitView(tree);
            return visitor.Tags;
        }


        private static TextRange GetNodeUnderlineRange(DothtmlNode node)
        {
            var whitespacesBefore = 0;
            var whitespacesAfter = 0;

            // A tokenless root gets an empty range at offset 0; a tokenless child node is treated
            // as an error and throws.
            if (node.Tokens.Count == 0)
            {
                // probably parser error, no position to mark
                if (node.ParentNode is null)
                    return new TextRange(0, 0);
                else
                    throw new Exception($"Node {node.GetType().FullName} does not have any Tokens, parent is {node.ParentNode?.GetType()?.FullName} {node.ParentNode}.");
            }

            if (node is DothtmlValueNode valueNode)
            {
                // Whitespace around the value is trimmed: start 5, length 8, one space before and
                // two after gives (6, 5).
                whitespacesBefore = valueNode.WhitespacesBefore?.Sum(w => w.Length) ?? 0;
                whitespacesAfter = valueNode.WhitespacesAfter?.Sum(w => w.Length) ?? 0;
                // consider only the value node inside double quotes
                return new TextRange(valueNode.StartPosition + whitespacesBefore,
                    valueNode.Length - whitespacesAfter - whitespacesBefore);
            }

            // highlight the beginning of the view up to its first content node
            if (node is DothtmlRootNode rootNode && rootNode.Content.Any())
            {
                // Covers from the root start through the first character of its first content
                // node: start 0 and first content at 40 give length 41.
                return new TextRange(rootNode.StartPosition, rootNode.Content.First().StartPosition - rootNode.StartPosition + 1);
            }

            // highlight only the tag name node (instead of the whole element node)
            if (node is DothtmlNameNode && node.ParentNode is DothtmlElementNode tagNameElement)
            {
                // For a tag name, underlines the element from its start to the end of the name
                // token, for example just "<div".
                return TextRangeExtensions.RangeFromBounds(tagNameElement.StartPosition,
                    tagNameElement.TagNameNode.NameToken.EndPosition);
            }

            // highlight only the opening HTML tag (instead of the whole element node)
            if (node is DothtmlElementNode elementNode)
            {
                if (elementNode.TagNameNode != null)
                {
                    return TextRangeExtensions.RangeFromBounds(elementNode.StartPosition,
                        elementNode.TagNameNode.NameToken.EndPosition);
                }
            }

            // highlight only the directive name node (instead of the whole directive node)
            else if (node is DothtmlDirectiveNode directiveNode)
            {
                // Only when both the name and the value are present is the range taken up to the
                // end of the value token; otherwise the whole directive is used.
                if (directiveNode.NameNode != null && directiveNode.ValueNode != null)
                {
                    return TextRangeExtensions.RangeFromBounds(directiveNode.StartPosition,
                        directiveNode.ValueNode.ValueToken.EndPosition);
                }
            }
            else if (node is DothtmlAttributeNode attributeNode)
            {
                if (attributeNode.AttributeNameNode != null)
                {
                    return attributeNode.AttributeNameNode.ToTextRange();
                }
            }

            // Any node kind not handled above, or a handled kind missing its sub-node, is
            // underlined in full.
            return node.ToTextRange();
        }

        private static void CheckMasterPage(DothtmlRootNode? view, DothtmlFileContext context)
        {
            if (view == null) return;

            // find the masterPage directive
            var masterPage = view.Directives.FirstOrDefault(d => d.Name == "masterPage")?.ValueNode;
            // Without a masterPage directive or a project file there is no base path, so nothing
            // is checked.
            if (masterPage == null || string.IsNullOrEmpty(context.ProjectFileName)) return;

            // check if the file exists
            if (!File.Exists(Path.Combine(Path.GetDirectoryName(context.ProjectFileName)!, masterPage.Text)))
            {
                // The path is resolved against the project file's directory, and the problem is
                // recorded as a node error rather than returned as a tag.
                masterPage.AddError("The file specified does not exist.");
            }
        }
    }
}
