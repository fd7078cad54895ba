// The host's job that invokes a light bulb action by its name, as the editor does when the user picks it, and prints
// what it changed in the page and in the project's C# files (the view model).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        /// <summary>
        /// The light bulb's action at a line and column whose text starts with the name is invoked; the action edits the
        /// page's buffer and may write view-model code through the workspace. The changed lines are printed as
        /// "- line: old" and "+ line: new", the page's first, then each C# file of the project that changed.
        /// </summary>
        public async Task<IList<string>> InvokeSuggestedActionAsync(OpenDocument document, int line, int column, string name)
        {
            var point = document.GetPoint(line, column);
            document.TextView.Caret.MoveTo(point);
            var categories = new SuggestedActionCategories(PredefinedSuggestedActionCategoryNames.Any);
            var action = host.GetForContentType<ISuggestedActionsSourceProvider>(document.TextBuffer.ContentType)
                .Select(p => p.CreateSuggestedActionsSource(document.TextView, document.TextBuffer))
                .Where(s => s != null)
                .SelectMany(s => s.GetSuggestedActions(categories, new SnapshotSpan(point, 0), CancellationToken.None))
                .SelectMany(set => set.Actions)
                .FirstOrDefault(a => a.DisplayText.StartsWith(name, StringComparison.OrdinalIgnoreCase));
            if (action == null)
                return new[] { $"No action {name} at {line}:{column}." };

            var codeFiles = host.Workspace.CurrentSolution.Projects.SelectMany(p => p.Documents).Select(d => d.FilePath)
                .Where(File.Exists).Distinct().ToList();
            var page = document.TextBuffer.CurrentSnapshot.GetText();
            var code = codeFiles.ToDictionary(f => f, File.ReadAllText);
            action.Invoke(CancellationToken.None);
            // The action edits in the background (as in Visual Studio); wait until the texts settle.
            await Settle(() => (document.TextBuffer.CurrentSnapshot.GetText() + string.Concat(codeFiles.Select(File.ReadAllText))).GetHashCode());

            var lines = new List<string> { "invoked " + action.DisplayText };
            lines.AddRange(ChangedLines(page, document.TextBuffer.CurrentSnapshot.GetText()));
            foreach (var file in codeFiles.Where(f => File.ReadAllText(f) != code[f]))
            {
                lines.Add(file + ":");
                lines.AddRange(ChangedLines(code[file], File.ReadAllText(file)));
            }
            return lines;
        }

        /// <summary>The lines removed ("- old line: text") and added ("+ new line: text"), by the longest common subsequence.</summary>
        private static IEnumerable<string> ChangedLines(string before, string after)
        {
            var old = before.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            var now = after.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            var common = new int[old.Length + 1, now.Length + 1];
            for (var i = old.Length - 1; i >= 0; i--)
                for (var j = now.Length - 1; j >= 0; j--)
                    common[i, j] = old[i] == now[j] ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);
            for (int i = 0, j = 0; i < old.Length || j < now.Length;)
            {
                if (i < old.Length && j < now.Length && old[i] == now[j]) { i++; j++; }
                else if (i < old.Length && (j == now.Length || common[i + 1, j] >= common[i, j + 1])) yield return $"- {i + 1}: {old[i++]}";
                else yield return $"+ {j + 1}: {now[j++]}";
            }
        }
    }
}
