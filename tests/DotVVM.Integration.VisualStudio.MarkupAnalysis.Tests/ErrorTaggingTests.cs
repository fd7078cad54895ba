/*
 * Checks the error tagger end to end on views added through EngineHost. A missing view-model
 * property and an unknown control each yield one tag with an exact start and length. A project
 * without the framework reference yields a single tag at offset 0 carrying the tagger's
 * tree-not-resolved message.
 */
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging;
using Xunit;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    public class ErrorTaggingTests
    {
        [Fact]
        public async Task MissingPropertyAndUnknownControlAreTaggedWithTheirRanges()
        {
            const string page =
                "@viewModel App.ViewModel, App\n" +
                "<div class=\"{value: Missing}\"></div>\n" +
                "<dot:NoSuchControl />\n";
            using (var host = new EngineHost(Samples.ViewModel))
            {
                var file = host.AddView("Views/Default.dothtml", page);
                var tags = await new ErrorTaggerLogic().ComputeTagsAsync(await host.FileContextAsync(file), page.Length);

                var missing = tags.Single(t => t.Message.Contains("Missing"));
                // The range covers just the identifier inside the binding, not the attribute or
                // the whole binding.
                Assert.Equal(page.IndexOf("Missing"), missing.Range.StartPosition);
                Assert.Equal("Missing".Length, missing.Range.Length);

                var unknown = tags.Single(t => t.Message.Contains("NoSuchControl"));
                // For an unknown control the tag spans the opening "<" and the tag name, 18
                // characters, stopping before the space.
                Assert.Equal(page.IndexOf("<dot:NoSuchControl"), unknown.Range.StartPosition);
                Assert.Equal("<dot:NoSuchControl".Length, unknown.Range.Length);
                // Exactly two tags means the viewModel directive itself produced none.
                Assert.Equal(2, tags.Count);
            }
        }

        [Fact]
        public async Task UnresolvableTreeGivesOneTagAtTheStart()
        {
            // the project does not reference the framework: nothing can be resolved
            const string page = "<p>{{value: Name}}</p>";
            using (var host = new EngineHost(Samples.ViewModel, referenceFramework: false))
            {
                var file = host.AddView("Views/Default.dothtml", page);
                var tags = await new ErrorTaggerLogic().ComputeTagsAsync(await host.FileContextAsync(file), page.Length);

                var tag = Assert.Single(tags);
                Assert.Equal(ErrorTaggerLogic.TreeNotResolvedMessage, tag.Message);
                // A tree that cannot be resolved is reported at the start of the file, not at the
                // binding.
                Assert.Equal(0, tag.Range.StartPosition);
            }
        }
    }
}
