// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;

namespace DotVVM.Framework.Compilation.Parser.Dothtml.Parser
{
    /// <summary>
    /// Builds the dothtml tree from the tokenizer's tokens. Directives come first, then the
    /// content; start tags are matched with end tags by full tag name (case-insensitive).
    /// Unclosed or mismatched tags become node errors, never exceptions.
    /// </summary>
    public class DothtmlParser
    {
        private static readonly HashSet<string> VoidElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
        };

        private List<DothtmlToken> tokens;
        private int index;

        public DothtmlRootNode Root { get; private set; }

        public DothtmlRootNode Parse(List<DothtmlToken> tokens)
        {
            this.tokens = tokens;
            index = 0;
            var root = new DothtmlRootNode();
            root.Tokens.AddRange(tokens);
            Root = root;

            // directives (whitespace around them belongs to the root only)
            while (index < tokens.Count)
            {
                if (Current.Type == DothtmlTokenType.WhiteSpace)
                    index++;
                else if (Current.Type == DothtmlTokenType.DirectiveStart)
                    AddChild(root, root.Directives, ReadDirective());
                else
                    break;
            }

            var openElements = new Stack<DothtmlElementNode>();
            while (index < tokens.Count)
            {
                var parent = openElements.Count > 0 ? (DothtmlNode)openElements.Peek() : root;
                var content = openElements.Count > 0 ? openElements.Peek().Content : root.Content;

                switch (Current.Type)
                {
                    case DothtmlTokenType.OpenTag:
                        var element = ReadElement();
                        if (element.IsClosingTag)
                        {
                            var match = openElements.FirstOrDefault(e => string.Equals(e.FullTagName, element.FullTagName, StringComparison.OrdinalIgnoreCase));
                            if (match == null)
                            {
                                element.AddError($"The closing tag '</{element.FullTagName}>' does not have a matching opening tag.");
                                AddChild(parent, content, element);
                            }
                            else
                            {
                                while (openElements.Peek() != match)
                                    ReportNotClosed(openElements.Pop());
                                openElements.Pop();
                                match.CorrespondingEndTag = element;
                                element.ParentNode = match;
                            }
                        }
                        else
                        {
                            AddChild(parent, content, element);
                            // Only the void HTML elements listed above skip the open-element
                            // stack, so a start tag such as p, li, td or tr that is never closed
                            // is reported as not closed here. The DotVVM parser instead closes
                            // such tags implicitly.
                            if (!element.IsSelfClosingTag && !(element.TagPrefix == null && VoidElements.Contains(element.TagName ?? "")))
                                openElements.Push(element);
                        }
                        break;
                    case DothtmlTokenType.OpenBinding:
                        AddChild(parent, content, ReadBinding());
                        break;
                    case DothtmlTokenType.OpenComment:
                    case DothtmlTokenType.OpenServerComment:
                        AddChild(parent, content, ReadComment());
                        break;
                    case DothtmlTokenType.OpenCData:
                    case DothtmlTokenType.OpenDoctype:
                        var start = index;
                        index += 3; // open, body, close
                        AddChild(parent, content, Fill(new DothtmlLiteralNode(), start));
                        break;
                    case DothtmlTokenType.Text:
                    case DothtmlTokenType.WhiteSpace:
                        var textStart = index;
                        while (index < tokens.Count && (Current.Type == DothtmlTokenType.Text || Current.Type == DothtmlTokenType.WhiteSpace))
                            index++;
                        AddChild(parent, content, Fill(new DothtmlLiteralNode(), textStart));
                        break;
                    default:
                        var unexpected = Fill(new DothtmlLiteralNode(), index++);
                        unexpected.AddError($"Unexpected '{unexpected.Tokens[0].Text}'.");
                        AddChild(parent, content, unexpected);
                        break;
                }
            }

            while (openElements.Count > 0)
                ReportNotClosed(openElements.Pop());

            return root;
        }

        private DothtmlToken Current => tokens[index];

        private bool Is(DothtmlTokenType type) => index < tokens.Count && tokens[index].Type == type;

        private static void ReportNotClosed(DothtmlElementNode element)
            => element.AddError($"The element '<{element.FullTagName}>' is not closed.");

        private static void AddChild<T>(DothtmlNode parent, List<T> list, T child) where T : DothtmlNode
        {
            child.ParentNode = parent;
            list.Add(child);
        }

        /// <summary>Gives the node the tokens from <paramref name="start"/> up to the current index.</summary>
        private T Fill<T>(T node, int start) where T : DothtmlNode
        {
            node.Tokens.AddRange(tokens.GetRange(start, Math.Min(index, tokens.Count) - start));
            return node;
        }

        private DothtmlNameNode ReadName(bool withWhiteSpaceAfter, bool allowLineBreak = false)
        {
            var start = index;
            var name = new DothtmlNameNode { NameToken = tokens[index++] };
            if (withWhiteSpaceAfter && Is(DothtmlTokenType.WhiteSpace) && (allowLineBreak || !Current.Text.Contains("\n")))
                index++;
            return Fill(name, start);
        }

        private DothtmlDirectiveNode ReadDirective()
        {
            var start = index;
            var directive = new DothtmlDirectiveNode { DirectiveStartToken = tokens[index++] };
            directive.NameNode = ReadName(true);
            directive.NameNode.ParentNode = directive;

            var valueStart = index;
            var value = new DothtmlValueTextNode { ValueToken = tokens[index++], ParentNode = directive };
            if (Is(DothtmlTokenType.WhiteSpace) && !Current.Text.Contains("\n"))
                index++;
            directive.ValueNode = Fill(value, valueStart);
            return Fill(directive, start);
        }

        private DothtmlElementNode ReadElement()
        {
            var start = index;
            var element = new DothtmlElementNode();
            index++; // <
            if (Is(DothtmlTokenType.Slash))
            {
                element.IsClosingTag = true;
                index++;
            }

            var first = ReadName(false);
            first.ParentNode = element;
            if (Is(DothtmlTokenType.Colon))
            {
                index++;
                element.TagPrefixNode = first;
                element.TagNameNode = ReadName(false);
                element.TagNameNode.ParentNode = element;
            }
            else
            {
                element.TagNameNode = first;
            }

            while (index < tokens.Count)
            {
                var token = Current;
                if (token.Type == DothtmlTokenType.CloseTag)
                {
                    index++;
                    break;
                }
                if (token.Type == DothtmlTokenType.Slash)
                    element.IsSelfClosingTag = true;
                if (token.Type == DothtmlTokenType.Text && !token.HasError && !element.IsClosingTag)
                {
                    AddChild(element, element.Attributes, ReadAttribute());
                    continue;
                }
                index++; // whitespace, '/', characters that do not belong to the tag
            }
            return Fill(element, start);
        }

        private DothtmlAttributeNode ReadAttribute()
        {
            var start = index;
            var attribute = new DothtmlAttributeNode();
            var first = ReadName(false);
            first.ParentNode = attribute;
            if (Is(DothtmlTokenType.Colon))
            {
                index++;
                attribute.AttributePrefixNode = first;
                attribute.AttributeNameNode = ReadName(false);
                attribute.AttributeNameNode.ParentNode = attribute;
            }
            else
            {
                attribute.AttributeNameNode = first;
            }

            var afterName = index;
            if (Is(DothtmlTokenType.WhiteSpace)) index++;
            if (!Is(DothtmlTokenType.Equals))
            {
                index = afterName;
                return Fill(attribute, start);
            }
            index++;
            if (Is(DothtmlTokenType.WhiteSpace)) index++;

            if (Is(DothtmlTokenType.DoubleQuote) || Is(DothtmlTokenType.SingleQuote))
            {
                var quoteType = Current.Type;
                index++;
                var valueStart = index;
                while (index < tokens.Count && Current.Type != quoteType) index++;
                var valueEnd = index;
                attribute.ValueNode = CreateValueNode(valueStart, valueEnd);
                if (index < tokens.Count) index++; // closing quote
            }
            else if (index < tokens.Count)
            {
                var valueStart = index;
                if (Is(DothtmlTokenType.OpenBinding))
                    SkipBinding();
                else
                    index++;
                attribute.ValueNode = CreateValueNode(valueStart, index);
            }
            if (attribute.ValueNode != null)
                attribute.ValueNode.ParentNode = attribute;
            return Fill(attribute, start);
        }

        private void SkipBinding()
        {
            while (index < tokens.Count && Current.Type != DothtmlTokenType.CloseBinding) index++;
            if (index < tokens.Count) index++;
        }

        private DothtmlValueNode CreateValueNode(int start, int end)
        {
            var saved = index;
            index = start;
            DothtmlValueNode result;
            var bindingIndex = tokens.FindIndex(start, end - start, t => t.Type == DothtmlTokenType.OpenBinding);
            if (bindingIndex >= 0)
            {
                index = bindingIndex;
                var binding = ReadBinding();
                var valueNode = new DothtmlValueBindingNode { BindingNode = binding };
                binding.ParentNode = valueNode;
                result = valueNode;
            }
            else
            {
                var valueToken = tokens.GetRange(start, end - start).FirstOrDefault(t => t.Type == DothtmlTokenType.Text) ?? tokens[start];
                result = new DothtmlValueTextNode { ValueToken = valueToken };
            }
            index = end;
            Fill(result, start);
            index = saved > end ? saved : end;
            return result;
        }

        private DothtmlBindingNode ReadBinding()
        {
            var start = index;
            var binding = new DothtmlBindingNode { StartToken = tokens[index++] };
            if (Is(DothtmlTokenType.WhiteSpace)) index++;

            binding.NameNode = ReadName(true, allowLineBreak: true);
            binding.NameNode.ParentNode = binding;
            binding.SeparatorToken = tokens[index++];

            var valueStart = index;
            if (Is(DothtmlTokenType.WhiteSpace)) index++;
            var value = new DothtmlValueTextNode { ValueToken = tokens[index++], ParentNode = binding };
            if (Is(DothtmlTokenType.WhiteSpace)) index++;
            binding.ValueNode = Fill(value, valueStart);

            binding.EndToken = tokens[index++];
            return Fill(binding, start);
        }

        private DotHtmlCommentNode ReadComment()
        {
            var start = index;
            var comment = new DotHtmlCommentNode
            {
                IsServerSide = Current.Type == DothtmlTokenType.OpenServerComment,
                StartToken = tokens[index]
            };
            index += 2; // open, body
            comment.EndToken = tokens[index++];
            return Fill(comment, start);
        }
    }
}
