using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>Tools > Options pages shown in a WinForms form (under Mono they need a display: xvfb-run -a).</summary>
    public class OptionsPageTests
    {
        [Fact]
        public void CompilerOptionsSetInThePageAreLoadedByANewPage()
        {
            var lines = Host.Run(() => Host.Jobs.OptionsPage("Compiler", new[] { "checkViews=false" }));
            // The compiler runs with the stored options: back to the page's defaults for the other tests.
            Host.Run(() => Host.Jobs.OptionsPage("Compiler", new[] { "checkViews=true" }));

            Assert.Equal(new[]
            {
                "shown enableCheckbox: True", "shown resolveConfiguration: True", "shown checkViews: True",
                "set checkViews: False",
                "loaded Enabled: True", "loaded CheckViewsForErrors: False", "loaded ResolveConfiguration: True",
            }, lines);
        }

        [Fact]
        public void ProxyOptionsAreStoredProtectedAndLoadedAgain()
        {
            var lines = Host.Run(() => Host.Jobs.OptionsPage("Proxy", new[] { "enableCheckbox=true", "urlBox=http://127.0.0.1", "portBox=3128", "passwordBox=secret" }));
            // Turned off again, so the other tests' requests to the web API stand-in go direct.
            Host.Run(() => Host.Jobs.OptionsPage("Proxy", new[] { "enableCheckbox=false" }));

            Assert.Contains("shown urlBox:  (disabled)", lines);
            Assert.Contains("set urlBox: http://127.0.0.1", lines);
            Assert.Contains("loaded Enabled: True", lines);
            Assert.Contains("loaded Url: http://127.0.0.1", lines);
            Assert.Contains("loaded Port: 3128", lines);
            Assert.Contains("loaded Password: secret", lines);
        }
    }
}
