/*
 * Checks the contexts EngineHost provides for a sample page, and how the resolver provider caches.
 * The file context carries a parsed tree whose tokens rebuild the page text. Resolvers are cached
 * per project until the configuration or the C# sources change. An editor context finds the token
 * and binding under a caret. A second test round-trips ProjectInfo through Json.NET.
 */
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using Microsoft.CodeAnalysis.Text;
using Xunit;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    public class ContextTests
    {
        [Fact]
        public async Task ContextsCarryProjectConfigurationAndCachedResolvers()
        {
            using (var host = new EngineHost(Samples.ViewModel))
            {
                var file = host.AddView("Views/Default.dothtml", Samples.Page);

                var context = await host.FileContextAsync(file);
                Assert.True(context.IsEverythingOk);
                Assert.Same(host.RoslynProject.Solution.Workspace, context.RoslynWorkspace);
                Assert.True(await context.TryGetTreeAsync());
                // Joining the token texts reproduces the page, which shows the tokens cover every
                // character with no gaps or overlaps.
                Assert.Equal(Samples.Page, string.Concat(System.Linq.Enumerable.Select(context.Tokens, t => t.Text)));

                // the resolvers are built once per project ...
                var resolver = await host.ResolverProvider.GetControlResolverAsync(file);
                // A second call returning the same instance shows the resolver is cached per
                // project.
                Assert.Same(resolver, await host.ResolverProvider.GetControlResolverAsync(file));
                // ... dropped when the project's configuration changes ...
                host.ConfigurationProvider.RaiseConfigChanged("App.csproj");
                // Raising a configuration change for App.csproj drops the cache, so the next call
                // builds a new resolver.
                var afterConfigChange = await host.ResolverProvider.GetControlResolverAsync(file);
                Assert.NotSame(resolver, afterConfigChange);
                // ... or when the C# code changes
                var document = host.RoslynProject.Documents.GetEnumerator();
                document.MoveNext();
                host.Workspace.TryApplyChanges(document.Current.WithText(SourceText.From(Samples.ViewModel + "\nnamespace App { public class Other { } }")).Project.Solution);
                Assert.NotSame(afterConfigChange, await host.ResolverProvider.GetControlResolverAsync(file));

                // a file outside the project has no resolver
                Assert.Null(await host.ResolverProvider.GetControlResolverAsync("/elsewhere/Other.dothtml"));

                // For example, an offset of IndexOf("Count") + 2 puts the caret between "Co" and
                // "unt", inside the token; Trim strips surrounding whitespace from the token text.
                var caret = Samples.Page.IndexOf("Count") + 2;
                var editorContext = await host.EditorContextAsync(file, caret);
                Assert.Equal("Count", editorContext.CurrentToken.Text.Trim());
                // The node under the caret sits directly inside the binding node, from which the
                // design-time binding value is read.
                Assert.IsType<DothtmlBindingNode>(editorContext.CurrentNode.ParentNode);
                var binding = await editorContext.GetCurrentDesignTimeBinding();
                Assert.Equal("Count", binding.Value.Trim());
            }
        }

        [Fact]
        public void DeserializedProjectHasNoReferences()
        {
            // A project is built with its path and name arguments and serialized; after the copy
            // comes back, Name survives.
            var project = new ProjectInfo(System.Guid.NewGuid(), true, "/src/App/App.csproj", "App.csproj", "/src/App", "/src/App/bin/App.dll", "App", "App.csproj", true, ".NETFramework,Version=v4.8", "App");
            var copy = Newtonsoft.Json.JsonConvert.DeserializeObject<ProjectInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(project));
            Assert.Equal("App", copy.Name);
            // The copy's References.Value is empty, so references do not come through the JSON
            // round trip.
            Assert.Empty(copy.References.Value);
        }
    }
}
