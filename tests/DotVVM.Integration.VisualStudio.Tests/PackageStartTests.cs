/*
 * Checks, inside the example host, what the package's start wires up: compiler log lines landing
 * in the output window's DotVVM pane, the update check against the licence server's version file,
 * and the UI-testing server answering a client. Each test first calls Host.Get for the started
 * host and then does its work through Host.Run.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.ExampleHost;
using DotVVM.Integration.VisualStudio.UITestingHelper;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using Microsoft.VisualStudio.Shell;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>What the package's start joins, as the example host runs it.</summary>
    public class PackageStartTests
    {
        [Fact]
        public void CompilerLogLinesReachTheDotvvmOutputPane()
        {
            var host = Host.Get();
            Host.Run(() =>
            {
                host.Get<ICompilerLogger>().LogError("The compiler could not load the project.");
                return true;
            });

            // Only the ending is compared, because the pane puts text ahead of the ": " that
            // precedes the message.
            Assert.Contains(host.Dte.OutputWindow.LinesOf("DotVVM"), l => l.EndsWith(": The compiler could not load the project.", StringComparison.Ordinal));
        }

        [Fact]
        public void AnUpdateIsOfferedOnlyForAVersionAboveThePackages()
        {
            var host = Host.Get();
            // Null goes in for the first two arguments; the object returned is the update checker
            // that the rest of the test queries.
            var checkUpdates = Host.Run(() => DotvvmPackage.SetupMenuCommands(null, null, new OleMenuCommandService(host.Get<SVsServiceProvider>()), host.ComponentModel));
            var versionFile = Host.LicenseServer.VersionFile;
            // The file's original text is kept so the finally block can put it back for the tests
            // that follow.
            var packageVersion = File.ReadAllText(versionFile);
            try
            {
                // With the version file as shipped, the version it reports must not count as
                // newer.
                Assert.False(checkUpdates.IsNewerExtensionVersions(Host.Run(checkUpdates.GetNewVersion)));

                // The test expects this JSON version to count as newer than the package's.
                File.WriteAllText(versionFile, "{\"Version\":\"4.0.604.0\"}");
                Assert.True(checkUpdates.IsNewerExtensionVersions(Host.Run(checkUpdates.GetNewVersion)));
            }
            finally
            {
                File.WriteAllText(versionFile, packageVersion);
            }
        }

        [Fact]
        public void TestingClientGetsAnswersFromThePackagesHandlers()
        {
            Host.Get();
            var client = new TestingClient(Jobs.TestingServerUrl);
            // The server answers on the UI thread, so the client waits on another.
            var (ping, error) = Host.Run(() => Task.Run(() => (
                client.SendMessage(new PingMessage()),
                Record.Exception(() => client.SendMessage(new GetTextBufferStateResponseMessage())))));

            Assert.Null(Assert.IsType<DefaultResponseMessage>(ping).Exception);
            Assert.Equal($"Handler for the message of type {typeof(GetTextBufferStateResponseMessage)} was not found!", Assert.IsType<MessageEncoder.EncodableException>(error).Message);
        }
    }
}
