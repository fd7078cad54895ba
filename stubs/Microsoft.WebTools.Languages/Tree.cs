// Stand-in for Visual Studio's HTML editor: the HTML tree (elements with attributes and ranges), built from a text in the
// plainest way: tags, attributes and end tags are read left to right, artifacts ({...}, @..., <%-- --%>) are skipped,
// void and self-closing elements close at once, unclosed elements end at their parent's end; the content of script and
// style elements (and of the elements the content type's tag-names services name) is text, not markup.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Tree.Utility;
using Microsoft.WebTools.Languages.Shared.Text;

namespace Microsoft.WebTools.Languages.Html.Tree.Utility
{
    public enum HtmlPositionType
    {
        Undefined,
        ElementName,
        Attribute,
        AttributeValue,
        OpenTagContent,
        InContent,
        EndTagName
    }

    /// <summary>Named values attached to a tree node; keys are compared by equality.</summary>
    public class PropertyDictionary
    {
        private readonly HybridDictionary _properties = new HybridDictionary();

        public bool TryGetProperty(object key, out object property) => TryGetProperty<object>(key, out property);

        public bool TryGetProperty<T>(object key, out T property)
        {
            lock (_properties)
            {
                if (_properties.Contains(key) && _properties[key] is T value)
                {
                    property = value;
                    return true;
                }
            }
            property = default(T);
            return false;
        }

        public void AddProperty(object key, object property)
        {
            lock (_properties) _properties.Add(key, property);
        }
    }
}

namespace Microsoft.WebTools.Languages.Html.Tree.Nodes
{
    public abstract class TreeNode : TextRange
    {
        protected TreeNode(int start, int length) : base(start, length) { }
        internal void SetBounds(int start, int end) { Start = start; Length = end - start; }
        public PropertyDictionary Properties { get; } = new PropertyDictionary();
    }

    /// <summary>The range of a start or end tag, with the range of its name.</summary>
    public class TagNode : TreeNode
    {
        internal TagNode(int start, int end, ITextRange nameRange) : base(start, end - start) { NameRange = nameRange; }
        public ITextRange NameRange { get; }
        public bool IsClosed { get; internal set; }
        public bool IsSelfClosing { get; internal set; }
        /// <summary>The tag without its angle brackets (and without the slash of a self-closing tag).</summary>
        public ITextRange InnerRange => TextRange.FromBounds(Math.Min(Start + 1, End), Math.Max(Math.Min(Start + 1, End), End - (IsClosed ? (IsSelfClosing ? 2 : 1) : 0)));
    }

    public class AttributeNode : TreeNode
    {
        internal AttributeNode(ElementNode parent, string qualifiedName, ITextRange nameRange, string value, ITextRange valueRange, char quote)
            : base(nameRange.Start, (valueRange != null ? valueRange.End + (quote != '\0' ? 1 : 0) : nameRange.End) - nameRange.Start)
        {
            Parent = parent;
            QualifiedName = qualifiedName;
            NameRange = nameRange;
            Value = value;
            ValueRangeUnquoted = valueRange;
            QuoteCharacter = quote;
            var colon = qualifiedName.IndexOf(':');
            Prefix = colon > 0 ? qualifiedName.Substring(0, colon) : "";
            Name = colon > 0 ? qualifiedName.Substring(colon + 1) : qualifiedName;
        }

        public ElementNode Parent { get; }
        public string Name { get; }
        public string Prefix { get; }
        public string QualifiedName { get; }
        public ITextRange NameRange { get; }
        /// <summary>The value without quotes, or null when the attribute has none.</summary>
        public string Value { get; }
        /// <summary>The range of the value without quotes, or null.</summary>
        public ITextRange ValueRangeUnquoted { get; }
        /// <summary>The range of the value with its quotes, or null.</summary>
        public ITextRange ValueRange => ValueRangeUnquoted == null ? null
            : QuoteCharacter == '\0' ? ValueRangeUnquoted : TextRange.FromBounds(ValueRangeUnquoted.Start - 1, ValueRangeUnquoted.End + 1);
        public char QuoteCharacter { get; }
        public bool HasValue() => Value != null;
        public override string ToString() => Value == null ? QualifiedName : $"{QualifiedName}=\"{Value}\"";
    }

    public class ElementNode : TreeNode
    {
        private readonly List<ElementNode> children = new List<ElementNode>();
        private readonly List<AttributeNode> attributes = new List<AttributeNode>();

        internal ElementNode(ElementNode parent, string qualifiedName, int start) : base(start, 0)
        {
            Parent = parent;
            QualifiedName = qualifiedName ?? "";
            var colon = QualifiedName.IndexOf(':');
            Prefix = colon > 0 ? QualifiedName.Substring(0, colon) : "";
            Name = colon > 0 ? QualifiedName.Substring(colon + 1) : QualifiedName;
        }

        public ElementNode Parent { get; }
        public virtual RootNode Root => Parent?.Root;
        public virtual ITextProvider TextProvider => Root?.TextProvider;
        public string Name { get; }
        public string Prefix { get; }
        public string QualifiedName { get; }
        public TagNode StartTag { get; internal set; }
        public TagNode EndTag { get; internal set; }
        /// <summary>True for an element written as &lt;x/&gt;.</summary>
        public bool IsSelfClosing() => StartTag?.IsSelfClosing == true;
        public IReadOnlyList<ElementNode> Children => children;
        public IReadOnlyList<AttributeNode> Attributes => attributes;
        public ITextRange OuterRange => new TextRange(Start, Length);
        public ITextRange InnerRange => StartTag == null ? new TextRange(Start, Length)
            : TextRange.FromBounds(StartTag.End, EndTag?.Start ?? Math.Max(StartTag.End, IsSelfClosing() ? StartTag.End : End));

        internal void AddChild(ElementNode child) => children.Add(child);
        internal void AddAttribute(AttributeNode attribute) => attributes.Add(attribute);

        /// <summary>The text of a range of this element's document.</summary>
        public string GetText(ITextRange range) => TextProvider.GetText(range.Start, range.Length);

        /// <summary>The attribute of that (qualified) name, compared without case, or null.</summary>
        public AttributeNode GetAttribute(string name) => GetAttribute(name, true);
        public AttributeNode GetAttribute(string name, bool ignoreCase)
            => attributes.FirstOrDefault(a => string.Equals(a.QualifiedName, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));

        /// <summary>The schema's element info that was attached to this element, or null.</summary>
        public Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces.IHtmlElementInfo GetElementInfo()
            => Properties.TryGetProperty(typeof(Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces.IHtmlElementInfo), out Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces.IHtmlElementInfo info) ? info : null;

        /// <summary>The deepest element whose range holds the position.</summary>
        public ElementNode ElementFromPosition(int position)
        {
            foreach (var c in children)
            {
                if (c.Start <= position && (position < c.End || (position == c.End && c.EndTag == null && !c.IsSelfClosing())))
                    return c.ElementFromPosition(position);
            }
            return this;
        }

        public override string ToString() => $"<{QualifiedName}> {base.ToString()}";
    }

    public class RootNode : ElementNode
    {
        internal RootNode(HtmlTree tree) : base(null, "", 0) { Tree = tree; }
        public HtmlTree Tree { get; }
        public override RootNode Root => this;
        public override ITextProvider TextProvider => Tree.TextProvider;

        /// <summary>Where the position lies: in a start tag's name, an attribute name or value, elsewhere in a start tag, or in content.</summary>
        public HtmlPositionType GetPositionElement(int position, out ElementNode element, out AttributeNode attribute)
        {
            element = ElementFromPosition(position);
            attribute = null;
            var tag = element.StartTag;
            if (tag == null || position < tag.Start || position > tag.End || (position == tag.End && tag.IsClosed))
            {
                if (element.EndTag != null && position > element.EndTag.Start && position <= element.EndTag.End)
                    return HtmlPositionType.EndTagName;
                return HtmlPositionType.InContent;
            }
            if (position <= tag.NameRange.End)
                return HtmlPositionType.ElementName;
            foreach (var a in element.Attributes)
            {
                if (position >= a.NameRange.Start && position <= a.NameRange.End)
                {
                    attribute = a;
                    return HtmlPositionType.Attribute;
                }
                if (a.ValueRangeUnquoted != null && position >= a.ValueRangeUnquoted.Start && position <= a.ValueRangeUnquoted.End)
                {
                    attribute = a;
                    return HtmlPositionType.AttributeValue;
                }
            }
            return HtmlPositionType.OpenTagContent;
        }
    }
}

namespace Microsoft.WebTools.Languages.Html.Tree
{
    using Microsoft.WebTools.Languages.Html.Tree.Nodes;

    /// <summary>The elements and artifacts of one text.</summary>
    public class HtmlTree
    {
        private static readonly HashSet<string> VoidElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
        };
        internal readonly HashSet<string> RawTextElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "script", "style" };

        public HtmlTree(ITextProvider text, ArtifactCollection artifacts) : this(text, artifacts, null) { }

        /// <summary>A tree whose elements of the given names (besides script and style) hold script or style text, not markup.</summary>
        public HtmlTree(ITextProvider text, ArtifactCollection artifacts, IEnumerable<string> scriptOrStyleTagNames)
        {
            RawTextElements.UnionWith(scriptOrStyleTagNames ?? Enumerable.Empty<string>());
            TextProvider = text;
            ArtifactCollection = artifacts;
            RootNode = new RootNode(this);
            // The text is read into elements here, inside the constructor. The library's HtmlTree
            // is instead built by calling its public Build method after construction; in this stub
            // that method is private and cannot be called again.
            Build();
        }

        public ITextProvider TextProvider { get; }
        public ArtifactCollection ArtifactCollection { get; }
        public RootNode RootNode { get; }

        public IEnumerable<ElementNode> AllElements()
        {
            var stack = new Stack<ElementNode>(RootNode.Children.Reverse());
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                yield return e;
                foreach (var c in e.Children.Reverse()) stack.Push(c);
            }
        }

        private string text;
        private char At(int i) => i < text.Length ? text[i] : '\0';

        private int SkipArtifact(int pos) => Microsoft.WebTools.Languages.Shared.Parser.ParserHelpers.SkipArtifact(ArtifactCollection, pos);
        private static bool IsNameChar(char c) => Microsoft.WebTools.Languages.Shared.Parser.ParserHelpers.IsNameChar(c);

        private readonly List<Microsoft.WebTools.Languages.Html.Tokens.HtmlToken> tokens = new List<Microsoft.WebTools.Languages.Html.Tokens.HtmlToken>();
        /// <summary>The tag tokens read from the text, in order.</summary>
        public IReadOnlyList<Microsoft.WebTools.Languages.Html.Tokens.HtmlToken> Tokens => tokens;
        private void AddToken(Microsoft.WebTools.Languages.Html.Tokens.HtmlTokenType type, int start, int end)
        {
            if (end > start) tokens.Add(new Microsoft.WebTools.Languages.Html.Tokens.HtmlToken(type, start, end - start));
        }

        private void Build()
        {
            text = TextProvider.GetText(0, TextProvider.Length);
            var stack = new Stack<ElementNode>();
            stack.Push(RootNode);
            int pos = 0;
            while (pos < text.Length)
            {
                int skipped = SkipArtifact(pos);
                if (skipped != pos) { pos = skipped; continue; }
                if (text[pos] != '<') { pos++; continue; }
                if (string.CompareOrdinal(text, pos, "<!--", 0, 4) == 0)
                {
                    int end = text.IndexOf("-->", pos + 4, StringComparison.Ordinal);
                    AddToken(Microsoft.WebTools.Languages.Html.Tokens.HtmlTokenType.Comment, pos, end < 0 ? text.Length : end + 3);
                    pos = end < 0 ? text.Length : end + 3;
                }
                else if (At(pos + 1) == '!' || At(pos + 1) == '?')
                {
                    int end = text.IndexOf('>', pos);
                    pos = end < 0 ? text.Length : end + 1;
                }
                else if (At(pos + 1) == '/' && IsNameChar(At(pos + 2)))
                {
                    pos = ReadEndTag(pos, stack);
                }
                else if (IsNameChar(At(pos + 1)))
                {
                    pos = ReadStartTag(pos, stack);
                }
                else pos++;
            }
            while (stack.Count > 1)
            {
                var e = stack.Pop();
                e.SetBounds(e.Start, text.Length);
            }
            RootNode.SetBounds(0, text.Length);
        }

        private int ReadEndTag(int pos, Stack<ElementNode> stack)
        {
            int nameStart = pos + 2, i = nameStart;
            while (IsNameChar(At(i))) i++;
            var name = text.Substring(nameStart, i - nameStart);
            int close = text.IndexOf('>', i);
            int end = close < 0 ? text.Length : close + 1;
            var open = stack.FirstOrDefault(e => e != RootNode && string.Equals(e.QualifiedName, name, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                while (stack.Peek() != open)
                {
                    var unclosed = stack.Pop();
                    unclosed.SetBounds(unclosed.Start, pos);
                }
                stack.Pop();
                open.EndTag = new TagNode(pos, end, TextRange.FromBounds(nameStart, i)) { IsClosed = close >= 0 };
                open.SetBounds(open.Start, end);
            }
            return end;
        }

        private int ReadStartTag(int pos, Stack<ElementNode> stack)
        {
            int nameStart = pos + 1, i = nameStart;
            while (IsNameChar(At(i))) i++;
            var parent = stack.Peek();
            AddToken(Microsoft.WebTools.Languages.Html.Tokens.HtmlTokenType.OpenAngleBracket, pos, pos + 1);
            AddToken(Microsoft.WebTools.Languages.Html.Tokens.HtmlTokenType.ElementName, nameStart, i);
            var element = new ElementNode(parent, text.Substring(nameStart, i - nameStart), pos);
            parent.AddChild(element);
            bool closed = false, selfClosing = false;
            while (i < text.Length)
            {
                int skipped = SkipArtifact(i);
                if (skipped != i) { i = skipped; continue; }
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '>') { closed = true; AddToken(Microsoft.WebTools.Languages.Html.Tokens.HtmlTokenType.CloseAngleBracket, i, i + 1); i++; break; }
                if (c == '/' && At(i + 1) == '>') { closed = selfClosing = true; AddToken(Microsoft.WebTools.Languages.Html.Tokens.HtmlTokenType.CloseAngleBracket, i, i + 2); i += 2; break; }
                if (c == '<') break;
                if (!IsNameChar(c)) { i++; continue; }
                int an = i;
                while (IsNameChar(At(i)) && SkipArtifact(i) == i) i++;
                if (i == an) { i = SkipArtifact(i); continue; }
                var nameRange = TextRange.FromBounds(an, i);
                AddToken(Microsoft.WebTools.Languages.Html.Tokens.HtmlTokenType.AttributeName, an, i);
                int j = i;
                while (char.IsWhiteSpace(At(j))) j++;
                string value = null; ITextRange valueRange = null; char quote = '\0';
                if (At(j) == '=')
                {
                    j++;
                    while (char.IsWhiteSpace(At(j))) j++;
                    if (At(j) == '"' || At(j) == '\'')
                    {
                        quote = At(j);
                        int vs = ++j;
                        while (j < text.Length && text[j] != quote)
                        {
                            int s = SkipArtifact(j);
                            j = s != j ? s : j + 1;
                        }
                        valueRange = TextRange.FromBounds(vs, Math.Min(j, text.Length));
                        if (j < text.Length) j++;
                    }
                    else
                    {
                        int vs = j;
                        while (j < text.Length && !char.IsWhiteSpace(text[j]) && text[j] != '>' && !(text[j] == '/' && At(j + 1) == '>'))
                        {
                            int s = SkipArtifact(j);
                            j = s != j ? s : j + 1;
                        }
                        valueRange = TextRange.FromBounds(vs, Math.Min(j, text.Length));
                    }
                    value = text.Substring(valueRange.Start, valueRange.Length);
                    AddToken(Microsoft.WebTools.Languages.Html.Tokens.HtmlTokenType.AttributeValue, valueRange.Start, valueRange.End);
                    i = j;
                }
                element.AddAttribute(new AttributeNode(element, text.Substring(an, nameRange.Length), nameRange, value, valueRange, quote));
            }
            element.StartTag = new TagNode(pos, i, TextRange.FromBounds(nameStart, nameStart + element.QualifiedName.Length)) { IsClosed = closed, IsSelfClosing = selfClosing };
            element.SetBounds(pos, i);
            if (selfClosing || VoidElements.Contains(element.QualifiedName))
                return i;
            if (RawTextElements.Contains(element.QualifiedName))
            {
                int endTag = text.IndexOf("</" + element.QualifiedName, i, StringComparison.OrdinalIgnoreCase);
                if (endTag < 0) { element.SetBounds(pos, text.Length); return text.Length; }
                stack.Push(element);
                return ReadEndTag(endTag, stack);
            }
            stack.Push(element);
            return i;
        }
    }
}
