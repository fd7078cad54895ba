// Stand-in for Visual Studio's HTML editor: HTML completion (entries, sets with prefix matching, the per-view controller,
// the filter contract and the completion engine that holds the list providers the host registers).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Html.Editor.Document;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Microsoft.WebTools.Languages.Shared.Editor.Completion;
using Microsoft.WebTools.Languages.Shared.Editor.Services;

namespace Microsoft.WebTools.Languages.Shared.Editor.Completion
{
    /// <summary>A completion item that knows its session and its priority when several items match.</summary>
    public class CompletionEntry : Microsoft.VisualStudio.Language.Intellisense.Completion
    {
        public CompletionEntry(string displayText, string insertionText, string description, ImageSource iconSource, string iconAutomationText, ICompletionSession session)
            : base(displayText, insertionText, description, iconSource, iconAutomationText)
        {
            Session = session;
        }

        public ICompletionSession Session { get; }
        public int SelectionMatchPriority { get; set; }
        public int SortingPriority { get; set; }
    }

    /// <summary>A completion set that filters its items by the typed text (prefix, case-insensitive).</summary>
    public class WebCompletionSet : CompletionSet
    {
        private readonly List<Microsoft.VisualStudio.Language.Intellisense.Completion> all;
        private List<Microsoft.VisualStudio.Language.Intellisense.Completion> filtered;

        public WebCompletionSet(string moniker, string displayName, ITrackingSpan applicableTo,
            IEnumerable<Microsoft.VisualStudio.Language.Intellisense.Completion> completions,
            IEnumerable<Microsoft.VisualStudio.Language.Intellisense.Completion> completionBuilders)
            : base(moniker, displayName, applicableTo, completions, completionBuilders)
        {
            all = (completions ?? Enumerable.Empty<Microsoft.VisualStudio.Language.Intellisense.Completion>()).ToList();
        }

        public HtmlCompletionController CompletionController { get; set; }

        public override IList<Microsoft.VisualStudio.Language.Intellisense.Completion> Completions => filtered ?? all;

        public struct MatchResult
        {
            public bool MatchesPartially { get; set; }
            public bool MatchesCase { get; set; }
            public int MatchLength { get; set; }
            public int SelectionMatchPriority { get; set; }
        }

        protected virtual MatchResult ComputeMatchResult(CompletionEntry entry, string typedText)
        {
            var text = entry?.DisplayText ?? "";
            bool prefix = text.StartsWith(typedText ?? "", StringComparison.OrdinalIgnoreCase);
            return new MatchResult
            {
                MatchesPartially = prefix,
                MatchesCase = prefix && text.StartsWith(typedText ?? "", StringComparison.Ordinal),
                MatchLength = prefix ? (typedText ?? "").Length : 0,
                SelectionMatchPriority = entry?.SelectionMatchPriority ?? 0
            };
        }

        private string TypedText => ApplicableTo?.GetText(ApplicableTo.TextBuffer.CurrentSnapshot) ?? "";

        public override void Filter()
        {
            var typed = TypedText;
            filtered = all.Where(c => !(c is CompletionEntry e) || string.IsNullOrEmpty(typed) || ComputeMatchResult(e, typed).MatchesPartially).ToList();
        }

        public override void SelectBestMatch()
        {
            var typed = TypedText;
            var best = Completions.OfType<CompletionEntry>()
                .Select(e => new { e, m = ComputeMatchResult(e, typed) })
                .Where(x => x.m.MatchesPartially)
                .OrderByDescending(x => x.m.MatchesCase).ThenByDescending(x => x.m.MatchLength).ThenByDescending(x => x.m.SelectionMatchPriority)
                .FirstOrDefault();
            if (best != null)
                SelectionStatus = new CompletionSelectionStatus(best.e, true, best.m.MatchLength == typed.Length);
            else
                base.SelectBestMatch();
        }
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Completion.Html
{
    public static class HtmlIconAutomationText
    {
        public const string ElementIconText = "Element";
        public const string AttributeIconText = "Attribute";
        public const string ValueIconText = "Value";
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Completion
{
    /// <summary>An HTML completion item.</summary>
    public class HtmlCompletion : CompletionEntry
    {
        public HtmlCompletion(string displayText, string insertionText, string descriptionText, ImageSource glyph, string tooltipText, ICompletionSession session)
            : this(displayText, insertionText, descriptionText, glyph, tooltipText, 0, false, session) { }

        public HtmlCompletion(string displayText, string insertionText, string descriptionText, ImageSource glyph, string tooltipText,
            int caretOffsetUponInsertion, bool retriggerIntellisense, ICompletionSession session)
            : base(displayText, insertionText, descriptionText, glyph, tooltipText, session)
        {
            CaretOffsetUponInsertion = caretOffsetUponInsertion;
            RetriggerIntellisense = retriggerIntellisense;
        }

        /// <summary>How many characters before the end of the inserted text the caret stops.</summary>
        public int CaretOffsetUponInsertion { get; set; }
        public bool RetriggerIntellisense { get; set; }
    }

    /// <summary>The completion set the HTML editor offers, with the providers that filled it.</summary>
    public class HtmlCompletionSet : WebCompletionSet
    {
        public HtmlCompletionSet(ITrackingSpan applicableTo, IEnumerable<Microsoft.VisualStudio.Language.Intellisense.Completion> completions, IEnumerable<object> completionProviders)
            : base("HtmlCompletionSet", "HTML", applicableTo, completions, Enumerable.Empty<Microsoft.VisualStudio.Language.Intellisense.Completion>())
        {
            CompletionProviders = (completionProviders ?? Enumerable.Empty<object>()).ToList();
        }

        /// <summary>The span the committed item replaces (the span the set applies to).</summary>
        public ITrackingSpan ApplicableToCommittedSpan => ApplicableTo;

        public IReadOnlyList<object> CompletionProviders { get; }
    }

    /// <summary>The HTML completion controller of a view; it follows its tree's artifact changes.</summary>
    public class HtmlCompletionController
    {
        public HtmlCompletionController(ITextView textView, HtmlEditorTree tree)
        {
            TextView = textView;
            Tree = tree;
            tree.ArtifactsChanged += OnArtifactsChanged;
            ServiceManager.AddService(this, textView);
        }

        public ITextView TextView { get; }
        public HtmlEditorTree Tree { get; }
        /// <summary>Set when the artifacts changed under an open completion session.</summary>
        public bool ArtifactsChangedSinceSessionStart { get; private set; }
        private void OnArtifactsChanged(object sender, EventArgs e) => ArtifactsChangedSinceSessionStart = true;
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Completion.Def
{
    /// <summary>Where completion was asked for.</summary>
    public class HtmlCompletionContext
    {
        public HtmlCompletionContext(ICompletionSession session, HtmlEditorDocument document, int position, ElementNode element, AttributeNode attribute)
        {
            Session = session;
            Document = document;
            Position = position;
            Element = element;
            Attribute = attribute;
        }

        public ICompletionSession Session { get; }
        public HtmlEditorDocument Document { get; }
        public int Position { get; }
        public ElementNode Element { get; }
        public AttributeNode Attribute { get; }
    }

    public interface IHtmlCompletionListProvider
    {
        /// <summary>Kind of list: "Children", "Attributes" or "Values".</summary>
        string CompletionType { get; }
        IList<HtmlCompletion> GetEntries(HtmlCompletionContext context);
    }

    /// <summary>Filters (and may replace) the items of one kind of HTML completion list.</summary>
    public interface IHtmlCompletionListFilter
    {
        void FilterCompletionList(IList<HtmlCompletion> completions, HtmlCompletionContext context);
    }

    public interface IHtmlCompletionPresenterProvider { }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class HtmlCompletionFilterAttribute : Attribute
    {
        public HtmlCompletionFilterAttribute(string completionType) { CompletionType = completionType; }
        public HtmlCompletionFilterAttribute(string completionType, string elementName) : this(completionType) { ElementName = elementName; }
        public string CompletionType { get; }
        public string ElementName { get; } = "";
    }
}

namespace Microsoft.WebTools.Languages.Html.Editor.Completion.Engine
{
    /// <summary>Holds the completion list providers of a document, by list kind, element and attribute.</summary>
    public class HtmlCompletionEngine
    {
        private readonly List<Tuple<string, string, string, IHtmlCompletionListProvider>> providers = new List<Tuple<string, string, string, IHtmlCompletionListProvider>>();

        /// <summary>Registers a provider; empty element or attribute names mean any.</summary>
        public void AddProvider(string completionType, string elementName, string attributeName, IHtmlCompletionListProvider provider)
            => providers.Add(Tuple.Create(completionType, elementName ?? "", attributeName ?? "", provider));

        private IEnumerable<IHtmlCompletionListProvider> GetAttributeCompletionProviders(string completionType, string elementName, string attributeName)
            => providers.Where(p => p.Item1 == completionType
                                    && (p.Item2 == "" || string.Equals(p.Item2, elementName, StringComparison.OrdinalIgnoreCase))
                                    && (p.Item3 == "" || string.Equals(p.Item3, attributeName, StringComparison.OrdinalIgnoreCase)))
                        .Select(p => p.Item4).ToList();

        /// <summary>Runs the providers of one list kind for the context.</summary>
        public IList<HtmlCompletion> GetCompletions(string completionType, HtmlCompletionContext context)
            => GetAttributeCompletionProviders(completionType, context.Element?.QualifiedName ?? "", context.Attribute?.QualifiedName ?? "")
                .SelectMany(p => p.GetEntries(context)).ToList();
    }
}
