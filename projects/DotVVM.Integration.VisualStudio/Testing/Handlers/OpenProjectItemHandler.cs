/*
 * Opens a file from a named project in the editor for a test and resets the caret. It resolves the
 * project through DTE and builds the file's full path from the project's folder. It then closes
 * any open copy of the document and makes a window for the path active. Last, it clears the
 * selection and puts the caret at offset 0.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [Export(typeof(ITestingServerMessageHandler))]
    public class OpenProjectItemHandler : TestingServerMessageHandler<OpenProjectItemMessage>
    {
        private readonly IProjectSystemService projectSystemService;
        private readonly IRawDTEProvider dteProvider;

        [ImportingConstructor]
        public OpenProjectItemHandler(IProjectSystemService projectSystemService, IRawDTEProvider dteProvider)
        {
            this.projectSystemService = projectSystemService;
            this.dteProvider = dteProvider;
        }

        protected override async Task<object?> ProcessMessageCoreAsync(OpenProjectItemMessage message)
        {
            var project = await GetProjectByNameAsync(message.ProjectName);

            // Adds a trailing separator to the project's folder. For example, Web/Web.csproj gives
            // Web/ and a relative name Views/Default.dothtml becomes Web/Views/Default.dothtml.
            var projectRoot = $"{Path.GetDirectoryName(project.FileName ?? "")}{Path.DirectorySeparatorChar}";

            string projectItemPath = Path.Combine(projectRoot, message.ProjectRelativeFileName);

            // The document is closed before it is activated, so the window is opened fresh for
            // this file.
            await this.projectSystemService.EnsureDocumentClosedAsync(projectItemPath);
            await this.projectSystemService.ChangeActiveWindowToAsync(projectItemPath, null);

            var textView = await GetTextViewAsync();
            textView.Selection.Clear();
            textView.Caret.MoveTo(new SnapshotPoint(textView.TextSnapshot, 0));

            return null;
        }

        private async Task<Project?> GetProjectByNameAsync(string messageName)
        {
            var solution = await GetDteSolutionAsync(dteProvider);
            // SingleOrDefault throws if two top-level projects share the name, and returns null if
            // none matches.
            return solution.Projects.OfType<Project>().SingleOrDefault(p => p.Name == messageName);
        }
    }
}
