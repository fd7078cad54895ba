// The jobs the example host runs, each the way Visual Studio's editor or shell asks the package's parts for it; each
// returns the lines it prints: what the extension's own code returned.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Completion;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly VisualStudioHost host;

        public Jobs(VisualStudioHost host)
        {
            this.host = host;
        }

        /// <summary>Classification of the file: the classifiers of its content type over the whole text.</summary>
        public IEnumerable<string> Classify(OpenDocument document)
        {
            var span = new SnapshotSpan(document.TextBuffer.CurrentSnapshot, 0, document.TextBuffer.CurrentSnapshot.Length);
            return host.GetForContentType<IClassifierProvider>(document.TextBuffer.ContentType)
                .Select(p => p.GetClassifier(document.TextBuffer))
                .Where(c => c != null)
                .SelectMany(c => c.GetClassificationSpans(span))
                .OrderBy(s => s.Span.Start.Position)
                .Select(s => $"{document.Describe(s.Span)} {s.ClassificationType.Classification}: {s.Span.GetText()}")
                .ToList();
        }

        /// <summary>
        /// Completion at a line and column: the HTML editor's lists (elements, attributes, values) with the package's
        /// filters, then the async completion sources of the content type that take part at that point.
        /// </summary>
        public async Task<IList<string>> CompleteAsync(OpenDocument document, int line, int column)
        {
            var point = document.GetPoint(line, column);
            document.TextView.Caret.MoveTo(point);
            var lines = new List<string>();

            if (document.HtmlDocument != null)
            {
                // The HTML editor's list, as its completion source builds it for a session.
                var completions = host.GetForContentType<ICompletionSourceProvider>(document.TextBuffer.ContentType).OfType<HtmlCompletionSourceProvider>().Single()
                    .GetCompletions(document.HtmlDocument, new HtmlCompletionSession(document.TextView, point), point.Position, out var completionType, out _);
                if (completions != null)
                {
                    lines.AddRange(completions.ToList().Select(c => $"{completionType}: {c.DisplayText}"));
                }
            }

            var trigger = new CompletionTrigger(CompletionTriggerReason.Invoke, point.Snapshot);
            foreach (var provider in host.GetForContentType<IAsyncCompletionSourceProvider>(document.TextBuffer.ContentType))
            {
                var source = provider.GetOrCreate(document.TextView);
                if (source == null) continue;
                var start = source.InitializeCompletion(trigger, point, CancellationToken.None);
                if (start.Participation == CompletionParticipation.DoesNotProvideItems) continue;
                var applicableTo = start.ApplicableToSpan == default ? new SnapshotSpan(point, 0) : start.ApplicableToSpan;
                var result = await source.GetCompletionContextAsync(null, trigger, point, applicableTo, CancellationToken.None).WithTimeout(Wait);
                lines.AddRange(result.ItemList.Select(i => $"{source.GetType().Name}: {i.DisplayText}"));
            }
            return lines;
        }

        /// <summary>Error tags of the file (the squiggles), from the taggers of its content type.</summary>
        public async Task<IList<string>> ErrorsAsync(OpenDocument document)
        {
            var span = new NormalizedSnapshotSpanCollection(new SnapshotSpan(document.TextBuffer.CurrentSnapshot, 0, document.TextBuffer.CurrentSnapshot.Length));
            var taggers = VisualStudioHost.ForContentType(host.ExportProvider.GetExports<ITaggerProvider, IDictionary<string, object>>(), document.TextBuffer.ContentType)
                .Where(e => Strings(e.Metadata, "TagTypes").Contains(typeof(ErrorTag).FullName))
                .Select(e => e.Value.CreateTagger<IErrorTag>(document.TextBuffer))
                .Where(t => t != null)
                .ToList();
            List<string> Tags() => taggers.SelectMany(t => t.GetTags(span))
                .Select(t => $"{document.Describe(t.Span)} {t.Tag.ErrorType}: {t.Tag.ToolTipContent}")
                .ToList();
            // Taggers compute in the background and then raise TagsChanged; wait until the tags settle.
            await Settle(() => Tags().Count);
            return Tags();
        }

        /// <summary>Quick info at a line and column, from the quick info sources of the file's content type.</summary>
        public async Task<IList<string>> QuickInfoAsync(OpenDocument document, int line, int column)
        {
            var session = new QuickInfoSession(document.TextView, document.GetPoint(line, column));
            var lines = new List<string>();
            foreach (var provider in host.GetForContentType<IAsyncQuickInfoSourceProvider>(document.TextBuffer.ContentType))
            {
                var source = provider.TryCreateQuickInfoSource(document.TextBuffer);
                if (source == null) continue;
                var item = await source.GetQuickInfoItemAsync(session, CancellationToken.None).WithTimeout(Wait);
                lines.Add($"{source.GetType().Name}: {(item == null ? "(none)" : item.Item?.ToString())}");
            }
            return lines;
        }

        /// <summary>The light bulb's actions at a line and column.</summary>
        public async Task<IList<string>> SuggestedActionsAsync(OpenDocument document, int line, int column)
        {
            var point = document.GetPoint(line, column);
            document.TextView.Caret.MoveTo(point);
            var lines = new List<string>();
            foreach (var provider in host.GetForContentType<ISuggestedActionsSourceProvider>(document.TextBuffer.ContentType))
            {
                var source = provider.CreateSuggestedActionsSource(document.TextView, document.TextBuffer);
                if (source == null) continue;
                var categories = new SuggestedActionCategories(PredefinedSuggestedActionCategoryNames.Any);
                var range = new SnapshotSpan(point, 0);
                if (!await source.HasSuggestedActionsAsync(categories, range, CancellationToken.None).WithTimeout(Wait))
                {
                    lines.Add($"{source.GetType().Name}: (none)");
                    continue;
                }
                var actions = source.GetSuggestedActions(categories, range, CancellationToken.None)
                    .SelectMany(set => set.Actions).Select(a => $"{source.GetType().Name}: {a.DisplayText}").ToList();
                lines.AddRange(actions.Count > 0 ? actions : new List<string> { $"{source.GetType().Name}: (none)" });
            }
            return lines;
        }

        /// <summary>
        /// A menu command by its name in the command table: the handlers are set up on the menu command service through
        /// the package's own setup call, then the command's state is printed and the command invoked.
        /// </summary>
        public IList<string> MenuCommand(string name)
        {
            var commandId = ReadCommandTable().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)).Id;
            if (commandId == null)
                return new[] { $"No command {name} in the command table." };
            var command = (OleMenuCommand)host.MenuCommandService.FindCommand(commandId);
            if (command == null)
                return new[] { $"{name} ({commandId.Guid}:{commandId.ID}): no handler set it up." };
            var lines = new List<string> { $"{name} ({commandId.Guid}:{commandId.ID}): enabled={command.Enabled} visible={command.Visible}" };
            try
            {
                command.Invoke();
                lines.Add("invoked");
            }
            catch (Exception e)
            {
                lines.Add($"invoked, failed: {e.GetType().Name}: {e.Message}");
            }
            return lines;
        }

        /// <summary>Sets up the package's menu command handlers on the host's menu command service (once).</summary>
        public void SetupMenuCommands()
        {
            if (host.MenuCommandService.FindCommand(ReadCommandTable().First().Id) == null)
                DotvvmPackage.SetupMenuCommands(null, null, host.MenuCommandService, host.ComponentModel);
        }

        /// <summary>The buttons of the command table (DotvvmPackage.vsct next to the package), by name.</summary>
        public static IList<(string Name, CommandID Id)> ReadCommandTable()
        {
            XNamespace ns = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";
            var table = XDocument.Load(System.IO.Path.Combine(VisualStudioHost.PackageFolder, "DotvvmPackage.vsct"));
            var symbols = table.Descendants(ns + "GuidSymbol").ToDictionary(g => (string)g.Attribute("name"), g => g);
            return table.Descendants(ns + "Button").Select(b =>
            {
                var guid = symbols[(string)b.Attribute("guid")];
                var id = guid.Elements(ns + "IDSymbol").Single(s => (string)s.Attribute("name") == (string)b.Attribute("id"));
                return ((string)b.Attribute("id"), new CommandID(new Guid((string)guid.Attribute("value")), Convert.ToInt32((string)id.Attribute("value"), 16)));
            }).ToList();
        }

        /// <summary>
        /// Format Document: the command handlers of the view's content type, ordered and chained as the editor chains
        /// them (the HTML editor's own formatter comes after the package's handler, which calls it first), then the text
        /// of the file.
        /// </summary>
        public IList<string> FormatDocument(OpenDocument document)
        {
            var args = new FormatDocumentCommandArgs(document.TextView, document.TextView.TextBuffer);
            try
            {
                ExecuteCommand(host, args, () => { });
            }
            catch (Exception e)
            {
                return new[] { $"failed: {e.GetType().Name}: {e.Message}" }
                    .Concat(e.StackTrace.Split('\n').Where(l => l.Contains("DotVVM.Integration.VisualStudio.") && !l.Contains("ExampleHost")).Take(1).Select(l => l.TrimEnd()))
                    .ToList();
            }
            return document.TextBuffer.CurrentSnapshot.Lines.Select(l => l.GetText()).ToList();
        }

        /// <summary>View Code in a markup file: goes to the @viewModel (or @baseType) class.</summary>
        public IList<string> SwitchToViewModel(OpenDocument document)
        {
            var lines = new List<string> { "View Code: " + EditorCommand(document, typeof(Microsoft.VisualStudio.VSConstants.VSStd97CmdID).GUID, (uint)Microsoft.VisualStudio.VSConstants.VSStd97CmdID.ViewCode) };
            var target = host.Workspace.LastNavigationTarget;
            if (target != null)
                lines.Add($"went to {target.SourceTree?.FilePath}:{target.GetLineSpan().StartLinePosition.Line + 1}");
            return lines;
        }

        /// <summary>Go To Definition (F12) at a line and column.</summary>
        public string GoToDefinition(OpenDocument document, int line, int column)
        {
            document.TextView.Caret.MoveTo(document.GetPoint(line, column));
            return "F12: " + EditorCommand(document, typeof(Microsoft.VisualStudio.VSConstants.VSStd97CmdID).GUID, (uint)Microsoft.VisualStudio.VSConstants.VSStd97CmdID.GotoDefn);
        }

        /// <summary>
        /// An editor command in the view: the command goes to the command targets that the view creation listeners joined
        /// to the view when it opened (EditorAdapters.ViewCreated), until one handles it.
        /// </summary>
        public string EditorCommand(OpenDocument document, Guid group, uint id, IntPtr argument = default)
        {
            var view = document.TextView;
            foreach (var target in view.Properties.PropertyList.Select(p => p.Value).OfType<DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands.BaseCommandTarget>()
                         .Where(t => t.CommandGroupId == group && t.CommandIds.Contains(id)))
            {
                var commandGroup = group;
                if (target.Exec(ref commandGroup, id, 0, argument, IntPtr.Zero) == Microsoft.VisualStudio.VSConstants.S_OK)
                    return $"handled by {target.GetType().Name}";
            }
            return "not handled";
        }

        internal static string[] Strings(IDictionary<string, object> metadata, string key)
        {
            if (!metadata.TryGetValue(key, out var value) || value == null) return new string[0];
            return value as string[] ?? (value as IEnumerable<object>)?.Select(v => v?.ToString()).ToArray() ?? new[] { value.ToString() };
        }

        /// <summary>The order an editor export asks for in its metadata (Name, Before, After).</summary>
        private sealed class Orderable : IOrderable
        {
            public Orderable(IDictionary<string, object> metadata)
            {
                Name = metadata.TryGetValue("Name", out var name) ? name as string : null;
                Before = Strings(metadata, "Before");
                After = Strings(metadata, "After");
            }

            public string Name { get; }
            public IEnumerable<string> Before { get; }
            public IEnumerable<string> After { get; }
        }

        /// <summary>Waits (bounded) until a background-computed count stops changing.</summary>
        private static async Task Settle(Func<int> count)
        {
            var last = -1;
            for (var i = 0; i < 40; i++)
            {
                await Task.Delay(100);
                var now = count();
                if (now == last && i >= 5) return;
                last = now;
            }
        }
    }

    internal static class TaskExtensions
    {
        public static async Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)) != task)
                throw new TimeoutException("The extension did not answer in time.");
            return await task;
        }
    }
}
