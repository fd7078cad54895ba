/*
 * Opens a project file in the editor for a test and puts the caret at the start of the document.
 */
using System.IO;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.TextManager.Interop;
using EnvDTE;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [System.ComponentModel.Composition.Export(typeof(ITestingServerMessageHandler))]
    public class OpenProjectItemHandler : TestingServerMessageHandler<OpenProjectItemMessage>
    {
        private readonly IProjectSystemService projectSystemService;

        [System.ComponentModel.Composition.ImportingConstructor]
        public OpenProjectItemHandler(
            IProjectSystemService projectSystemService)
        {
            this.projectSystemService = projectSystemService;
        }
        protected override object ProcessMessageCore(OpenProjectItemMessage message)
        {
            var project = projectSystemService.GetProjectInfoByName(message.ProjectName, true);
            // The path is the project file's folder plus the relative name. For example,
            // Views/Default.dothtml in a project at Web/Web.csproj resolves to
            // Web/Views/Default.dothtml.
            var fileName = Path.Combine(Path.GetDirectoryName(project.FileName) + Path.DirectorySeparatorChar, message.ProjectRelativeFileName);

            // The file goes through EnsureDocumentClosed before ChangeActiveWindowTo, and
            // GetTextView below reads whichever view is active after that.
            projectSystemService.EnsureDocumentClosed(fileName);
            projectSystemService.ChangeActiveWindowTo(fileName);

            var view = GetTextView();
            view.Selection.Clear();
            // With the selection cleared first, this leaves a collapsed caret at offset 0.
            view.Caret.MoveTo(new Microsoft.VisualStudio.Text.SnapshotPoint(view.TextSnapshot, 0));
            return null;
        }
    }
}
