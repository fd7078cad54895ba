// Stand-in for Visual Studio's HTML editor: formatting contracts, the HTML classifier's artifact view, script/style tag
// names and tag behaviours, which the package implements or reads.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Shared.Text;

namespace Microsoft.WebTools.Languages.Html.Format.Def
{
    public interface IHtmlFormattingOptions
    {
        int IndentSize { get; }
        int TabSize { get; }
        bool IndentWithTabs { get; }
    }

    public enum ArtifactTagEquivalent
    {
        None,
        Div,
        Span
    }

    /// <summary>How the formatter treats a group of artifacts.</summary>
    public interface IArtifactFormatGroup : IArtifact
    {
        int? ClosingIndentSize { get; }
        bool NoLineBreakAfter { get; }
        bool NoWhitespaceAfterLeftSeparator { get; }
        bool MaintainWhitespacePresenceAroundCode { get; }
        bool OpensScope { get; }
        IList<IArtifact> SourceArtifacts { get; }
        ArtifactTagEquivalent TagEquivalent { get; }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Formatting.Providers
{
    using Microsoft.WebTools.Languages.Html.Format.Def;

    public interface IHtmlArtifactFormatter
    {
        bool ProvidesArtifactFormat { get; }
        string FormatArtifactBody(IArtifact artifact, ITextRange range, IHtmlFormattingOptions options, bool allowLineBreaks, int leadingIndent, out int? newIndentSize);
        string FormatArtifactBody(IArtifact artifact, ITextRange range, IHtmlFormattingOptions options, bool allowLineBreaks, out int? newIndentSize);
        IArtifactFormatGroup GetArtifactFormatGroup(IArtifact artifact);
        IArtifactFormatGroup GetEnclosingArtifactGroup(IArtifact artifact);
        void OnBeginFormatting(ITextProvider textProvider, ArtifactCollection artifacts);
        void OnEndFormatting();
    }

    public interface IHtmlArtifactFormatterProvider
    {
        IHtmlArtifactFormatter GetArtifactFormatter(ITextView textView);
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Classification
{
    /// <summary>The HTML classifier of a buffer, which classifies by the buffer's tree and artifacts.</summary>
    public class HtmlClassifier
    {
        private readonly HtmlEditorTree tree;

        public HtmlClassifier(HtmlEditorTree tree)
        {
            this.tree = tree;
            Microsoft.WebTools.Languages.Shared.Editor.Services.ServiceManager.AddService(this, tree.TextBuffer);
        }

        /// <summary>
        /// This stub classifies no text and only hands out the tree's artifacts. Visual Studio's
        /// HtmlClassifier also produces the classification spans that colour the buffer.
        /// </summary>
        public ArtifactCollection ArtifactCollection => tree.ArtifactCollection;
    }
}

namespace Microsoft.WebTools.Languages.Html.Tree.Def
{
    public interface IHtmlScriptOrStyleTagNamesService
    {
        IReadOnlyList<string> GetScriptTagNames();
        IReadOnlyList<string> GetStyleTagNames();
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.DynamicExtensibility
{
    using Microsoft.WebTools.Languages.Html.Tree.Def;

    public interface IHtmlScriptOrStyleTagNamesServiceProvider
    {
        IHtmlScriptOrStyleTagNamesService GetScriptOrStyleTagNamesService(ITextBuffer textBuffer);
    }

    /// <summary>Answers a question about an element's behaviour (what <paramref name="behavior"/> means is the asker's).</summary>
    public interface IHtmlTagBehaviorProvider<T>
    {
        bool TryGetBehavior(ElementNode element, int behavior, out T result);
    }
}
