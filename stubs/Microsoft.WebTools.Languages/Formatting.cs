// Stand-in for Visual Studio's HTML editor: its Format Document command handler, in the plainest working way. Each line
// is indented by the depth of the element it lies in (4 spaces a level); lines that continue a start tag, an artifact or
// the text of a script/style/pre/textarea element keep their text. Artifact bodies are what the content type's artifact
// formatter returns for them (the text is kept when no formatter provides one). All changes are one edit.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Document;
using Microsoft.WebTools.Languages.Html.Editor.Formatting.Providers;
using Microsoft.WebTools.Languages.Html.Format.Def;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Shared.Editor.Text;

namespace Microsoft.WebTools.Languages.Html.Editor.Formatting
{
    [Export(typeof(ICommandHandler))]
    [Name("HtmlFormatDocumentCommandHandler")]
    [ContentType("HTMLXProjection")]
    public class HtmlFormatDocumentCommandHandler : ICommandHandler<FormatDocumentCommandArgs>
    {
        private static readonly string[] RawTextElements = { "script", "style", "pre", "textarea" };
        private readonly IEnumerable<Lazy<IHtmlArtifactFormatterProvider, IDictionary<string, object>>> artifactFormatterProviders;

        [ImportingConstructor]
        public HtmlFormatDocumentCommandHandler([ImportMany] IEnumerable<Lazy<IHtmlArtifactFormatterProvider, IDictionary<string, object>>> artifactFormatterProviders)
        {
            this.artifactFormatterProviders = artifactFormatterProviders;
        }

        public string DisplayName => "HTML Format Document";

        public CommandState GetCommandState(FormatDocumentCommandArgs args)
            => HtmlEditorDocument.TryFromTextView(args.TextView) != null ? CommandState.Available : CommandState.Unspecified;

        public bool ExecuteCommand(FormatDocumentCommandArgs args, CommandExecutionContext executionContext)
        {
            var document = HtmlEditorDocument.TryFromTextView(args.TextView);
            if (document == null) return false;
            var tree = document.HtmlEditorTree;
            if (tree.IsDirty || tree.TextSnapshot != document.TextBuffer.CurrentSnapshot)
                tree.RequestFullParse();
            var snapshot = tree.TextSnapshot;
            var artifacts = tree.ArtifactCollection;
            var options = new HtmlFormattingOptions();
            var formatter = artifactFormatterProviders
                .Where(p => ContentTypes(p.Metadata).Any(document.TextBuffer.ContentType.IsOfType))
                .Select(p => p.Value.GetArtifactFormatter(args.TextView))
                .FirstOrDefault(f => f != null && f.ProvidesArtifactFormat);

            formatter?.OnBeginFormatting(new SnapshotTextProvider(snapshot), artifacts);
            try
            {
                var edit = document.TextBuffer.CreateEdit();
                foreach (var artifact in formatter == null ? Enumerable.Empty<Artifacts.IArtifact>() : artifacts)
                {
                    var leadingIndent = IndentOf(snapshot.GetLineFromPosition(artifact.Start).GetText());
                    var body = formatter.FormatArtifactBody(artifact, artifact.InnerRange, options, true, leadingIndent, out _);
                    var span = new Span(artifact.InnerRange.Start, artifact.InnerRange.Length);
                    if (body != null && body != snapshot.GetText(span))
                        edit.Replace(span, body);
                }
                // Only each line's leading whitespace is rewritten here, and no line is split,
                // joined or wrapped. Visual Studio's HTML formatter also moves tags onto their own
                // lines and wraps long tags, as its tag options say.
                foreach (var line in snapshot.Lines)
                {
                    var text = line.GetText();
                    var first = IndentOf(text);
                    var position = line.Start.Position + first;
                    if (first == text.Length || artifacts.Any(a => a.Start < position && position < a.End))
                        continue;
                    var element = tree.RootNode.ElementFromPosition(position);
                    var opensOrCloses = !(element is RootNode) && (position == element.Start || position == element.EndTag?.Start);
                    if (InRawText(opensOrCloses ? element.Parent : element) || (!opensOrCloses && element.StartTag != null && position < element.StartTag.End))
                        continue;
                    var indent = new string(' ', options.IndentSize * (Depth(element) - (opensOrCloses ? 1 : 0)));
                    if (text.Substring(0, first) != indent)
                        edit.Replace(new Span(line.Start.Position, first), indent);
                }
                edit.Apply();
            }
            finally
            {
                formatter?.OnEndFormatting();
            }
            return true;
        }

        private static int IndentOf(string line) => line.Length - line.TrimStart(' ', '\t').Length;

        /// <summary>The number of elements the element lies in, itself included (the root is not counted).</summary>
        private static int Depth(ElementNode element)
        {
            var depth = 0;
            for (var e = element; e != null && !(e is RootNode); e = e.Parent) depth++;
            return depth;
        }

        private static bool InRawText(ElementNode element)
        {
            for (var e = element; e != null && !(e is RootNode); e = e.Parent)
            {
                if (RawTextElements.Contains(e.Name, StringComparer.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        private static IEnumerable<string> ContentTypes(IDictionary<string, object> metadata)
            => metadata.TryGetValue("ContentTypes", out var value) ? value as IEnumerable<string> ?? new[] { value?.ToString() } : new string[0];
    }

    /// <summary>The HTML editor's default formatting options: four spaces a level.</summary>
    public class HtmlFormattingOptions : IHtmlFormattingOptions
    {
        /// <summary>
        /// These values are fixed here and take no settings. In Visual Studio, the HTML tab and
        /// indent settings come from the user's Text Editor options.
        /// </summary>
        public int IndentSize => 4;
        public int TabSize => 4;
        public bool IndentWithTabs => false;
    }
}
