using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging
{
    [Export]
    public class ErrorTaggerLogic
    {
        public static string TreeNotResolvedMessage { get; } = 
            "The Dotvvm control tree could not be resolved, please make sure that the DotVVM NuGet package is installed into the project correctly.";

        /// <summary>
        /// Creates the tags for all errors in the document.
        /// </summary>
        public virtual List<ErrorInfo> ComputeTags(DothtmlFileContext context, int fileLenght)
        {
            // tag syntax errors in the current file
            context.TryGetTree(out var tree, out var ex);
            // When no control tree was resolved, the parsed syntax tree is used so the steps below
            // still have a root.
            var root = tree?.DothtmlNode as DothtmlRootNode ?? context.SyntaxTree;

            // This must run before the node tags are collected, because it adds its error onto the
            // directive node that TagsFromDothtmlNodes later reads.
            CheckMasterPage(root, context);

            // Without a resolved tree only one tag is produced, spanning the root, and no control
            // tree validation runs.
            var tags = tree == null 
                ? new List<ErrorInfo>() {new ErrorInfo(GetNodeUnderlineRange(root), TreeNotResolvedMessage)} 
                : TagsFromControlTree(tree, evaluateBindings: true);
            
            if (ex != null)
            {
                tags.AddRange(TagsFromException(root, ex));
            }
            tags.AddRange(TagsFromDothtmlNodes(context.SyntaxTreeNodes));
            tags.AddRange(TagsFromTokens(root.Tokens, fileLenght));
            return tags;
        }

        #region Tag creators
        
        /// <summary>
        /// Creates the tags for all nodes with errors.
        /// </summary>
        protected virtual IEnumerable<ErrorInfo> TagsFromDothtmlNodes(IList<DothtmlNode> allNodes)
        {
            foreach (var node in allNodes)
            {
                if (!node.HasNodeErrors) continue;
                
                var range = GetNodeUnderlineRange(node);

                // Errors and warnings are merged into one message per node, with duplicates
                // removed and entries separated by blank lines.
                yield return new ErrorInfo(range, string.Join("\n\n", node.NodeErrors.Concat(node.NodeWarnings).Distinct()));
            }
        }

        /// <summary>
        /// Creates the tags from all tokens with errors.
        /// </summary>
        protected virtual IEnumerable<ErrorInfo> TagsFromTokens(IEnumerable<DothtmlToken> tokens, int fileLenght)
        {

			foreach (var token in tokens)
            {
                if (!token.HasError) continue;

                // Tokens without their own error range fall back to the whole token span.
                var range = token.Error?.Range ?? new TextRange(token.StartPosition, token.Length);

                // build the error range
                var pos = range.Length == 0 ? Math.Max(0, range.StartPosition - 1) : range.StartPosition;
                // limit the length to the end of the file
                var textLength = (pos + Math.Max(2, range.Length)) < fileLenght ? Math.Max(2, range.Length) : fileLenght - pos;

                var rangeNoWhitespace = new TextRange(pos, textLength);
                var message = token.Error?.ErrorMessage ?? "Invalid token.";

				yield return new ErrorInfo(rangeNoWhitespace, message);
            }
		}

        /// <summary>
        /// Creates the tags from the exception.
        /// </summary>
        protected virtual IEnumerable<ErrorInfo> TagsFromException(DothtmlNode root, Exception ex)
        {
            // The message holds the exception type name followed by its full text, stack trace
            // included.
            yield return new ErrorInfo(GetNodeUnderlineRange(root), $"{ex.GetType().Name}: {ex}");
        }
        
        /// <summary>
        /// Creates the tags from the control tree.
        /// </summary>
        protected virtual List<ErrorInfo> TagsFromControlTree(DesignTimeTreeRoot tree, bool evaluateBindings)
        {
            var validator = new DesignTimeTreeValidator
            {
                EvaluateBindings = evaluateBindings,
                Tags = new List<ErrorInfo>(),
                IsPageFile = tree.IsFilePage()
            };
            // The validator collects its errors into Tags while visiting, so the list is only
            // complete after this call.
            validator.VisitView(tree);

            return validator.Tags;
        }

        #endregion

        /// <summary>
        /// Gets the range of the underline.
        /// </summary>
        private static TextRange GetNodeUnderlineRange(DothtmlNode node)
        {
            if (node.Tokens.Count == 0)
            {
                //handle virtual DothtmlRootNode which does not have Tokens (invalid bindings in VS)
                if (node.ParentNode == null)
                {
                    // A root without tokens gets an empty range at the file start instead of an
                    // exception.
                    return new TextRange(0, 0); 
                }
                else
                {
                    //for debugging purposes
                    throw new Exception($"Node {node.GetType().FullName} does not have any Tokens, parent is {node.ParentNode?.GetType()?.FullName} {node.ParentNode}.");
                }
            }

            if (node is DothtmlValueNode valueNode)
            {
                // if it is a value node, find the bounds using the start and end tokens
                var whitespaceStart = valueNode.WhitespacesBefore?.Sum(w => w.Length) ?? 0;
                var whitespaceEnd = valueNode.WhitespacesAfter?.Sum(w => w.Length) ?? 0;
                // Leading and trailing whitespace is trimmed from the underline, so a value " x "
                // at 10 with length 3 yields start 11, length 1.
                return new TextRange(valueNode.StartPosition + whitespaceStart, valueNode.Length - whitespaceEnd - whitespaceStart);
            }

            if (node is DothtmlRootNode rootNode)
            {
                // if it is a root node (or was Content inserted in the view), find the first token bounds
                if (rootNode.Content.Any())
                {
                    // Underlines from the root start through the first character of its first
                    // content node; e.g. root at 0 and first content at 5 gives length 6.
                    return new TextRange(rootNode.StartPosition, rootNode.Content.First().StartPosition - rootNode.StartPosition + 1);
                }
            }
            else if (node is DothtmlElementNode elementNode)
            {
                // if it is a html element node
                if (elementNode.TagNameNode != null)
                {
                    // Covers the opening part of the element up to the end of its tag name.
                    return TextRangeExtensions.RangeFromBounds(elementNode.StartPosition, elementNode.TagNameNode.NameToken.EndPosition);
                }
            }
            else if (node is DothtmlDirectiveNode directiveNode)
            {
                // if it is a directive node
                if (directiveNode.NameNode != null && directiveNode.ValueNode != null)
                {
                    // Covers the directive from its start through the end of its value.
                    return TextRangeExtensions.RangeFromBounds(directiveNode.StartPosition, directiveNode.ValueNode.ValueToken.EndPosition);
                }
            }
            else if (node is DothtmlAttributeNode attributeNode)
            {
                // if it is a html attribute node
                if (attributeNode.AttributeNameNode != null)
                {
                    return attributeNode.AttributeNameNode.ToTextRange();
                }
            }

            // otherwise return node start position
            return node.ToTextRange();
        }

        /// <summary>
        /// Only the first masterPage directive is checked, and nothing happens without a project
        /// file name.
        /// </summary>
        private static void CheckMasterPage(DothtmlRootNode view, DothtmlFileContext context)
        {
            if (view == null) return;

            var masterPageNode = view.Directives.FirstOrDefault(d => d.Name == "masterPage")?.ValueNode;

            if (masterPageNode == null || string.IsNullOrEmpty(context.ProjectFileName)) return;

            // The master page path is resolved against the project file's directory, not against
            // the markup file.
            if (!File.Exists(Path.Combine(Path.GetDirectoryName(context.ProjectFileName), masterPageNode.Text)))
                 masterPageNode.AddError("The file specified does not exist.");
        }
    }
}
