/*
 * Hooks dothtml artifacts into the HTML formatter. The exported provider hands out a formatter
 * bound to the text view, and that formatter returns each artifact's inner text exactly as it
 * stands in the current snapshot, so formatting leaves artifact contents untouched. Each artifact
 * gets its own format group built from that artifact alone.
 */
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor.Formatting.Providers;
using Microsoft.WebTools.Languages.Html.Format.Def;
using Microsoft.WebTools.Languages.Html.Parser.Def;
using Microsoft.WebTools.Languages.Shared.Text;
using Microsoft.WebTools.Languages.Shared.Tokens;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ContainedLanguage
{
    /// <summary>
    /// Registered for the dothtml content type. A new formatter is created for every request and
    /// bound to the given view.
    /// </summary>
    [Export(typeof(IHtmlArtifactFormatterProvider))]
    [ContentType("dothtml")]
    public class DothtmlArtifactFormatterProvider : IHtmlArtifactFormatterProvider
    {
        public IHtmlArtifactFormatter GetArtifactFormatter(ITextView textView)
        {
            return new DothtmlArtifactFormatter(textView);
        }
    }

    public class DothtmlArtifactFormatter : IHtmlArtifactFormatter
    {
        private ITextView textView;

        public DothtmlArtifactFormatter(ITextView textView)
        {
            this.textView = textView;
        }

        
        /// <summary>
        /// This overload ignores leadingIndent and delegates to the overload without it.
        /// </summary>
        public string FormatArtifactBody(IArtifact artifact, ITextRange range, IHtmlFormattingOptions options, bool allowLineBreaks, int leadingIndent, out int? newIndentSize)
        {
            return FormatArtifactBody(artifact, range, options, allowLineBreaks, out newIndentSize);
        }

        public bool ProvidesArtifactFormat { get { return true; } }



        /// <summary>
        /// Reads the artifact's inner range, the text between its separators, from the view's
        /// current snapshot and returns it unchanged. newIndentSize stays null, so no indent change
        /// is requested. For example, an artifact with InnerRange.Start 11 and Length 11 returns
        /// the 11 characters starting at offset 11.
        /// </summary>
        public string FormatArtifactBody(IArtifact artifact, ITextRange range, IHtmlFormattingOptions options, bool allowLineBreaks, out int? newIndentSize)
        {
            newIndentSize = null;
            return textView.TextBuffer.CurrentSnapshot.GetText(artifact.InnerRange.Start, artifact.InnerRange.Length);
        }

        /// <summary>
        /// Both the artifact's own group and its enclosing group are fresh groups of that single
        /// artifact, so for formatting no artifact is nested inside another.
        /// </summary>
        public IArtifactFormatGroup GetArtifactFormatGroup(IArtifact artifact)
        {
            return new DotvvmArtifactFormatGroup(artifact);
        }

        public IArtifactFormatGroup GetEnclosingArtifactGroup(IArtifact artifact)
        {
            return new DotvvmArtifactFormatGroup(artifact);
        }

        /// <summary>
        /// No state is kept between formatting passes, so the begin and end hooks do nothing.
        /// </summary>
        public void OnBeginFormatting(ITextProvider textProvider, ArtifactCollection artifacts)
        {
            
        }

        public void OnEndFormatting()
        {
            
        }
    }


    /// <summary>
    /// Format group for exactly one artifact. It copies the source's treat-as mode, range,
    /// separator lengths, classification and well-formedness through the base constructor, and
    /// takes the content inclusion afterwards.
    /// </summary>
    public class DotvvmArtifactFormatGroup : Artifact, IArtifactFormatGroup
    {
        public int? ClosingIndentSize { get; set; }
        public bool NoLineBreakAfter { get; set; }
        public bool NoWhitespaceAfterLeftSeparator { get; set; }
        /// <summary>
        /// This property is get-only and has no initializer, so it is always false.
        /// </summary>
        public bool MaintainWhitespacePresenceAroundCode { get; }

        /// <summary>
        /// If true, will be treated to increase indent size
        /// </summary>
        public bool OpensScope { get; set; }

        public IList<IArtifact> SourceArtifacts { get; set; }
        /// <summary>
        /// The group is formatted as if it were this tag, which is Div unless it is set otherwise.
        /// </summary>
        public ArtifactTagEquivalent TagEquivalent { get; set; } = ArtifactTagEquivalent.Div;

        public DotvvmArtifactFormatGroup(IArtifact source) :
            base(source.TreatAs, source, source.LeftSeparator.Length, source.RightSeparator.Length,
                source.ClassificationType, source.IsWellFormed)
        {
            ContentInclusion = source.ContentInclusion;
            // The group lists just the source artifact.
            SourceArtifacts = new[] { source };
        }
    }
}
