// Stand-in for Visual Studio's HTML editor: the tokens the HTML tree is read from (tag brackets, names, attribute names
// and values), the reading helpers, and the older editor's service registry and view controller names.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Shared.Text;

namespace Microsoft.WebTools.Languages.Shared.Tokens
{
    /// <summary>A range of text of one token type.</summary>
    public class Token<T> : TextRange
    {
        public Token(T tokenType, int start, int length) : base(start, length) { TokenType = tokenType; }
        public T TokenType { get; }
        public override string ToString() => $"{TokenType} {base.ToString()}";
    }
}

namespace Microsoft.WebTools.Languages.Html.Tokens
{
    public enum HtmlTokenType
    {
        OpenAngleBracket,
        CloseAngleBracket,
        ElementName,
        AttributeName,
        AttributeValue,
        Comment
    }

    public class HtmlToken : Microsoft.WebTools.Languages.Shared.Tokens.Token<HtmlTokenType>
    {
        public HtmlToken(HtmlTokenType tokenType, int start, int length) : base(tokenType, start, length) { }
    }
}

namespace Microsoft.WebTools.Languages.Shared.Parser
{
    /// <summary>Character tests and artifact skipping while reading HTML.</summary>
    public static class ParserHelpers
    {
        public static bool IsNameChar(char c) => !char.IsWhiteSpace(c) && c != '>' && c != '/' && c != '=' && c != '<' && c != '"' && c != '\'' && c != '\0';

        /// <summary>The end of the artifact that holds the position, or the position itself.</summary>
        public static int SkipArtifact(ArtifactCollection artifacts, int position)
        {
            if (artifacts == null) return position;
            foreach (var a in artifacts)
                if (a.Start <= position && position < a.End) return a.End;
            return position;
        }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Text
{
    /// <summary>Turns an editor text change into the tree's change arguments.</summary>
    public static class TextChangeExtensions
    {
        public static TextChangeEventArgs ToTextChangeEventArgs(this ITextChange change, ITextProvider oldText, ITextProvider newText)
            => new TextChangeEventArgs(change.NewPosition, change.OldPosition, change.OldLength, change.NewLength, oldText, newText);
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.SelectionUtilities
{
    using Microsoft.WebTools.Languages.Html.Editor.Tree;
    using Microsoft.WebTools.Languages.Html.Tree.Nodes;

    /// <summary>The element a selection or caret position falls in.</summary>
    public static class SelectionHelper
    {
        public static ElementNode GetElementAtPosition(HtmlEditorTree tree, int position) => tree?.RootNode?.ElementFromPosition(position);
    }
}

namespace Microsoft.Web.Editor.Services
{
    /// <summary>The same per-buffer/per-view service registry under the older editor's name.</summary>
    public static class ServiceManager
    {
        public static T GetService<T>(object owner) where T : class => Microsoft.WebTools.Languages.Shared.Editor.Services.ServiceManager.GetService<T>(owner);
        public static void AddService<T>(T service, object owner) where T : class => Microsoft.WebTools.Languages.Shared.Editor.Services.ServiceManager.AddService(service, owner);
    }
}

namespace Microsoft.Html.Editor.Commands
{
    /// <summary>The HTML editor's command controller of a view; registers itself as the view's service.</summary>
    public class HtmlMainController
    {
        public HtmlMainController(ITextView textView, ITextBuffer textBuffer)
        {
            TextView = textView;
            TextBuffer = textBuffer;
            Microsoft.WebTools.Languages.Shared.Editor.Services.ServiceManager.AddService(this, textView);
        }

        public ITextView TextView { get; }
        public ITextBuffer TextBuffer { get; }
    }
}
