// Stand-in for Roslyn's quick-info types that Visual Studio ships (Microsoft.CodeAnalysis.QuickInfo and the editor's
// quick-info builder, plus the option and service types their signatures name). The content is the symbol's display
// string and the summary of its documentation comment; the builder turns it into classified text for the editor.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.Editor.Host;
using Microsoft.CodeAnalysis.Editor.Shared.Utilities;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Host;
using Microsoft.CodeAnalysis.QuickInfo;
using Microsoft.CodeAnalysis.Shared.TestHooks;
using Microsoft.CodeAnalysis.Shared.Utilities;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;

namespace Microsoft.CodeAnalysis.QuickInfo
{
    public static class QuickInfoSectionKinds
    {
        public const string Description = nameof(Description);
        public const string DocumentationComments = nameof(DocumentationComments);
    }

    /// <summary>A piece of text with its kind (keyword, class, punctuation...).</summary>
    public struct TaggedText
    {
        /// <summary>
        /// Null tag or text is accepted here, unlike Roslyn's TaggedText, which throws
        /// ArgumentNullException for either.
        /// </summary>
        public TaggedText(string tag, string text) { Tag = tag; Text = text; }
        public string Tag { get; }
        public string Text { get; }
        public override string ToString() => Text;
    }

    public sealed class QuickInfoSection
    {
        private QuickInfoSection(string kind, ImmutableArray<TaggedText> taggedParts) { Kind = kind; TaggedParts = taggedParts; }
        public static QuickInfoSection Create(string kind, ImmutableArray<TaggedText> taggedParts) => new QuickInfoSection(kind, taggedParts);
        public string Kind { get; }
        public ImmutableArray<TaggedText> TaggedParts { get; }
        public string Text => string.Concat(TaggedParts.Select(p => p.Text));
    }

    public sealed class QuickInfoItem
    {
        private QuickInfoItem(TextSpan span, ImmutableArray<string> tags, ImmutableArray<QuickInfoSection> sections)
        {
            Span = span;
            Tags = tags.IsDefault ? ImmutableArray<string>.Empty : tags;
            Sections = sections.IsDefault ? ImmutableArray<QuickInfoSection>.Empty : sections;
        }

        public static QuickInfoItem Create(TextSpan span, ImmutableArray<string> tags = default, ImmutableArray<QuickInfoSection> sections = default)
            => new QuickInfoItem(span, tags, sections);

        public TextSpan Span { get; }
        public ImmutableArray<string> Tags { get; }
        public ImmutableArray<QuickInfoSection> Sections { get; }
    }

    /// <summary>Options of a symbol description (none are read here).</summary>
    public struct SymbolDescriptionOptions { }

    /// <summary>Builds quick info for the symbols bound to a token.</summary>
    public abstract class CommonSemanticQuickInfoProvider
    {
        public sealed class TokenInformation
        {
            public TokenInformation(ImmutableArray<ISymbol> symbols, bool showAwaitReturn, NullableFlowState nullableFlowState)
            {
                Symbols = symbols;
                ShowAwaitReturn = showAwaitReturn;
                NullableFlowState = nullableFlowState;
            }

            public ImmutableArray<ISymbol> Symbols { get; }
            public bool ShowAwaitReturn { get; }
            public NullableFlowState NullableFlowState { get; }
        }

        /// <summary>
        /// Only the first symbol is described, and services, semanticModel, supportedPlatforms,
        /// options, ShowAwaitReturn and NullableFlowState are never read in this stub. Roslyn's
        /// provider uses them for further sections, such as supported platforms and nullability.
        /// </summary>
        protected static Task<QuickInfoItem> CreateContentAsync(SolutionServices services, SemanticModel semanticModel, SyntaxToken token,
            TokenInformation tokenInformation, SupportedPlatformData supportedPlatforms, SymbolDescriptionOptions options, CancellationToken cancellationToken)
        {
            var symbol = tokenInformation.Symbols.FirstOrDefault();
            if (symbol == null)
                return Task.FromResult<QuickInfoItem>(null);
            var sections = new List<QuickInfoSection>
            {
                QuickInfoSection.Create(QuickInfoSectionKinds.Description, symbol.ToDisplayParts(SymbolDisplayFormat.MinimallyQualifiedFormat
                        .WithMemberOptions(SymbolDisplayMemberOptions.IncludeType | SymbolDisplayMemberOptions.IncludeParameters | SymbolDisplayMemberOptions.IncludeContainingType))
                    .Select(ToTaggedText).ToImmutableArray())
            };
            var summary = GetSummary(symbol, cancellationToken);
            if (!string.IsNullOrWhiteSpace(summary))
                sections.Add(QuickInfoSection.Create(QuickInfoSectionKinds.DocumentationComments, ImmutableArray.Create(new TaggedText("Text", summary))));
            // Tags stay empty, so the item names no glyph, unlike Roslyn's provider, which tags
            // the item with the symbol's glyph.
            return Task.FromResult(QuickInfoItem.Create(token.Span, ImmutableArray<string>.Empty, sections.ToImmutableArray()));
        }

        private static string GetSummary(ISymbol symbol, CancellationToken cancellationToken)
        {
            var xml = symbol.GetDocumentationCommentXml(cancellationToken: cancellationToken);
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            try
            {
                var summary = XElement.Parse(xml).Element("summary");
                // XElement.Value flattens child elements to their text, so a self-closing see cref
                // adds nothing here, where Roslyn shows the referenced symbol's name. Whitespace
                // runs then collapse to one space, for example "first\n    line" becomes "first
                // line".
                return summary == null ? null : string.Join(" ", summary.Value.Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        private static TaggedText ToTaggedText(SymbolDisplayPart part) => new TaggedText(part.Kind.ToString(), part.ToString());
    }
}

namespace Microsoft.CodeAnalysis.Shared.Utilities
{
    /// <summary>The platforms (target frameworks) a symbol is or is not available on.</summary>
    public sealed class SupportedPlatformData
    {
        public SupportedPlatformData(IEnumerable<ProjectId> invalidProjects, IEnumerable<ProjectId> candidateProjects)
        {
            InvalidProjects = invalidProjects?.ToList() ?? new List<ProjectId>();
            CandidateProjects = candidateProjects?.ToList() ?? new List<ProjectId>();
        }

        public IReadOnlyList<ProjectId> InvalidProjects { get; }
        public IReadOnlyList<ProjectId> CandidateProjects { get; }
    }
}

namespace Microsoft.CodeAnalysis.Shared.TestHooks
{
    /// <summary>Tracks asynchronous operations of an editor feature.</summary>
    public interface IAsynchronousOperationListener
    {
        IDisposable BeginAsyncOperation(string name);
    }
}

namespace Microsoft.CodeAnalysis.Editor.Shared.Utilities
{
    /// <summary>The editor's main-thread context.</summary>
    public interface IThreadingContext
    {
        bool HasMainThread { get; }
    }
}

namespace Microsoft.CodeAnalysis.Editor.Host
{
    /// <summary>Shows "find usages" results (used by links inside quick info).</summary>
    public interface IStreamingFindUsagesPresenter
    {
        void ClearAll();
    }
}

namespace Microsoft.CodeAnalysis.Classification
{
    /// <summary>Classification options (none are read here).</summary>
    public sealed class ClassificationOptions
    {
        public static ClassificationOptions Default { get; } = new ClassificationOptions();
    }
}

namespace Microsoft.CodeAnalysis.Formatting
{
    /// <summary>Line formatting options (none are read here).</summary>
    public sealed class LineFormattingOptions
    {
        public static LineFormattingOptions Default { get; } = new LineFormattingOptions();
    }
}

namespace Microsoft.CodeAnalysis.Editor.Implementation.IntelliSense.QuickInfo
{
    /// <summary>Turns Roslyn quick info into the editor's quick-info item: one classified line per section.</summary>
    public static class IntellisenseQuickInfoBuilder
    {
        /// <summary>
        /// Every section becomes one plain classified line, and the document, the options, the
        /// threading, executor, listener and presenter arguments are not read. Visual Studio's
        /// builder also adds the symbol's glyph image and navigable links.
        /// </summary>
        public static Task<Microsoft.VisualStudio.Language.Intellisense.QuickInfoItem> BuildItemAsync(
            ITrackingSpan trackingSpan,
            Microsoft.CodeAnalysis.QuickInfo.QuickInfoItem quickInfoItem,
            Document document,
            ClassificationOptions classificationOptions,
            LineFormattingOptions lineFormattingOptions,
            IThreadingContext threadingContext,
            Microsoft.VisualStudio.Utilities.IUIThreadOperationExecutor operationExecutor,
            IAsynchronousOperationListener asyncListener,
            Lazy<IStreamingFindUsagesPresenter> streamingPresenter,
            CancellationToken cancellationToken)
        {
            if (quickInfoItem == null)
                return Task.FromResult<Microsoft.VisualStudio.Language.Intellisense.QuickInfoItem>(null);
            var lines = quickInfoItem.Sections.Select(s => (object)new ClassifiedTextElement(
                s.TaggedParts.Select(p => new ClassifiedTextRun(ClassificationOf(p.Tag), p.Text))));
            var content = new ContainerElement(ContainerElementStyle.Stacked, lines);
            return Task.FromResult(new Microsoft.VisualStudio.Language.Intellisense.QuickInfoItem(trackingSpan, content));
        }

        private static string ClassificationOf(string tag)
        {
            switch (tag)
            {
                case nameof(SymbolDisplayPartKind.Keyword): return "keyword";
                case nameof(SymbolDisplayPartKind.ClassName): return "class name";
                case nameof(SymbolDisplayPartKind.InterfaceName): return "interface name";
                case nameof(SymbolDisplayPartKind.StructName): return "struct name";
                case nameof(SymbolDisplayPartKind.EnumName): return "enum name";
                case nameof(SymbolDisplayPartKind.NamespaceName): return "namespace name";
                case nameof(SymbolDisplayPartKind.MethodName): return "method name";
                case nameof(SymbolDisplayPartKind.PropertyName): return "property name";
                case nameof(SymbolDisplayPartKind.FieldName): return "field name";
                case nameof(SymbolDisplayPartKind.ParameterName): return "parameter name";
                case nameof(SymbolDisplayPartKind.LocalName): return "local name";
                case nameof(SymbolDisplayPartKind.Punctuation): return "punctuation";
                case nameof(SymbolDisplayPartKind.Operator): return "operator";
                // Kinds not listed above, such as delegate, event, type parameter or literal
                // names, fall back to plain text here, where Roslyn gives them their own
                // classifications.
                default: return "text";
            }
        }
    }
}
