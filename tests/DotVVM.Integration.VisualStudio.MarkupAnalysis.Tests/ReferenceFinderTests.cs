/*
 * Checks that reference search for a view-model property looks through every registered view and
 * returns each use of the name with its file, offset and length. Views are added through
 * EngineHost, and the finder gets file contexts from a small provider over that host. The property
 * symbol comes from the Roslyn compilation of the sample view model.
 */
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References;
using Xunit;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    public class ReferenceFinderTests
    {
        [Fact]
        public async Task ReferencesOfAPropertyAreFoundInEveryView()
        {
            const string first = "@viewModel App.ViewModel, App\n<p class=\"{value: Name}\">{{value: Count}} {{value: Name + Name}}</p>\n";
            const string second = "@viewModel App.ViewModel, App\n<div DataContext=\"{value: Items[0]}\">{{value: _parent.Name}} {{value: Title}}</div>\n";
            using (var host = new EngineHost(Samples.ViewModel))
            {
                var firstFile = host.AddView("Views/First.dothtml", first);
                var secondFile = host.AddView("Views/Second.dothtml", second);
                var finder = new DothtmlReferenceFinder(new ContextProvider(host), host.ProjectSystem);

                var compilation = await host.RoslynProject.GetCompilationAsync();
                // The symbol is taken from the project's compilation, the same kind of symbol a C#
                // editor would pass.
                var name = compilation.GetTypeByMetadataName("App.ViewModel").GetMembers("Name").Single();
                var locations = await finder.FindAsync(host.Workspace.CurrentSolution, name);

                // Four uses of Name: the attribute binding, both sides of "Name + Name", and
                // _parent.Name inside a DataContext whose item type has no Name; the Count and
                // Title bindings add nothing.
                var expected = new[]
                {
                    (firstFile, first.IndexOf("Name")),
                    (firstFile, first.IndexOf("Name + Name")),
                    (firstFile, first.IndexOf("+ Name") + 2),
                    (secondFile, second.IndexOf("_parent.Name") + "_parent.".Length)
                };
                // Both sides are sorted by file and then offset, so the order in which the finder
                // returns locations does not matter.
                Assert.Equal(expected.OrderBy(e => e.Item1).ThenBy(e => e.Item2),
                    locations.Select(l => (l.FilePath, l.StartPosition)).OrderBy(e => e.Item1).ThenBy(e => e.Item2));
                Assert.All(locations, l => Assert.Equal("Name".Length, l.Length));
            }
        }

        /// <summary>
        /// The main package's context provider: a fresh tree over the shared cache.
        /// </summary>
        private sealed class ContextProvider : IDothtmlFileContextProvider
        {
            private readonly EngineHost host;
            public ContextProvider(EngineHost host) => this.host = host;
            /// <summary>
            /// Delegates to the host, so the finder gets the same kind of context the tagger tests
            /// build.
            /// </summary>
            public Task<DothtmlFileContext> GetContextUncachedAsync(string fileName) => host.FileContextAsync(fileName);
        }
    }
}
