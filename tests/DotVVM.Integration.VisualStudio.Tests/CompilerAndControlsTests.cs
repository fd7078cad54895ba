/*
 * Tests that drive the example host against a small web project named Shop, written on first use
 * under the host's root folder and loaded into the workspace once. Each test opens a view through
 * Open, runs a host job (suggested action, build, options page) on the UI thread through Host.Run,
 * and compares the output lines the job returns. The project is shared through a static field, so
 * the tests depend on the same files and workspace state, and the options test puts the compiler
 * page back to its defaults when it is done. The last test calls the configuration deserializer
 * directly, with no project.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.ExampleHost;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.VSShared.Configuration;
using Microsoft.CodeAnalysis.CSharp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>
    /// The framework's controls the package names, and the configuration and view errors the compiler stand-in reads from
    /// a built project (its DotvvmStartup registers a markup control; one page uses a control nobody registered).
    /// </summary>
    public class CompilerAndControlsTests
    {
        /// <summary>
        /// Set by the first Open and kept for the rest of the run; the build tests pass it to
        /// BuildAsync.
        /// </summary>
        private static WebProject project;

        /// <summary>
        /// The whole body runs through Host.Run, so writing the files, loading the project and
        /// opening the document all happen on the UI thread.
        /// </summary>
        private static OpenDocument Open(string relativePath) => Host.Run(() =>
        {
            var directory = Path.Combine(Host.Root, "Shop");
            // Only the first call writes the files, whichever view it asks for, so every view a
            // test opens has to be written here.
            if (project == null)
            {
                Host.WriteFile(directory, "ViewModels/OrderViewModel.cs", "using System.Collections.Generic;\n\nnamespace Shop.ViewModels\n{\n" +
                    "    public class OrderViewModel\n    {\n        public List<Order> Orders { get; set; }\n    }\n\n" +
                    "    public class Order\n    {\n        public int Number { get; set; }\n        public string Customer { get; set; }\n" +
                    "        public bool Shipped { get; set; }\n    }\n}\n");
                Host.WriteFile(directory, "DotvvmStartup.cs", "using DotVVM.Framework.Configuration;\n\nnamespace Shop\n{\n" +
                    "    public class DotvvmStartup : IDotvvmStartup\n    {\n        public void Configure(DotvvmConfiguration config, string applicationPath)\n        {\n" +
                    "            config.Markup.Controls.Add(new DotvvmControlConfiguration { TagPrefix = \"cc\", TagName = \"Counter\", Src = \"Controls/Counter.dotcontrol\" });\n" +
                    "        }\n    }\n}\n");
                Host.WriteFile(directory, "Controls/Counter.dotcontrol", "@viewModel System.Object, mscorlib\n\n<span>0</span>\n");
                Host.WriteFile(directory, "Views/Orders.dothtml", "@viewModel Shop.ViewModels.OrderViewModel, Shop\n\n<dot:GridView DataSource=\"{value: Orders}\">\n</dot:GridView>\n<div></div>\n");
                Host.WriteFile(directory, "Views/Grid.dothtml", "@viewModel Shop.ViewModels.OrderViewModel, Shop\n\n<div>\n    <dot:GridView DataSource=\"{value: Orders}\"></dot:GridView>\n</div>\n");
                // The cc prefix is registered by the startup, but no Missing control is, so this
                // page gives exactly one resolution error next to a button that resolves.
                Host.WriteFile(directory, "Views/Broken.dothtml", "@viewModel Shop.ViewModels.OrderViewModel, Shop\n\n<cc:Missing />\n" +
                    "<dot:Button IsSubmitButton=\"true\" ButtonTagName=\"button\">Save</dot:Button>\n");
                // The project is loaded after all its files exist, so the startup's control
                // registration and all three views are part of it.
                project = WebProject.Open(Host.Get(), directory);
            }
            return OpenDocument.Open(Host.Get(), Path.Combine(directory, relativePath));
        });

        [Fact]
        public void AGridViewWithADataSourceGetsOneColumnPerPropertyOfItsItems()
        {
            var document = Open("Views/Grid.dothtml");
            var lines = Host.Run(() => Host.Jobs.InvokeSuggestedActionAsync(document, 4, 9, "Generate columns"));

            // Formatted: the end tag, left at the line start by the insertion, is indented like the start tag.
            Assert.Equal(new[]
            {
                "invoked Generate columns",
                "- 4:     <dot:GridView DataSource=\"{value: Orders}\"></dot:GridView>",
                "+ 4:     <dot:GridView DataSource=\"{value: Orders}\">",
                "+ 5:         <Columns>",
                "+ 6:             <dot:GridViewTextColumn ValueBinding=\"{value: Number}\" />",
                "+ 7:             <dot:GridViewTextColumn ValueBinding=\"{value: Customer}\" />",
                "+ 8:             <dot:GridViewTextColumn ValueBinding=\"{value: Shipped}\" />",
                "+ 9:         </Columns>",
                "+ 10:     </dot:GridView>",
            }, lines);
        }

        [Fact]
        public void AMarkupControlRegisteredInTheStartupIsCompletedAfterABuild()
        {
            var document = Open("Views/Orders.dothtml");
            var lines = Host.Run(() => Host.Jobs.BuildAsync(project, document, 5, 2));

            Assert.Contains("Children: cc:Counter", lines);
        }

        [Fact]
        public void AnUnknownControlIsListedInTheErrorListAfterABuild()
        {
            var document = Open("Views/Broken.dothtml");
            var lines = Host.Run(() => Host.Jobs.BuildAsync(project, document));

            // The light bulb's button (as "Turn to <dot:Button>" writes it) resolves; the unregistered control doesn't.
            var errorList = lines.SkipWhile(l => l != "Error List:").Skip(1).TakeWhile(l => l != "Info bars:");
            Assert.Equal(new[]
            {
                "  Views/Broken.dothtml(3,1): The control <cc:Missing> could not be resolved! Make sure that the tag prefix 'cc' " +
                "is registered in DotvvmConfiguration.Markup.Controls collection!",
            }, errorList);
        }

        [Fact]
        public void TurnedOffInTheOptionsTheCompilerDoesNotRunAndWithoutViewChecksTheErrorListStaysEmpty()
        {
            var document = Open("Views/Broken.dothtml");
            var runs = 0;
            // Only Shop's compilations are counted, since other projects may be open in the shared
            // host.
            Host.Get().Get<DotvvmCompilerManager>().CompilationFinished += (p, output) => { if (p.Name == "Shop") runs++; };
            Host.Run(() => Host.Jobs.OptionsPage("Compiler", new[] { "enableCheckbox=false" }));
            Host.Run(() => Host.Jobs.BuildAsync(project, document));
            // Taken before the compiler is turned back on, so it holds only the builds made while
            // it was off.
            var runsWhileOff = runs;
            Host.Run(() => Host.Jobs.OptionsPage("Compiler", new[] { "enableCheckbox=true", "checkViews=false" }));
            var lines = Host.Run(() => Host.Jobs.BuildAsync(project, document));
            // Back to the page's defaults for the other tests.
            Host.Run(() => Host.Jobs.OptionsPage("Compiler", new[] { "checkViews=true" }));

            Assert.Equal(0, runsWhileOff);
            // One run in total: the build with the compiler on, with view checks off.
            Assert.Equal(1, runs);
            // If the Error List header is followed directly by the next header, the list is empty.
            Assert.Equal("Info bars:", lines.SkipWhile(l => l != "Error List:").Skip(1).First());
        }

        [Fact]
        public void AConfigurationValueThatFailsToMapIsReportedOnceAndSkipped()
        {
            // An empty compilation gives the type finder no types to look up.
            var deserializer = new DotvvmConfigurationDeserializer(new CompilationTypeFinder(CSharpCompilation.Create("Empty")), Host.Get().Get<ICompilerLogger>());
            var errors = new List<string>();
            // Marking each error handled lets deserialization skip the failing value and go on,
            // and its path shows where the failure was.
            deserializer.Error += (sender, e) => { errors.Add(e.ErrorContext.Path); e.ErrorContext.Handled = true; };

            // The debug value cannot be mapped, while defaultCulture, which comes after it, still
            // should be.
            var configuration = deserializer.Deserialize(JObject.Parse("{ \"config\": { \"debug\": { }, \"defaultCulture\": \"cs-CZ\" } }"));

            // One path and no other, so the failing value is reported once and nothing else fails.
            Assert.Equal(new[] { "config.debug" }, errors);
            Assert.Equal("cs-CZ", configuration.DefaultCulture);
        }
    }
}
