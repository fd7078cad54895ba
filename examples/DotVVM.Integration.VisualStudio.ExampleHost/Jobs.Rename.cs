// The example host's rename job: Roslyn's inline rename of a C# member, as Visual Studio's editor runs it, with the
// package listening to the rename; the lines it changed in the project's markup files are printed.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.Editor;
using Microsoft.CodeAnalysis.Text;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        /// <summary>Turns on the user setting that lets a C# rename reach the markup files (Tools > Options > DotVVM).</summary>
        public static void UseRenamingInDothtmlFiles()
        {
            var configuration = DotVVM.Integration.VisualStudio.Configuration.Environment.EnvironmentConfiguration.Instance;
            configuration.GetPersistent().UseRenamingInDothtmlFiles = true;
            configuration.SavePersistentConfiguration();
        }

        /// <summary>Renames the C# symbol at a line and column of the file to the new name.</summary>
        public async Task<IList<string>> RenameAsync(OpenDocument document, int line, int column, string newName)
        {
            var markupFiles = host.Solution.Projects.SelectMany(p => p.Files)
                .Where(f => WebProject.MarkupExtensions.Contains(Path.GetExtension(f)))
                .ToDictionary(f => f, File.ReadAllLines);
            var roslynDocument = host.Workspace.CurrentSolution.GetDocument(host.Workspace.CurrentSolution.GetDocumentIdsWithFilePath(document.FilePath).First());
            var renameService = host.Get<IInlineRenameService>();
            // As the editor's rename command does, a session still active (one a light bulb action started) is committed first.
            if (renameService.ActiveSession != null)
                await renameService.ActiveSession.CommitAsync(false, CancellationToken.None);
            var info = renameService.StartInlineSession(roslynDocument, new TextSpan(document.GetPoint(line, column).Position, 0), CancellationToken.None);
            if (!info.CanRename)
                return new[] { info.LocalizedErrorMessage };
            ((InlineRenameSession)info.Session).ReplacementText = newName;
            await info.Session.CommitAsync(false, CancellationToken.None);

            var lines = new List<string>();
            foreach (var file in markupFiles)
            {
                var now = File.ReadAllLines(file.Key);
                lines.AddRange(now.Select((text, i) => (text, i)).Where(l => l.i >= file.Value.Length || file.Value[l.i] != l.text)
                    .Select(l => $"{file.Key}:{l.i + 1}: {l.text}"));
            }
            return lines;
        }
    }
}
