using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.ExampleHost;
using DotVVM.Integration.VisualStudio.InfoBarService;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Shell;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>The package's jobs, through its own parts as the example host composes and calls them.</summary>
    public class PackageJobsTests
    {
        private const string Page = "Views/Default.dothtml";

        [Fact]
        public void DirectiveNamesAreOfferedAfterTheAtSign()
        {
            var document = Host.Open(Page);
            var items = Host.Run(() => Host.Jobs.CompleteAsync(document, 1, 2));

            Assert.Contains("DirectiveCompletionSource: viewModel", items);
            Assert.Contains("DirectiveCompletionSource: import", items);
        }

        [Fact]
        public void BindingNamesAreOfferedInsideABrace()
        {
            var document = Host.Open(Page);
            // Just after the "{" of Text="{value: NewTaskTitle}".
            var items = Host.Run(() => Host.Jobs.CompleteAsync(document, 6, 25));

            Assert.Contains("BindingCompletionSource: value", items);
            Assert.Contains("BindingCompletionSource: command", items);
            Assert.Contains("BindingCompletionSource: staticCommand", items);
            Assert.Contains("BindingCompletionSource: resource", items);
        }

        [Fact]
        public void ControlsAndTheirAttributesAreOffered()
        {
            var document = Host.Open(Page);

            // This position is in element content, where controls are offered.
            var elements = Host.Run(() => Host.Jobs.CompleteAsync(document, 6, 10));
            Assert.Contains("Children: dot:Literal", elements);
            Assert.Contains("Children: dot:RouteLink", elements);

            // In <dot:Content ContentPlaceHolderID=...>: the properties it does not set yet.
            var attributes = Host.Run(() => Host.Jobs.CompleteAsync(document, 4, 14));
            Assert.Contains("Attributes: DataContext", attributes);
            // Attributes the element already sets are not offered again.
            Assert.DoesNotContain("Attributes: ContentPlaceHolderID", attributes);
        }

        [Fact]
        public void BindingsAndDirectivesAreClassified()
        {
            var document = Host.Open(Page);
            var spans = Host.Run(() => Host.Jobs.Classify(document).ToList());

            // Spans read as "line:column Type: text". Binding content keeps its leading space.
            Assert.Contains("1:1 Dothtml_DirectiveStart: @", spans);
            Assert.Contains("1:2 Dothtml_DirectiveContent: viewModel SampleWebApp.ViewModels.DefaultViewModel, SampleWebApp", spans);
            Assert.Contains("6:25 Dothtml_BindingName: value", spans);
            Assert.Contains("6:31 Dothtml_BindingContent:  NewTaskTitle", spans);
            Assert.Contains("7:36 Dothtml_BindingName: command", spans);
        }

        [Fact]
        public void ViewCodeGoesToTheViewModelClass()
        {
            var document = Host.Open(Page);
            var lines = Host.Run(() => Host.Jobs.SwitchToViewModel(document));

            Assert.Equal("View Code: handled by DothtmlSwitchToCommand", lines[0]);
            Assert.Equal($"went to {Path.Combine(Host.ProjectDirectory, "ViewModels", "DefaultViewModel.cs")}:5", lines[1]);
        }

        [Fact]
        public void LicensedFeaturesStopAtTheLicenceCheck()
        {
            var document = Host.Open(Page);
            Assert.False(Host.Run(() => Host.Get().Get<ILicenseFacade>().IsLicensed));

            // Semantic classification: identifiers and literals inside bindings get no classification of their own.
            var spans = Host.Run(() => Host.Jobs.Classify(document).ToList());
            // Field 1 after splitting on spaces is the classification type.
            Assert.All(spans, s => Assert.StartsWith("Dothtml_", s.Split(' ')[1]));

            // Binding value completion: nothing inside the value of {value: NewTaskTitle}.
            Assert.Empty(Host.Run(() => Host.Jobs.CompleteAsync(document, 6, 33)).Where(i => i.StartsWith("BindingCompletionSource", StringComparison.Ordinal)));

            // Error tags, quick info and the light bulb give nothing, even for a binding to a missing property.
            var tasks = Host.Open("Views/Missing.dothtml");
            Assert.Empty(Host.Run(() => Host.Jobs.ErrorsAsync(tasks)));
            Assert.Equal(new[] { "ExpressionHostQuickInfoSource: (none)" }, Host.Run(() => Host.Jobs.QuickInfoAsync(document, 6, 33)));
            // Every light bulb source reports "(none)", not just one of them.
            Assert.All(Host.Run(() => Host.Jobs.SuggestedActionsAsync(tasks, 4, 30)), a => Assert.EndsWith("(none)", a));

            // Go to definition (F12) on the view model property is not taken: nothing is navigated to.
            var before = Host.Get().Workspace.LastNavigationTarget;
            var result = Host.Run(() => Host.Jobs.GoToDefinition(document, 6, 33));
            Assert.Equal("F12: not handled", result);
            // Same compares references, so any navigation, even to an equal target, fails this
            // check.
            Assert.Same(before, Host.Get().Workspace.LastNavigationTarget);
        }

        [Fact]
        public void FormatDocumentIndentsThenRecasesControlAndAttributeNames()
        {
            var document = Host.Open("Views/Tasks.dothtml");
            var lines = Host.Run(() => Host.Jobs.FormatDocument(document));

            // The HTML formatter indents by element depth and leaves the binding as written; then the package re-cases
            // the control and attribute names to the metadata's, in one undo context it closes again.
            Assert.Equal(new[]
            {
                "@viewModel SampleWebApp.ViewModels.DefaultViewModel, SampleWebApp",
                "",
                "<div>",
                "    <dot:Literal Text=\"{value:   NewTaskTitle}\" />",
                "    <p>",
                "        <dot:RouteLink RouteName=\"Default\" />",
                "    </p>",
                "</div>",
                "",
            }, lines);
            var undo = (HostUndoContext)Host.Get().Dte.UndoContext;
            Assert.Equal("Format DOTHTML File", undo.Name);
            // Formatting must leave its undo context closed, under that name.
            Assert.False(undo.IsOpen);
        }

        [Fact]
        public void MenuCommandsAreSetUpWithTheCommandTableIds()
        {
            // Ids are read from the command table, so the test follows changes to it.
            var table = Jobs.ReadCommandTable();
            var menuService = Host.Run(() =>
            {
                Host.Jobs.SetupMenuCommands();
                return Host.Get().MenuCommandService;
            });

            foreach (var name in new[] { "ShowDocs", "ShowOptions", "ShowAbout", "CheckUpdates", "BuyCommercial", "DiagnosticsToolCommandId" })
                Assert.NotNull(menuService.FindCommand(table.Single(c => c.Name == name).Id));
            // The report button has no handler (its SetupCommands registers nothing).
            Assert.Null(menuService.FindCommand(table.Single(c => c.Name == "ReportingButton").Id));
            // Buying is offered while the extension is not licensed.
            Assert.True(menuService.FindCommand(table.Single(c => c.Name == "BuyCommercial").Id).Enabled);
        }

        [Fact]
        public void AProjectLookedUpByAnUnknownUniqueNameIsTheEmptyProject()
        {
            var project = Host.Run(() => Host.Get().Get<IProjectSystemService>().GetProjectInfoByUniqueNameAsync("Unloaded/Unloaded.csproj"));

            // An unknown unique name yields the empty project, not null.
            Assert.True(project.IsEmpty());
        }

        [Fact]
        public void ABackgroundJobsInfoBarStaysOpenUntilItsTaskEnds()
        {
            var host = Host.Get();
            var job = new TaskCompletionSource<bool>();
            var bar = Host.Run(async () =>
            {
                host.Get<BackgroundJobNotificationService>().CreateNotification(job.Task, "Test", "A test job is running...");
                // The wait gives the notification time to appear; it is timing-based.
                await Task.Delay(1000);
                return host.InfoBars.Bars.Single(b => b.Text == "A test job is running...");
            });
            Assert.False(bar.IsClosed);

            // However the task ends, the bar closes.
            job.SetException(new InvalidOperationException("The job failed."));
            Host.Run(async () => { await Task.Delay(1000); return true; });
            Assert.True(bar.IsClosed);
        }

        [Fact]
        public void AMarketingTipIsShownWhenAViewOpensAndNotAgainWithinItsPeriod()
        {
            var toasts = Host.Get().Toasts;
            // The tip is written before the view opens and deleted in finally, so other tests
            // never see it.
            File.WriteAllText(Host.LicenseServer.TipsFile, "{\"Title\":\"Tip\",\"Text\":\"Try this.\",\"PrimaryLink\":{\"Text\":\"Read more\",\"Url\":\"https://example.com/tip\"}}");
            try
            {
                HandMadeProject.Open("Views/Page.dothtml");
                Host.Run(async () => { await Task.Delay(2000); return true; });
                Assert.Contains("Tip: Try this. [Read more -> https://example.com/tip]", toasts.Toasts.Select(t => t.ToString()));

                var shown = toasts.Toasts.Count;
                // Opening again within the tip's period must not add a toast.
                HandMadeProject.Open("Views/Page.dothtml");
                Host.Run(async () => { await Task.Delay(2000); return true; });
                Assert.Equal(shown, toasts.Toasts.Count);
            }
            finally
            {
                File.Delete(Host.LicenseServer.TipsFile);
            }
        }

        [Fact]
        public void TheWizardGeneratesANewProject()
        {
            var directory = Path.Combine(Host.Root, "NewProject");
            // The project name given to the wizard becomes the namespace in the generated files.
            var lines = Program.RunWizard(directory, "MyApp");

            Assert.Contains("file DotvvmStartup.cs", lines);
            Assert.Contains("file Program.cs", lines);
            Assert.Contains(lines, l => l.StartsWith("file Views/", StringComparison.Ordinal) && l.EndsWith(".dothtml", StringComparison.Ordinal));
            Assert.Contains(lines, l => l.StartsWith("nuget DotVVM.AspNetCore ", StringComparison.Ordinal));
            Assert.Contains("namespace MyApp", File.ReadAllText(Path.Combine(directory, "DotvvmStartup.cs")));
        }
    }
}
