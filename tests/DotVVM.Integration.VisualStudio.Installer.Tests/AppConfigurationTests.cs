/*
 * Checks that ParseCommandLineArgs skips the first argument as the executable path and sets the
 * Uninstall and IgnoreRunningInstances switches from the rest.
 */
using DotVVM.Integration.VisualStudio.Installer.Providers;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Installer.Tests
{
    public class AppConfigurationTests
    {
        [Fact]
        public void ParseCommandLineArgs_SetsTheSwitchesAndSkipsTheExecutablePathAndUnknownArguments()
        {
            var configuration = new AppConfiguration();

            // The first argument is skipped, so "-uninstall" in that slot sets nothing; "-quiet"
            // sets neither of the checked switches.
            configuration.ParseCommandLineArgs(new[] { "-uninstall", "-quiet" });
            Assert.False(configuration.Uninstall);

            configuration.ParseCommandLineArgs(new[] { "Installer.exe", "-quiet", "-uninstall" });
            Assert.True(configuration.Uninstall);
            // The same instance is reused, so each call's result builds on the earlier ones.
            Assert.False(configuration.IgnoreRunningInstances);

            configuration.ParseCommandLineArgs(new[] { "Installer.exe", "-ignoreRunningInstances" });
            Assert.True(configuration.IgnoreRunningInstances);
        }
    }
}
