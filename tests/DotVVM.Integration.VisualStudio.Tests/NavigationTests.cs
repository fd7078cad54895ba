using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorCommands.GotoDefinition;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExampleHost;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>Opening files and the active document: View Designer and go to definition to markup files.</summary>
    public class NavigationTests
    {
        [Fact]
        public void ViewDesignerOpensThePageOfTheViewModelOrListsSeveral()
        {
            var viewModel = Host.Open("ViewModels/DefaultViewModel.cs");
            var several = Host.Run(() => Host.Jobs.ViewDesigner(viewModel));
            // DefaultViewModel is used by three pages, so they are listed rather than one being
            // opened. SiteViewModel has only Site.dotmaster, so that page is opened directly.
            Assert.Equal("View Designer: handled by DothtmlSwitchToCommand", several[0]);
            foreach (var page in new[] { "Default.dothtml", "Missing.dothtml", "Tasks.dothtml" })
                Assert.Contains($"Find Symbol Results: {Path.Combine(Host.ProjectDirectory, "Views", page)}", several);

            var siteViewModel = Host.Open("ViewModels/SiteViewModel.cs");
            var one = Host.Run(() => Host.Jobs.ViewDesigner(siteViewModel));
            Assert.Equal(new[] { "View Designer: handled by DothtmlSwitchToCommand", "opened " + Path.Combine(Host.ProjectDirectory, "Views", "Site.dotmaster") }, one);
            // The project system service has to agree with the opened file about the active
            // document.
            Assert.Equal(Path.Combine(Host.ProjectDirectory, "Views", "Site.dotmaster"), Host.Get().Get<IProjectSystemService>().GetActiveDocument()?.FullName);
        }

        [Fact]
        public void GoToDefinitionOnTheMasterPageDirectiveOpensTheMasterPage()
        {
            var page = Host.Open("Views/Default.dothtml");

            // @masterPage Views/Site.dotmaster
            Assert.True(GoToBehindTheLicenceCheck(page, 2, 20));
            Assert.Equal(Path.Combine(Host.ProjectDirectory, "Views", "Site.dotmaster"), Host.Get().Dte.ActiveDocument.FullName);
            // The DTE and the project system service must both report the master page as active.
            Assert.Equal(Path.Combine(Host.ProjectDirectory, "Views", "Site.dotmaster"), Host.Get().Get<IProjectSystemService>().GetActiveDocument()?.FullName);
        }

        [Fact]
        public void GoToDefinitionOnAMarkupControlTagOpensItsControlFile()
        {
            var page = Host.Open("Views/Default.dothtml");

            // <cc:TaskCounter Count="{value: Tasks.Count}" />
            Assert.True(GoToBehindTheLicenceCheck(page, 12, 12));
            Assert.Equal(Path.Combine(Host.ProjectDirectory, "Controls", "TaskCounter.dotcontrol"), Host.Get().Dte.ActiveDocument.FullName);
            Assert.Equal(Path.Combine(Host.ProjectDirectory, "Controls", "TaskCounter.dotcontrol"), Host.Get().Get<IProjectSystemService>().GetActiveDocument()?.FullName);
        }

        /// <summary>What DothtmlGotoDefinitionService.AttemptGoToAsync does after its licence check, in its order.</summary>
        private static bool GoToBehindTheLicenceCheck(OpenDocument document, int line, int column) => Host.Run(async () =>
        {
            document.TextView.Caret.MoveTo(document.GetPoint(line, column));
            var service = Host.Get().Get<DothtmlGotoDefinitionService>();
            var context = await Host.Get().Get<IDothtmlCompletionContextProvider>().GetContextAsync(document.TextView);
            // The steps run in the service's order, and the first one to return true wins;
            // reordering them can let an earlier step claim the position. They are found by their
            // private names, so renaming one makes GetMethod return null and Invoke throw.
            foreach (var step in new[] { "NavigateOnExpressionDirectiveAsync", "NavigateOnMasterPageDirectiveAsync", "NavigateToExpressionHostAsync", "ProcessMarkupAsync" })
            {
                var method = typeof(DothtmlGotoDefinitionService).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance);
                // Each step takes the context as its only argument and must return Task<bool>.
                if (await (Task<bool>)method.Invoke(service, new object[] { context }))
                    return true;
            }
            return false;
        });
    }
}
