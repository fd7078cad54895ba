using System.IO;
using System.Linq;
using System.Threading;
using DotVVM.Integration.VisualStudio.EditorCommands.HelpCommand;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>Editor commands by name on a view, as the context menu and the editor run them.</summary>
    public class EditorCommandTests
    {
        [Fact]
        public void F1InAControlsOpenTagFindsItsHelpLink()
        {
            var document = HandMadeProject.Open("Views/Page.dothtml");
            // Before the "/>" of <dot:Literal Text="{value: Title}" />: the control's info carries its documentation link,
            // which the handler hands to Process.Start (so the command is taken). Mono's shell execution starts no program
            // for a URL (it looks xdg-open up on the PATH but doesn't run it) and throws, which the command target logs.
            var lines = Host.Run(() => Host.Jobs.RunEditorCommand(document, 5, 39, "F1Help"));
            // So the URL is read where the handler gets it: from the help service, with a starter that records it.
            string url = null;
            Host.Run(() => Host.Get().Get<HelpCommandService>().GoToOnlineHelp(document.TextView, link => { url = link; return null; }));

            Assert.Equal("F1Help (5efc7975-14bc-11cf-9b2b-00aa00573819:377): handled by DothtmlGotoHelpCommandHandler", lines.Single());
            Assert.Equal("https", new System.Uri(url).Scheme);
            Assert.Equal("/docs/controls/builtin/Literal", new System.Uri(url).AbsolutePath);
        }

        [Fact]
        public void OpenBrowserStartsTheCommandArgument()
        {
            // The argument travels as a VARIANT to Process.Start; an executable file stands in for the URL, so no browser opens.
            var marker = Path.Combine(Host.Root, "opened");
            var opener = Path.Combine(Host.Root, "open.sh");
            File.WriteAllText(opener, "#!/bin/sh\necho opened > " + marker + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + opener).WaitForExit();
            var document = Host.Open("Views/Default.dothtml");

            var lines = Host.Run(() => Host.Jobs.RunEditorCommand(document, 1, 1, "OpenBrowser", opener));

            Assert.Equal("OpenBrowser (b7c1e2d4-3f5a-4b6c-8d9e-0a1b2c3d4e5f:34): handled by DothtmlOpenBrowserCommandHandler", lines.Single());
            for (var i = 0; i < 50 && !File.Exists(marker); i++) Thread.Sleep(100);
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void InsertSnippetStatusIsAnsweredByTheSnippetHandlerInTheViewsChain()
        {
            var document = Host.Open("Views/Default.dothtml");
            var lines = Host.Run(() => Host.Jobs.RunEditorCommand(document, 5, 5, "InsertSnippet"));

            Assert.Equal("InsertSnippet (1496a755-94de-11d0-8c3f-00c04fc2aae2:323): enabled by DothtmlSnippetIntellisenseSupportComandHandler, not handled", lines.Single());
        }

        [Fact]
        public void DebugSnapshotWritesEachPartIntoTheProfile()
        {
            var document = Host.Open("Views/Default.dothtml");
            var lines = Host.Run(() => Host.Jobs.RunEditorCommand(document, 6, 10, "DebugSnapshot"));

            var dumps = Path.Combine(Host.Root, "config", "Prironia", "DotVVM", "DebugDumps") + Path.DirectorySeparatorChar;
            foreach (var part in new[] { "Configuration", "SyntaxTree", "ProcessedFilesCache", "Tokens", "DesignTimeTree", "TextBuffer" })
                Assert.Contains(lines, l => l.StartsWith("wrote " + dumps + part + "-", System.StringComparison.Ordinal));
            Assert.Contains("\"Text\":\"viewModel\"", File.ReadAllText(lines.Single(l => l.Contains("Tokens-")).Substring(6)));
        }
    }
}
