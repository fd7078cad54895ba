// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;

namespace DotVVM.Framework.Compilation.Parser.Dothtml.Parser
{
    /// <summary>Visitor over the dothtml tree: a node (and its subtree) is visited when <see cref="Condition"/> holds.</summary>
    public interface IDothtmlSyntaxTreeVisitor
    {
        bool Condition(DothtmlNode node);
        void Visit(DothtmlNode node);
    }

    /// <summary>
    /// A node of the dothtml tree. Its range is computed from its tokens on every access, because
    /// the editor's cache shifts the tokens in place and keeps using the tree.
    /// </summary>
    public abstract class DothtmlNode : ITextRange
    {
        private readonly List<string> nodeErrors = new List<string>();

        public List<DothtmlToken> Tokens { get; } = new List<DothtmlToken>();

        public DothtmlNode ParentNode { get; internal set; }

        public int StartPosition => Tokens.Count > 0 ? Tokens[0].StartPosition : 0;
        public int EndPosition => Tokens.Count > 0 ? Tokens[Tokens.Count - 1].EndPosition : StartPosition;
        public int Length => EndPosition - StartPosition;

        public IEnumerable<string> NodeErrors => nodeErrors;
        /// <summary>Nothing here produces warnings; the list is always empty.</summary>
        public IEnumerable<string> NodeWarnings => Enumerable.Empty<string>();
        public bool HasNodeErrors => nodeErrors.Count > 0;

        public void AddError(string error) => nodeErrors.Add(error);

        /// <summary>Direct children in source order.</summary>
        public virtual IEnumerable<DothtmlNode> EnumerateChildNodes() => Enumerable.Empty<DothtmlNode>();

        /// <summary>This node and all its descendants, pre-order (a parent comes before its children).</summary>
        public IEnumerable<DothtmlNode> EnumerateNodes()
        {
            yield return this;
            foreach (var child in EnumerateChildNodes())
            {
                foreach (var node in child.EnumerateNodes())
                    yield return node;
            }
        }

        public void Accept(IDothtmlSyntaxTreeVisitor visitor)
        {
            if (!visitor.Condition(this))
                return;
            visitor.Visit(this);
            foreach (var child in EnumerateChildNodes())
                child.Accept(visitor);
        }

        public override string ToString() => $"{GetType().Name} [{StartPosition}, {EndPosition})";
    }

    public sealed class DothtmlRootNode : DothtmlNode
    {
        public List<DothtmlDirectiveNode> Directives { get; } = new List<DothtmlDirectiveNode>();
        public List<DothtmlNode> Content { get; } = new List<DothtmlNode>();

        public override IEnumerable<DothtmlNode> EnumerateChildNodes() => Directives.Cast<DothtmlNode>().Concat(Content);
    }

    /// <summary>
    /// An element's start tag (or, with <see cref="IsClosingTag"/>, an end tag). The node's own
    /// range is the tag; <see cref="Content"/> and <see cref="CorrespondingEndTag"/> follow it.
    /// </summary>
    public sealed class DothtmlElementNode : DothtmlNode
    {
        public DothtmlNameNode TagPrefixNode { get; internal set; }
        public DothtmlNameNode TagNameNode { get; internal set; }

        /// <summary>The prefix before ':' (e.g. "dot"), null when the tag has none.</summary>
        public string TagPrefix => TagPrefixNode?.NameToken.Text;
        public string TagName => TagNameNode?.NameToken.Text;
        public string FullTagName => TagPrefix == null ? TagName : TagPrefix + ":" + TagName;

        public List<DothtmlAttributeNode> Attributes { get; } = new List<DothtmlAttributeNode>();
        public List<DothtmlNode> Content { get; } = new List<DothtmlNode>();

        public bool IsClosingTag { get; internal set; }
        public bool IsSelfClosingTag { get; internal set; }

        /// <summary>The matching end tag, null when it is missing (or not needed).</summary>
        public DothtmlElementNode CorrespondingEndTag { get; internal set; }

        public override IEnumerable<DothtmlNode> EnumerateChildNodes()
        {
            if (TagPrefixNode != null) yield return TagPrefixNode;
            if (TagNameNode != null) yield return TagNameNode;
            foreach (var attribute in Attributes) yield return attribute;
            foreach (var node in Content) yield return node;
            if (CorrespondingEndTag != null) yield return CorrespondingEndTag;
        }
    }

    public sealed class DothtmlAttributeNode : DothtmlNode
    {
        public DothtmlNameNode AttributePrefixNode { get; internal set; }
        public DothtmlNameNode AttributeNameNode { get; internal set; }

        /// <summary>Null when the attribute has no value (<c>&lt;input disabled&gt;</c>).</summary>
        public DothtmlValueNode ValueNode { get; internal set; }

        public string AttributePrefix => AttributePrefixNode?.NameToken.Text;
        public string AttributeName => AttributeNameNode?.NameToken.Text;

        public override IEnumerable<DothtmlNode> EnumerateChildNodes()
        {
            if (AttributePrefixNode != null) yield return AttributePrefixNode;
            if (AttributeNameNode != null) yield return AttributeNameNode;
            if (ValueNode != null) yield return ValueNode;
        }
    }

    /// <summary>A name (tag, attribute, directive or binding name) and the whitespace after it.</summary>
    public sealed class DothtmlNameNode : DothtmlNode
    {
        public DothtmlToken NameToken { get; internal set; }

        public IEnumerable<DothtmlToken> WhitespacesAfter => Tokens.SkipWhile(t => t != NameToken).Skip(1).Where(t => t.Type == DothtmlTokenType.WhiteSpace);
    }

    /// <summary>A value (inside the quotes of an attribute, a binding value, a directive value).</summary>
    public abstract class DothtmlValueNode : DothtmlNode
    {
        public IEnumerable<DothtmlToken> WhitespacesBefore => Tokens.TakeWhile(t => t.Type == DothtmlTokenType.WhiteSpace);
        public IEnumerable<DothtmlToken> WhitespacesAfter
            => Enumerable.Reverse(Tokens).TakeWhile(t => t.Type == DothtmlTokenType.WhiteSpace).Reverse();
    }

    public sealed class DothtmlValueTextNode : DothtmlValueNode
    {
        public DothtmlToken ValueToken { get; internal set; }
        public string Text => ValueToken.Text;
    }

    /// <summary>An attribute value that is a binding.</summary>
    public sealed class DothtmlValueBindingNode : DothtmlValueNode
    {
        public DothtmlBindingNode BindingNode { get; internal set; }

        public override IEnumerable<DothtmlNode> EnumerateChildNodes()
        {
            if (BindingNode != null) yield return BindingNode;
        }
    }

    /// <summary>Text content (also CDATA and doctype).</summary>
    public sealed class DothtmlLiteralNode : DothtmlNode
    {
        public string Value => string.Concat(Tokens.Select(t => t.Text));
    }

    /// <summary>An HTML comment (&lt;!-- --&gt;) or a server comment (&lt;%-- --%&gt;).</summary>
    public sealed class DotHtmlCommentNode : DothtmlNode
    {
        public bool IsServerSide { get; internal set; }
        public DothtmlToken StartToken { get; internal set; }
        public DothtmlToken EndToken { get; internal set; }
    }

    /// <summary>
    /// A binding <c>{name: value}</c> (or <c>{{name: value}}</c> in text). The separator token
    /// is zero-length when ':' is missing; the value token holds the trimmed expression.
    /// </summary>
    public sealed class DothtmlBindingNode : DothtmlNode
    {
        public DothtmlToken StartToken { get; internal set; }
        public DothtmlToken EndToken { get; internal set; }
        public DothtmlToken SeparatorToken { get; internal set; }
        public DothtmlNameNode NameNode { get; internal set; }
        public DothtmlValueTextNode ValueNode { get; internal set; }

        public string Name => NameNode.NameToken.Text;
        public string Value => ValueNode.ValueToken.Text;

        public override IEnumerable<DothtmlNode> EnumerateChildNodes()
        {
            yield return NameNode;
            yield return ValueNode;
        }
    }

    /// <summary>A directive <c>@name value</c> at the top of the file.</summary>
    public sealed class DothtmlDirectiveNode : DothtmlNode
    {
        public DothtmlToken DirectiveStartToken { get; internal set; }
        public DothtmlNameNode NameNode { get; internal set; }
        public DothtmlValueTextNode ValueNode { get; internal set; }

        public string Name => NameNode.NameToken.Text;
        public string Value => ValueNode.ValueToken.Text;

        public override IEnumerable<DothtmlNode> EnumerateChildNodes()
        {
            yield return NameNode;
            yield return ValueNode;
        }
    }
}
