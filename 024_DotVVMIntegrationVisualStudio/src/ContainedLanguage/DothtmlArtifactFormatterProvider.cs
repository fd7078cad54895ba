/*
 * Registers, for the "dothtml" content type, an HTML artifact formatter that leaves every artifact
 * body exactly as it is in the buffer. The provider makes a new formatter for each text view. The
 * formatter reads artifact text from that view's current snapshot and wraps each artifact in a
 * format group of its own, so embedded code is returned unchanged.
 */
using DotVVM.Integration.VisualStudio.ContentTypes;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Core.Format.Def;
using Microsoft.Html.Editor.Formatting.Providers;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Core.Text;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ContainedLanguage
{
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
        /// This overload drops leadingIndent and forwards to the shorter overload, so the indent
        /// has no effect on the result.
        /// </summary>
        public string FormatArtifactBody(IArtifact artifact, ITextRange range, IHtmlFormattingOptions options,
            bool allowLineBreaks, int leadingIndent, out int? newIndentSize)
        {
            return FormatArtifactBody(artifact, range, options, allowLineBreaks, out newIndentSize);
        }

        public bool ProvidesArtifactFormat => true;

        /// <summary>
        /// Returns the artifact's inner text, the part between its separators, read from the view's
        /// current snapshot rather than from the range argument. newIndentSize is always set to
        /// null.
        /// </summary>
        public string FormatArtifactBody(IArtifact artifact, ITextRange range, IHtmlFormattingOptions options,
            bool allowLineBreaks, out int? newIndentSize)
        {
            newIndentSize = null;
            return this.textView.TextBuffer.CurrentSnapshot.GetText(artifact.InnerRange.Start, artifact.InnerRange.Length);
        }

        /// <summary>
        /// Both group methods return a new group holding only the given artifact, so no two
        /// artifacts are ever formatted together.
        /// </summary>
        public IArtifactFormatGroup GetArtifactFormatGroup(IArtifact artifact)
        {
            return new DotvvmArtifactFormatGroup(artifact);
        }

        public IArtifactFormatGroup GetEnclosingArtifactGroup(IArtifact artifact)
        {
            return new DotvvmArtifactFormatGroup(artifact);
        }

        public void OnBeginFormatting(ITextProvider textProvider, ArtifactCollection artifacts)
        {
        }

        public void OnEndFormatting()
        {
        }
    }
}
