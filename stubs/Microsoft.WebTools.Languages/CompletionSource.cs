// Stand-in for Visual Studio's HTML editor: its legacy completion source ("HTML Completion Source Provider"), which fills a
// session with one HTML completion set (the list of the document's completion engine at the point, through the content
// type's list filters of its kind), and its completion command handler, which starts that session when '<' is typed or
// on Complete Word / List Members, filters it as text is typed and commits its selection on Tab or Enter.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Completion.Def;
using Microsoft.WebTools.Languages.Html.Editor.Document;
using Microsoft.WebTools.Languages.Html.Tree.Utility;

namespace Microsoft.WebTools.Languages.Html.Editor.Completion
{
    [Export(typeof(ICompletionSourceProvider))]
    [ContentType("htmlx")]
    [Name("HTML Completion Source Provider")]
    public class HtmlCompletionSourceProvider : ICompletionSourceProvider
    {
        [ImportMany]
        internal IEnumerable<Lazy<IHtmlCompletionListFilter, IDictionary<string, object>>> Filters { get; set; }

        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
            => HtmlEditorDocument.FromTextBuffer(textBuffer) is HtmlEditorDocument document ? new HtmlCompletionSource(this, document) : null;

        /// <summary>
        /// The HTML list at a position: its kind ("Children" at an element name, "Attributes" in a start tag, "Values" in
        /// an attribute value; null elsewhere), the start of the text it applies to, and its items: the document's
        /// completion engine's, then changed by the content type's filters of that kind (which may go on in the background).
        /// </summary>
        public IList<HtmlCompletion> GetCompletions(HtmlEditorDocument document, ICompletionSession session, int position, out string completionType, out int start)
        {
            var positionType = document.HtmlEditorTree.GetPositionElement(position, out var element, out var attribute);
            // Right after a '<' that starts no tag yet (nothing typed after it), an element name is next; not in script or style text.
            var afterBracket = positionType == HtmlPositionType.InContent && position > 0 && document.TextBuffer.CurrentSnapshot[position - 1] == '<'
                && !element.Root.Tree.RawTextElements.Contains(element.QualifiedName);
            if (afterBracket)
                positionType = HtmlPositionType.ElementName;
            completionType = positionType == HtmlPositionType.ElementName ? "Children"
                : positionType == HtmlPositionType.Attribute || positionType == HtmlPositionType.OpenTagContent ? "Attributes"
                : positionType == HtmlPositionType.AttributeValue ? "Values" : null;
            // (At a start tag's '<' the tree reads the name next to it; the text then starts at the position.)
            start = Math.Min(position, afterBracket ? position
                : positionType == HtmlPositionType.ElementName ? element.StartTag.NameRange.Start
                : positionType == HtmlPositionType.Attribute ? attribute.NameRange.Start
                : positionType == HtmlPositionType.AttributeValue ? attribute.ValueRangeUnquoted.Start : position);
            if (completionType == null)
                return null;
            var context = new HtmlCompletionContext(session, document, position, element, attribute);
            var completions = document.CompletionEngine.GetCompletions(completionType, context);
            var kind = completionType;
            foreach (var filter in Filters.Where(f => Strings(f.Metadata, "CompletionType").Contains(kind)
                                                      && Strings(f.Metadata, "ContentTypes").Any(document.TextBuffer.ContentType.IsOfType)))
                filter.Value.FilterCompletionList(completions, context);
            return completions;
        }

        private static IEnumerable<string> Strings(IDictionary<string, object> metadata, string key)
            => metadata.TryGetValue(key, out var value) ? value as IEnumerable<string> ?? new[] { value as string } : Enumerable.Empty<string>();
    }

    /// <summary>Adds the HTML list at the session's trigger point, when there is one with items, as an HTML completion set.</summary>
    public class HtmlCompletionSource : ICompletionSource
    {
        private readonly HtmlCompletionSourceProvider provider;
        private readonly HtmlEditorDocument document;

        public HtmlCompletionSource(HtmlCompletionSourceProvider provider, HtmlEditorDocument document)
        {
            this.provider = provider;
            this.document = document;
        }

        public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            var point = session.GetTriggerPoint(document.TextBuffer.CurrentSnapshot);
            if (point == null)
                return;
            var completions = provider.GetCompletions(document, session, point.Value.Position, out _, out var start);
            if (completions == null || completions.Count == 0)
                return;
            var applicableTo = point.Value.Snapshot.CreateTrackingSpan(start, point.Value.Position - start, SpanTrackingMode.EdgeInclusive);
            completionSets.Add(new HtmlCompletionSet(applicableTo, completions, null));
        }

        public void Dispose() { }
    }

    /// <summary>The HTML editor's completion keys, after the content type's own handlers.</summary>
    [Export(typeof(ICommandHandler))]
    [Name("HtmlCompletionCommandHandler")]
    [ContentType("htmlx")]
    public class HtmlCompletionCommandHandler :
        IChainedCommandHandler<TypeCharCommandArgs>, IChainedCommandHandler<TabKeyCommandArgs>, IChainedCommandHandler<ReturnKeyCommandArgs>,
        IChainedCommandHandler<BackspaceKeyCommandArgs>, ICommandHandler<InvokeCompletionListCommandArgs>, ICommandHandler<CommitUniqueCompletionListItemCommandArgs>
    {
        private readonly ICompletionBroker broker;

        [ImportingConstructor]
        public HtmlCompletionCommandHandler(ICompletionBroker broker)
        {
            this.broker = broker;
        }

        public string DisplayName => "HTML completion";

        /// <summary>'&lt;' starts a session; with one open, a character that ends a name dismisses it, any other filters it.</summary>
        public void ExecuteCommand(TypeCharCommandArgs args, Action nextCommandHandler, CommandExecutionContext executionContext)
        {
            nextCommandHandler();
            var session = broker.GetSessions(args.TextView).FirstOrDefault();
            if (session == null && args.TypedChar == '<')
                broker.TriggerCompletion(args.TextView);
            else if (session != null && (char.IsWhiteSpace(args.TypedChar) || "<>/=\"'".IndexOf(args.TypedChar) >= 0))
                session.Dismiss();
            else
                session?.Filter();
        }

        /// <summary>After the deletion the open session is filtered again.</summary>
        public void ExecuteCommand(BackspaceKeyCommandArgs args, Action nextCommandHandler, CommandExecutionContext executionContext)
        {
            nextCommandHandler();
            broker.GetSessions(args.TextView).FirstOrDefault()?.Filter();
        }

        public void ExecuteCommand(TabKeyCommandArgs args, Action nextCommandHandler, CommandExecutionContext executionContext) => Commit(args.TextView, nextCommandHandler);

        public void ExecuteCommand(ReturnKeyCommandArgs args, Action nextCommandHandler, CommandExecutionContext executionContext) => Commit(args.TextView, nextCommandHandler);

        public bool ExecuteCommand(InvokeCompletionListCommandArgs args, CommandExecutionContext executionContext) => Start(args.TextView);

        public bool ExecuteCommand(CommitUniqueCompletionListItemCommandArgs args, CommandExecutionContext executionContext) => Start(args.TextView);

        /// <summary>A selected item of the open session is committed (and the key is not typed).</summary>
        private void Commit(Microsoft.VisualStudio.Text.Editor.ITextView textView, Action nextCommandHandler)
        {
            var session = broker.GetSessions(textView).FirstOrDefault();
            if (session?.SelectedCompletionSet?.SelectionStatus?.IsSelected == true)
                session.Commit();
            else
                nextCommandHandler();
        }

        private bool Start(Microsoft.VisualStudio.Text.Editor.ITextView textView)
        {
            if (!broker.IsCompletionActive(textView))
                broker.TriggerCompletion(textView);
            return true;
        }

        public CommandState GetCommandState(TypeCharCommandArgs args, Func<CommandState> nextCommandHandler) => nextCommandHandler();
        public CommandState GetCommandState(TabKeyCommandArgs args, Func<CommandState> nextCommandHandler) => nextCommandHandler();
        public CommandState GetCommandState(ReturnKeyCommandArgs args, Func<CommandState> nextCommandHandler) => nextCommandHandler();
        public CommandState GetCommandState(BackspaceKeyCommandArgs args, Func<CommandState> nextCommandHandler) => nextCommandHandler();
        public CommandState GetCommandState(InvokeCompletionListCommandArgs args) => CommandState.Available;
        public CommandState GetCommandState(CommitUniqueCompletionListItemCommandArgs args) => CommandState.Available;
    }
}
