using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ExampleHost;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.UITestingHelper;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using Microsoft.VisualStudio;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>The host's UI-testing job, driven by a test process's client as its users drive it.</summary>
    public class UITestingJobTests
    {
        [Fact]
        public void ATestClientOpensAFileMovesTheCaretSendsCommandsAndBuilds()
        {
            Host.Open("Views/Default.dothtml");
            var jobs = Host.Jobs;
            var client = new TestingClient(Jobs.TestingServerUrl);
            var stop = new TaskCompletionSource<bool>();
            var builds = new System.Collections.Generic.List<BuildProjectConfigDoneEventArgs>();
            Host.Get().Get<IProjectSystemEventsService>().BuildProjectConfigDone += (sender, args) => builds.Add(args);
            var navigatedBefore = Host.Get().Workspace.LastNavigationTarget;
            var results = Host.Run(async () =>
            {
                var serving = jobs.ServeAsync(stop.Task);
                // The test process: the host answers on its main thread, so the client runs on another.
                var answers = await Task.Run(() =>
                {
                    try
                    {
                        client.SendMessage(new OpenSolutionMessage { FileName = Host.ProjectDirectory });
                        client.SendMessage(new OpenProjectItemMessage { ProjectName = "SampleWebApp", ProjectRelativeFileName = "Views/Default.dothtml" });
                        // Types "!" after "Clear" in <button>Clear</button>.
                        client.SendMessage(new SetCursorPositionMessage { Line = 8, Column = 18 });
                        client.SendMessage(new InvokeCommandMessage { CommandGroup = VSConstants.VSStd2K, CommandId = (int)VSConstants.VSStd2KCmdID.TYPECHAR, InputArg = "!" });
                        var state = (GetTextBufferStateResponseMessage)client.SendMessage(new GetTextBufferStateMessage());
                        client.SendMessage(new InvokeCommandMessage { CommandGroup = typeof(VSConstants.VSStd97CmdID).GUID, CommandId = (int)VSConstants.VSStd97CmdID.ViewCode });
                        // Complete Word at the start of the button's name.
                        client.SendMessage(new SetCursorPositionMessage { Line = 8, Column = 6 });
                        client.SendMessage(new InvokeCommandMessage { CommandGroup = VSConstants.VSStd2K, CommandId = (int)VSConstants.VSStd2KCmdID.COMPLETEWORD });
                        var completion = (GetCompletionSessionResponseMessage)client.SendMessage(new GetCompletionSessionMessage());
                        var built = client.SendMessage(new BuildProjectMessage { Name = "SampleWebApp" });
                        return (state, completion, built);
                    }
                    finally
                    {
                        stop.SetResult(true);
                    }
                });
                return (answers, left: await serving);
            });

            var (state, completion, built) = results.answers;
            Assert.Equal(File.ReadAllText(Path.Combine(Host.ProjectDirectory, "Views", "Default.dothtml")).Replace("Clear<", "Clear!<"), state.Text);
            Assert.Equal("    <button>Clear!</button>", state.GetCurrentLineText().TrimEnd());
            Assert.Equal(0, state.SelectionLength);
            // View Code went to the page's view model, through the view's command chain.
            Assert.NotSame(navigatedBefore, Host.Get().Workspace.LastNavigationTarget);
            Assert.EndsWith(Path.Combine("ViewModels", "DefaultViewModel.cs"), Host.Get().Workspace.LastNavigationTarget.SourceTree.FilePath);
            // Complete Word went through the chain to the HTML editor's session of the legacy broker, listing the page's elements.
            Assert.True(completion.IsSessionActive);
            Assert.Contains("dot:TextBox", completion.Entries);
            Assert.Equal("dot:Button", completion.SelectedItem);
            // The build reported each project's result to the package, and the project's result came back.
            var build = Assert.Single(builds);
            Assert.Equal("SampleWebApp/SampleWebApp.csproj", build.ProjectName);
            Assert.Equal(build.Success, built);
            Assert.Contains("active " + Path.Combine(Host.ProjectDirectory, "Views", "Default.dothtml"), results.left);
        }

        [Fact]
        public void ATestClientCreatesAProjectFromTheTemplateAndAnUnknownProjectFailsToBuild()
        {
            Host.Get();
            var client = new TestingClient(Jobs.TestingServerUrl);
            var folder = Path.Combine(Host.Root, "NewApp");
            // The server answers on the UI thread, so the client waits on another; the solution is opened again after.
            var (created, files, error) = Host.Run(() => Task.Run(() =>
            {
                client.SendMessage(new OpenSolutionMessage { FileName = Host.ProjectDirectory });
                try
                {
                    return (client.SendMessage(new CreateProjectMessage { Name = "NewApp" }),
                        Host.Get().Workspace.CurrentSolution.Projects.Single(p => p.Name == "NewApp").Documents.Select(d => d.FilePath).ToList(),
                        Record.Exception(() => client.SendMessage(new BuildProjectMessage { Name = "Missing" })));
                }
                finally
                {
                    client.SendMessage(new OpenSolutionMessage { FileName = Host.ProjectDirectory });
                }
            }));

            // The template's wizard wrote the project beside the solution's, and its C# files are in the workspace.
            Assert.Equal("NewApp/NewApp.csproj", created);
            Assert.True(File.Exists(Path.Combine(folder, "Views", "Default.dothtml")));
            Assert.Contains(Path.Combine(folder, "ViewModels", "DefaultViewModel.cs"), files);
            // A name the solution lacks goes on as a unique name, whose build fails; the client gets the error.
            Assert.StartsWith("The solution has no project Missing.", Assert.IsType<MessageEncoder.EncodableException>(error).Message);
        }
    }
}
